using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Объект, содержащий информацию о кубе.
    /// </summary>
    /// <module>Welralix.Olap.Schema</module>
    [System.Serializable()]
    public sealed class CubeInfo : NamedElementInfo
    {
        /// <summary>
        /// Создает новый экземпляр класса.
        /// </summary>
        public CubeInfo()
        {
            // Starts with empty arrays, so a new cube or a cube with no matching elements never
            // yields null here.
            this.Calculations = new CalculationInfo[] { };
            this.MeasureGroups = new MgInfo[] { };
        }



        /// <summary>
        /// Вычисления куба.
        /// </summary>
        [XmlElement("calculation")]
        public CalculationInfo[] Calculations
        {
            get;
            set;
        }

        /// <summary>
        /// Группы мер куба.
        /// </summary>
        [XmlElement("measureGroup")]
        public MgInfo[] MeasureGroups
        {
            get;
            set;
        }

        /// <summary>
        /// Starts empty, and the getter maps null to empty, so Dimensions never returns null.
        /// </summary>
        private CubeDimensionInfo[] dimensions = new CubeDimensionInfo[] {};
        
        /// <summary>
        /// Измерения куба.
        /// </summary>
        [XmlElement("dimension")]
        public CubeDimensionInfo[] Dimensions
        {
            // A null value may still be stored here by the setter. The getter covers it, but
            // direct use of the field does not.
            get { return NullSafe.ArrayOrEmpty<CubeDimensionInfo>(this.dimensions); }
            set { this.dimensions = value; }
        }

        public CubeDimensionInfo FindDimension(string dimensionName)
        {
            // Reads Dimensions, which maps a null field to empty. Returns null when nothing
            // matches.
            foreach (var item in this.Dimensions)
            {
                if (item.Name == dimensionName)
                    return item;
            }
            return null;
        }

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
