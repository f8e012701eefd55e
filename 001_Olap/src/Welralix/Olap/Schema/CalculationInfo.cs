using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Часть куба, описывающая Именованное вычисление (Calculation).
    /// </summary>
    [System.Serializable()]
    public sealed class CalculationInfo : NamedElementInfo
    {
      public CalculationInfo()
      {
      }

      /// <summary>
      /// Gets or Sets Expression.
      /// </summary>
      [XmlElement("expression")]
      public string Expression
      {
         // Written as a child element, not an attribute, so long formula text does not need
         // attribute escaping.
         get;
         set;
      }
      #region

      public override void Accept(SchemaVisitorBase visitor)
      {
          visitor.Visit(this);
      }
      #endregion      
   }
}
