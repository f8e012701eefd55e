using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Sql-команда, представляющая собой результат соединения двух
    /// других таблиц или команд 
    /// </summary>
    [System.Serializable()]
    public sealed class JoinInfo : SourceElementInfo
    {
      /// <summary>
      /// Создает новый экземпляр класса.
      /// </summary>

      public JoinInfo()
      {
      }

      /// <summary>
      /// Левый источник соединения.
      /// </summary>
      [XmlElement("left")]
      public SourceInfo Left
      {
         // Left and Right are any source, so joins can nest. A join can itself be a side of
         // another join.
         get;
         set;
      }

      /// <summary>
      /// Правый источник соединения.
      /// </summary>
      [XmlElement("right")]
      public SourceInfo Right
      {
         get;
         set;
      }

      /// <summary>
      /// Имя атрибута первой таблицы который будет участвовать в соединении
      /// </summary>
      [XmlAttribute("leftKey")]
      public string LeftPK
      {
         // Column names matched from the left and right sources. The kind of join is held in
         // JoinType as free text.
         get;
         set;
      }

      /// <summary>
      /// Имя атрибута второй таблицы который будет участвовать в соединении
      /// </summary>
      [XmlAttribute("rightKey")]
      public string RightPK
      {
         get;
         set;
      }

      /// <summary>
      /// Тип соединения
      /// </summary>
      [XmlAttribute("type")]
      public string JoinType
      {
         get;
         set;
      }

      public override void Accept(SchemaVisitorBase visitor)
      {
          visitor.Visit(this);
      }
   }
}
