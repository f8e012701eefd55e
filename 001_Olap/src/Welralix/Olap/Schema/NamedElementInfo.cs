using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Именованный элемент схемы.
    /// </summary>
    [System.Serializable()]
    public abstract class NamedElementInfo : Info
    {
        /// <summary>
        /// Имя элемента.
        /// </summary>
        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
