/*
 * Describes a cube's reference to a dimension: its type, fact table and fact column as XML
 * attributes, plus visible attributes read from repeated visibleAttribute elements.
 */
using System;
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Объект, содержащий информацию о ссылке на кубическое измерение
    /// </summary>
    [System.Serializable()]
    public sealed class CubeDimensionInfo : ReferenceInfo
    {
        public CubeDimensionInfo()
        {
        }

        [XmlAttribute("dimType")]
        public string DimType
        {
            get;
            set;
        }

        [XmlAttribute("factTable")]
        public string FactTable
        {
            get;
            set;
        }

        [XmlAttribute("factColumn")]
        public string FactColumn
        {
            get;
            set;
        }

        [XmlElement("visibleAttribute")]
        public AttributeVisibleInfo[] VisibleAttributes
        {
            get
            {
                return NullSafe.ArrayOrEmpty<AttributeVisibleInfo>(this.visibleAttributes);
            }
            set
            {
                this.visibleAttributes = value;
            }
        }
        /// <summary>
        /// Backing field filled by the XML serializer through the setter; reads go through
        /// VisibleAttributes.
        /// </summary>
        private AttributeVisibleInfo[] visibleAttributes;

        #region Additional
        /// <summary>
        /// Scans VisibleAttributes in order with a case-sensitive ordinal comparison on Name,
        /// returning true at the first match and false if none matches.
        /// </summary>
        public bool HasVisibleAttribute(string name)
        {
            foreach (var item in this.VisibleAttributes)
            {
                if (item.Name == name)
                    return true;
            }
            return false;
        }
        #endregion
    }
}
