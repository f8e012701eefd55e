using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Таблица хранилища: атрибуты, ссылки на измерения, источник и инкремент.
    /// </summary>
    [System.Serializable()]
    public class TableInfo : NamedElementInfo
    {
        public TableInfo()
        {
            this.UseInOlap = true;
        }

        [XmlElement("attribute")]
        public AttributeInfo[] Attributes
        {
            get { return NullSafe.ArrayOrEmpty<AttributeInfo>(this.attributes); }
            set { this.attributes = value; }
        }

        private AttributeInfo[] attributes;

        /// <summary>
        /// Ссылки на таблицы-измерения.
        /// </summary>
        [XmlElement("reference")]
        public ReferenceInfo[] Dimensions
        {
            get { return NullSafe.ArrayOrEmpty<ReferenceInfo>(this.dimensions); }
            set { this.dimensions = value; }
        }

        private ReferenceInfo[] dimensions;

        [XmlElement("source")]
        public SourceInfo Source
        {
            get;
            set;
        }

        /// <summary>
        /// Описание инкрементальной загрузки, если таблица обновляется инкрементально.
        /// </summary>
        [XmlElement("increment")]
        public IncrementInfo IncrementInfo
        {
            get;
            set;
        }

        [XmlAttribute("isSystem")]
        public bool IsSystem { get; set; }

        [XmlAttribute("isView")]
        public bool IsView { get; set; }

        [XmlAttribute("useInOlap")]
        public bool UseInOlap { get; set; }

        /// <summary>
        /// Ключ глобален: значения идентификатора заполняются вставкой, а не базой.
        /// </summary>
        [XmlAttribute("keyIsGlobal")]
        public bool KeyIsGlobal { get; set; }

        /// <summary>
        /// Ширина ключа в байтах.
        /// </summary>
        [XmlAttribute("keyWidth")]
        public int KeyWidth { get; set; }

        /// <summary>
        /// Имена членов измерения уникальны.
        /// </summary>
        [XmlAttribute("uniqueName")]
        public bool UniqueName { get; set; }

        /// <summary>
        /// Таблица изменений источника.
        /// </summary>
        [XmlAttribute("changesTableName")]
        public string ChangesTableName { get; set; }

        /// <summary>
        /// Таблица источника.
        /// </summary>
        [XmlAttribute("srcTableName")]
        public string SrcTableName { get; set; }

        /// <summary>
        /// Объект OLAP, который загружается из таблицы.
        /// </summary>
        [XmlAttribute("olapObject")]
        public string OlapObject { get; set; }

        private TableInfo changesIdSource;

        public string GetOlapObject()
        {
            return this.OlapObject;
        }

        public AttributeInfo GetKeyAttribute()
        {
            foreach (AttributeInfo attribute in this.Attributes)
            {
                if (attribute.IsPrimaryKey)
                    return attribute;
            }
            return null;
        }

        public AttributeInfo KeyAttribute()
        {
            return GetKeyAttribute();
        }

        public AttributeInfo GetPK()
        {
            return GetKeyAttribute();
        }

        /// <summary>
        /// Ключевой атрибут, а без него первый атрибут-идентификатор.
        /// </summary>
        public AttributeInfo GetKeyOrIdentity()
        {
            AttributeInfo key = GetKeyAttribute();
            if (key != null)
                return key;
            foreach (AttributeInfo attribute in this.Attributes)
            {
                if (attribute.IsIdentity)
                    return attribute;
            }
            return null;
        }

        public AttributeInfo GetNameAttribute()
        {
            foreach (AttributeInfo attribute in this.Attributes)
            {
                if (attribute.IsName)
                    return attribute;
            }
            return null;
        }

        /// <summary>
        /// Ссылка таблицы на саму себя, задающая иерархию родитель-потомок.
        /// </summary>
        public ReferenceInfo GetParentAttribute()
        {
            foreach (ReferenceInfo reference in this.Dimensions)
            {
                if (reference.TypeName == this.Name)
                    return reference;
            }
            return null;
        }

        /// <summary>
        /// Атрибут-формула, задающий свертку иерархии.
        /// </summary>
        public AttributeInfo GetCustomRollupAttribute()
        {
            foreach (AttributeInfo attribute in this.Attributes)
            {
                if (attribute.IsFormula)
                    return attribute;
            }
            return null;
        }

        /// <summary>
        /// Атрибут-оператор, задающий унарный оператор иерархии.
        /// </summary>
        public AttributeInfo GetUnaryOperatorAttribute()
        {
            foreach (AttributeInfo attribute in this.Attributes)
            {
                if (attribute.IsOperator)
                    return attribute;
            }
            return null;
        }

        public AttributeInfo FindAttributeByName(string name)
        {
            foreach (AttributeInfo attribute in this.Attributes)
            {
                if (attribute.Name == name)
                    return attribute;
            }
            return null;
        }

        public AttributeInfo FindAttribute(string name)
        {
            return FindAttributeByName(name);
        }

        /// <summary>
        /// Ссылки таблицы на другие таблицы, или null, если их нет.
        /// </summary>
        public ReferenceInfo[] GetRelationships()
        {
            return this.Dimensions.Length > 0 ? this.Dimensions : null;
        }

        /// <summary>
        /// Атрибуты, а за ними ссылки.
        /// </summary>
        public DataMemberInfo[] GetAllDataMembers()
        {
            List<DataMemberInfo> members = new List<DataMemberInfo>(this.Attributes);
            members.AddRange(this.Dimensions);
            return members.ToArray();
        }

        /// <summary>
        /// Описание источника идентификаторов изменений: копия таблицы, созданная при первом вызове.
        /// </summary>
        public TableInfo TryChangesIdSource()
        {
            if (this.changesIdSource == null)
                this.changesIdSource = Clone();
            return this.changesIdSource;
        }

        public TableInfo Clone()
        {
            return (TableInfo)MemberwiseClone();
        }

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
