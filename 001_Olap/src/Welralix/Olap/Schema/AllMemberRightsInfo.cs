using System;
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Объект, содержащий информацию об опции 'All members Allowed'.
    /// </summary>
    [Serializable]
    public sealed class AllMemberRightsInfo : Info
    {
        #region Constructor

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AllMemberRightsInfo"/>.
        /// </summary>
        public AllMemberRightsInfo()
        {            
        }
        #endregion Constructor
        
        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>Анализируемый параметр.</value>
        [XmlAttribute("dimensionName")]
        public string DimensionName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all members are allowed.
        /// </summary>
        /// <value>Анализируемый параметр.</value>
        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }
        #endregion Properties

        #region Abstract methods override

        /// <inheritdoc/>
        public override void Accept(SchemaVisitorBase visitor)
        {
            // Sends the visitor to its overload for this type, which is picked at compile time
            // from the static type of this.
            visitor.Visit(this);
        }
        #endregion Abstract methods override
    }
}
