using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Именованный сценарий SQL, выполняемый на указанной фазе.
    /// </summary>
    [System.Serializable()]
    public sealed class ScriptInfo : NamedElementInfo
    {
        public ScriptInfo()
        {
        }

        /// <summary>
        /// Фаза, на которой выполняется сценарий.
        /// </summary>
        [XmlAttribute("phase")]
        public string Phase
        {
            get;
            set;
        }

        /// <summary>
        /// Текст сценария (команда).
        /// </summary>
        [XmlElement("source")]
        public SourceInfo Source
        {
            get;
            set;
        }

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
