/*
 * Describes one measure of a measure group as four string XML attributes: the source column,
 * aggregation function, display folder and format string.
 */
using System;
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Мера куба, определенная в группе мер.
    /// </summary>
    [System.Serializable()]
    public sealed class MgMeasureInfo : Info
    {
        public MgMeasureInfo()
        {
        }

        [XmlAttribute("column")]
        public string Column
        {
            get;
            set;
        }

        [XmlAttribute("aggregationFunction")]
        public string AggregationFunction
        {
            get;
            set;
        }

        [XmlAttribute("displayFolder")]
        public string DisplayFolder
        {
          get;
          set;
        }

        [XmlAttribute("format")]
        public string Format  
        {
          get;
          set;
        }

        /// <summary>
        /// The visitor's Visit overload for MgMeasureInfo is chosen by the static type of this.
        /// </summary>
        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
