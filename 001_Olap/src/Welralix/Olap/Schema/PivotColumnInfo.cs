using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Столбец сводной таблицы для одного значения ключа столбца.
    /// </summary>
    [System.Serializable()]
    public sealed class PivotColumnInfo : NamedElementInfo
    {
        public PivotColumnInfo()
        {
        }

        /// <summary>
        /// Значение ключа столбца, строки с которым попадают в этот столбец.
        /// </summary>
        [XmlAttribute("keyValue")]
        public string KeyValue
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
