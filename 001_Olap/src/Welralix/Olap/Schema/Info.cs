using System;
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Detailed informatoion about object.
    /// </summary>
    [System.Serializable()]
    public abstract class Info
    {
        /// <summary>
        /// Создает новый экземпляр класса.
        /// </summary>
        protected Info()
        {
        }

        /// <summary>
        /// Each concrete schema type passes itself to the matching Visit overload of the visitor.
        /// </summary>
        public abstract void Accept(SchemaVisitorBase visitor);
    }
}
