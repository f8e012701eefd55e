using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Ссылка на таблицу-измерение.
    /// </summary>
    [System.Serializable()]
    public class ReferenceInfo : DataMemberInfo
    {
        public ReferenceInfo()
        {
        }

        /// <summary>
        /// Имя таблицы, на которую указывает ссылка.
        /// </summary>
        [XmlAttribute("typeName")]
        public string TypeName
        {
            get;
            set;
        }

        /// <summary>
        /// Таблица, на которую указывает ссылка; заполняется при загрузке схемы.
        /// </summary>
        [XmlIgnore]
        public TableInfo Dimension
        {
            get;
            set;
        }

        /// <summary>
        /// Атрибут с именем и столбцом ссылки и с типом ключа таблицы, на которую она указывает.
        /// </summary>
        public override AttributeInfo AsAttribute()
        {
            AttributeInfo attribute = new AttributeInfo();
            attribute.Name = this.Name;
            if (this.DataMember != null)
                attribute.DataMember = this.DataMember;
            AttributeInfo key = this.Dimension != null ? this.Dimension.GetKeyOrIdentity() : null;
            if (key != null)
            {
                attribute.DbType = key.DbType;
                attribute.Length = key.Length;
                attribute.Precision = key.Precision;
                attribute.Scale = key.Scale;
            }
            return attribute;
        }

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
