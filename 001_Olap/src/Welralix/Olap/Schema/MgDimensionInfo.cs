/*
 * Ties a measure group to the cube dimension named by LinkedCubeDim, with a kind string and
 * fact-to-dimension column pairs read from repeated link elements.
 */
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Измерения группы мер куба.
    /// </summary>
    [System.Serializable()]
    public sealed class MgDimensionInfo : Info
    {
        public MgDimensionInfo()
        {
        }

        [XmlAttribute("linkedCubeDim")]
        public string LinkedCubeDim
        {
            get;
            set;
        }

        [XmlAttribute("kind")]
        public string Kind
        {
            get;
            set;
        }

        /// <summary>
        /// Each link pairs a fact foreign-key column with a dimension key column; the getter passes
        /// the stored array through NullSafe.ArrayOrEmpty.
        /// </summary>
        [XmlElement("link")]
        public MgLinkInfo[] Links
        {
            get
            {
                return NullSafe.ArrayOrEmpty<MgLinkInfo>(this.links);
            }
            set
            {
                this.links = value;
            }
        }
        private MgLinkInfo[] links;

        #region

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
        #endregion      
    }    
}
