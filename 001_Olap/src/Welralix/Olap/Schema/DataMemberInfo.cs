using System;
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Объект, содержащий информацию о столбце таблицы факта, участвующем в формировании атрибута или иерархии
    /// </summary>
    [System.Serializable()]
    public abstract class DataMemberInfo : NamedElementInfo
    {
    
        [XmlAttribute("dataMember")]
        public string DataMember
        {
            get { return this.dataMember; }
            // Trims on set, so " Qty " is stored as "Qty". A null value throws, which also happens
            // when XML supplies null.
            set { this.dataMember = value.Trim(); }
        }
        private string dataMember;

        /// <summary>
        /// Gives the attribute view of a data member. AttributeInfo returns itself.
        /// </summary>
        public abstract AttributeInfo AsAttribute();
    }
}
