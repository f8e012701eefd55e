using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Сводная таблица: строки источника разворачиваются в столбцы по значению ключа столбца.
    /// </summary>
    [System.Serializable()]
    public sealed class PivotInfo : SourceElementInfo
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build the object.
        /// </summary>
        public PivotInfo()
        {
        }

        /// <summary>
        /// Разворачиваемый источник.
        /// </summary>
        [XmlElement("source")]
        public SourceInfo Source
        {
            get;
            set;
        }

        /// <summary>
        /// A missing XML attribute leaves the property null. The same holds for ColumnKey and
        /// ValueMember.
        /// </summary>
        [XmlAttribute("rowKey")]
        public string RowKey
        {
            get;
            set;
        }

        [XmlAttribute("columnKey")]
        public string ColumnKey
        {
            get;
            set;
        }

        [XmlAttribute("valueMember")]
        public string ValueMember
        {
            get;
            set;
        }

        /// <summary>
        /// Each &lt;column&gt; child element becomes one array item, with no wrapping element.
        /// </summary>
        [XmlElement("column")]
        public PivotColumnInfo[] Columns
        {
            get { return NullSafe.ArrayOrEmpty<PivotColumnInfo>(this.columns); }
            set { this.columns = value; }
        }

        private PivotColumnInfo[] columns;

        /// <summary>
        /// Calls the PivotInfo overload of Visit and does not visit Source or Columns.
        /// </summary>
        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
