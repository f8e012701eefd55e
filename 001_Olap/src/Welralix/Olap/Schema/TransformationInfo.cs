using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Преобразование: представление, построенное из входов, и, при материализации, таблица.
    /// </summary>
    [System.Serializable()]
    public sealed class TransformationInfo : NamedElementInfo
    {
        public TransformationInfo()
        {
        }

        /// <summary>
        /// Тип преобразования.
        /// </summary>
        [XmlAttribute("type")]
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Материализуется ли результат в таблицу.
        /// </summary>
        [XmlAttribute("materialization")]
        public bool Materialization
        {
            get;
            set;
        }

        /// <summary>
        /// Имя таблицы, в которую материализуется результат.
        /// </summary>
        [XmlAttribute("outputMaterializationName")]
        public string OutputMaterializationName
        {
            get;
            set;
        }

        /// <summary>
        /// Имя представления с результатом.
        /// </summary>
        [XmlAttribute("outputViewName")]
        public string OutputViewName
        {
            get;
            set;
        }

        [XmlElement("input")]
        public InputInfo[] Inputs
        {
            get { return NullSafe.ArrayOrEmpty<InputInfo>(this.inputs); }
            set { this.inputs = value; }
        }

        private InputInfo[] inputs;

        [XmlElement("script")]
        public ScriptInfo[] Scripts
        {
            get { return NullSafe.ArrayOrEmpty<ScriptInfo>(this.scripts); }
            set { this.scripts = value; }
        }

        private ScriptInfo[] scripts;

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
