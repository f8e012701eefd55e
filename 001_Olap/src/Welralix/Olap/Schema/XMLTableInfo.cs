/*
 * Turns a table whose columns and rows are written inline in the schema into DataSet XML.
 * XmlSerializer fills Columns from column elements and keeps each row element whole. ToXmlString
 * builds a DataTable typed by GetClrType, converts each row attribute named like a column to that
 * type, and writes the set with its inline XSD through a writer that reports the requested
 * encoding.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Таблица, данные которой заданы в самой схеме: столбцы и строки.
    /// </summary>
    [System.Serializable()]
    public sealed class XMLTableInfo : SourceElementInfo
    {
        public XMLTableInfo()
        {
        }

        [XmlElement("column")]
        public AttributeInfo[] Columns
        {
            get { return NullSafe.ArrayOrEmpty<AttributeInfo>(this.columns); }
            set { this.columns = value; }
        }

        private AttributeInfo[] columns;

        /// <summary>
        /// Строки: у каждой значения столбцов заданы атрибутами с их именами.
        /// </summary>
        [XmlAnyElement("row")]
        public XmlElement[] Rows
        {
            get { return NullSafe.ArrayOrEmpty<XmlElement>(this.rows); }
            set { this.rows = value; }
        }

        private XmlElement[] rows;

        /// <summary>
        /// Данные таблицы в XML со встроенной схемой, в кодировке кодовой страницы.
        /// </summary>
        public string ToXmlString(int codePage)
        {
            DataTable table = new DataTable(this.Name);
            foreach (AttributeInfo column in this.Columns)
            {
                table.Columns.Add(column.Name, GetClrType(column.DbType));
            }
            foreach (XmlElement row in this.Rows)
            {
                DataRow dataRow = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    // Lookup is by exact attribute name; a column missing from this row stays
                    // DBNull, and attributes that match no column are ignored.
                    XmlAttribute value = row.Attributes[column.ColumnName];
                    // Because of the invariant culture, a Decimal must be written "12.5", not
                    // "12,5"; a Bit must be "true" or "false", since "1" does not convert to bool;
                    // a failed conversion throws out of ToXmlString.
                    if (value != null)
                        dataRow[column] = Convert.ChangeType(value.Value, column.DataType, CultureInfo.InvariantCulture);
                }
                table.Rows.Add(dataRow);
            }
            DataSet dataSet = new DataSet(this.Name);
            dataSet.Tables.Add(table);

            // GetEncoding throws on an unknown code page. StringWriter alone would report UTF-16;
            // this writer reports the code page's encoding, though the result is still a .NET
            // string.
            StringWriterWithEncoding writer = new StringWriterWithEncoding(Encoding.GetEncoding(codePage));
            dataSet.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        /// <summary>
        /// Types not listed, such as NVarChar or BigInt, map to string, so their text is stored
        /// unchanged.
        /// </summary>
        private static Type GetClrType(SqlDbType dbType)
        {
            switch (dbType)
            {
                case SqlDbType.Int:
                    return typeof(int);
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                    return typeof(decimal);
                case SqlDbType.DateTime:
                    return typeof(DateTime);
                case SqlDbType.Float:
                    return typeof(double);
                case SqlDbType.Bit:
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }

        private sealed class StringWriterWithEncoding : StringWriter
        {
            private readonly Encoding encoding;

            public StringWriterWithEncoding(Encoding encoding)
            {
                this.encoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return this.encoding; }
            }
        }

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
