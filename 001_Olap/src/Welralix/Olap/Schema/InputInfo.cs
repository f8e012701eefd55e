using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Обобщенный неименованный источник создания куба
    /// </summary>
    [System.Serializable()]
    public sealed class InputInfo : NamedElementInfo
    {

        public InputInfo()
        {
        }

        /// <summary>
        /// Тип выборки метаданных источника
        /// </summary>
        [XmlAttribute("type")]
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Унаксальный идентификатор создаваемый при анализе
        /// </summary>
        [XmlAttribute("id")]
        public int Id
        {
            // Written to XML as an attribute. When it is missing the value is 0.
            get;
            set;
        }

        /// <summary>
        /// Название таблицы источника
        /// </summary>
        [XmlAttribute("sourceTable")]
        public string SourceTable
        {
            get;
            set;
        }

        #region Overrides

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
        #endregion
    }
}
