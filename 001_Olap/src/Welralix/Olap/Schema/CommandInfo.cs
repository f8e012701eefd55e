/*
 * Holds a serializable SQL source element: a connection string and command text, both mapped to
 * XML attributes and handed to a schema visitor through Accept.
 */
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Команда SQL для получения данных.
    /// </summary>
    [System.Serializable()]
    public sealed class CommandInfo : SourceElementInfo
    {

        public CommandInfo()
        {
        }

        /// <summary>
        /// Строка подключения.
        /// </summary>
        [XmlAttribute("connectionString")]
        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// SQL команда
        /// </summary>
        [XmlAttribute("commandText")]
        public string CommandText
        {
            get;
            set;
        }

        /// <summary>
        /// Appends the command text in parentheses to the base result; for example, a base text of
        /// Orders and a command text of SELECT 1 give Orders (SELECT 1).
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", base.ToString(), this.CommandText);
        }

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
