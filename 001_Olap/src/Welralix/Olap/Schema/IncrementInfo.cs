using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Часть источника в куба, описывающая инкрементально обновляемую таблицу.
    /// </summary>
    /// <module>Welralix.Olap.Schema</module>
    [System.Serializable()]
    public sealed class IncrementInfo : TableInfo
    {
        /// <summary>
        /// Создает новый экземпляр класса.
        /// </summary>
        public IncrementInfo() 
        {
        }
    }
}
