using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Атрибуты связей групп мер и кубических измерений.
    /// </summary>
    [System.Serializable()]
    public sealed class MgLinkInfo : Info
    {
        public MgLinkInfo()
        {
        }

        /// <summary>
        /// Столбец внешнего ключа в таблице факта.
        /// </summary>
        [XmlAttribute("factFKColumn")]
        public string FactFKColumn
        {
            // Each link pairs a foreign-key column in the fact table with a key column of the
            // dimension. Several links make up a composite key.
            get;
            set;
        }

        /// <summary>
        /// Ключевой столбец измерения.
        /// </summary>
        [XmlAttribute("dimKeyColumn")]
        public string DimKeyColumn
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
