using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Обертка одного источника данных.
    /// </summary>
    [System.Serializable()]
    public sealed class SourceInfo : Info
    {
        public SourceInfo()
        {
        }

        /// <summary>
        /// Источник; имя элемента XML задает его вид.
        /// </summary>
        [XmlElement("command", typeof(CommandInfo))]
        [XmlElement("join", typeof(JoinInfo))]
        [XmlElement("xmlTable", typeof(XMLTableInfo))]
        [XmlElement("pivot", typeof(PivotInfo))]
        public SourceElementInfo Source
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
