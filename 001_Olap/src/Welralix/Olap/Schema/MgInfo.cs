/*
 * Describes a cube measure group: the fact table name, plus dimension links and measures, both
 * deserialized from repeated XML elements and visited through Accept.
 */
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Группа мер куба.
    /// </summary>
    [System.Serializable()]
    public sealed class MgInfo : NamedElementInfo
    {
        public MgInfo()
        {
        }

        /// <summary>
        /// Имя таблицы факта.
        /// </summary>
        [XmlAttribute("factTableName")]
        public string FactTableName
        {
          get;
          set;
        }

        /// <summary>
        /// Uses the same element name as CubeInfo.Dimensions, but the serializer maps it by
        /// declaring type, so here it yields MgDimensionInfo items.
        /// </summary>
        [XmlElement("dimension")]
        public MgDimensionInfo[] Dimensions
        {
        get {
          return NullSafe.ArrayOrEmpty<MgDimensionInfo>(this.dimensions);
        }
        set
        {
          this.dimensions = value;
        }
        }
        private MgDimensionInfo[] dimensions;

        /// <summary>
        /// Each measure element names a fact column and how it is aggregated.
        /// </summary>
        [XmlElement("measure")]
        public MgMeasureInfo[] Measures
        {
        get {
          return NullSafe.ArrayOrEmpty<MgMeasureInfo>(this.measures);
        }
        set {
          this.measures = value;
        }
        }
        private MgMeasureInfo[] measures;

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
