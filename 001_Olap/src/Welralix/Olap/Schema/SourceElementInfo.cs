using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Источник данных таблицы: команда, соединение, XML-таблица или сводная таблица.
    /// </summary>
    [System.Serializable()]
    public abstract class SourceElementInfo : NamedElementInfo
    {
        /// <summary>
        /// Ключевой столбец источника, по которому отсортированы строки.
        /// </summary>
        [XmlAttribute("key")]
        public string Key
        {
            get;
            set;
        }
    }
}
