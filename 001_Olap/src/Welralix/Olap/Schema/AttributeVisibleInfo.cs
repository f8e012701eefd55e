using System;
namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Объект, содержащий информацию о видимом атрибуте измерения куба
    /// </summary>
    [System.Serializable()]
    public sealed class AttributeVisibleInfo : NamedElementInfo
    {
        /// <summary>
        /// A parameterless constructor is needed by XmlSerializer.
        /// </summary>
        public AttributeVisibleInfo()
        {
        }

        #region
        /// <summary>
        /// Carries only the name it inherits. CubeDimensionInfo.HasVisibleAttribute matches on that
        /// name.
        /// </summary>
        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
        #endregion
    }
}
