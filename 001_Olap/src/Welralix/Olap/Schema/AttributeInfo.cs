using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Объект, содержащий информацию об атрибуте куба
    /// </summary>
    [System.Serializable()]
    public sealed class AttributeInfo : DataMemberInfo
    {
        #region Fields

        /// <summary>
        /// Длины столбцов, которые мы можем интерпретировать как целые числа.
        /// </summary>
        private static readonly Dictionary<DataType, int> lengths;

        /// <summary>
        /// Our interpretation of data types.
        /// </summary>
        private static readonly Dictionary<SqlDbType, DataType> types;
        #endregion

        #region Constructor

        /// <summary>
        /// Статический конструктор.
        /// </summary>
        static AttributeInfo()
        {
            // SQL Server types mapped to Integration Services data types. Types not listed here
            // make DTSDataType throw KeyNotFoundException.
            types = new Dictionary<SqlDbType, DataType>();
            types.Add(SqlDbType.VarChar, DataType.DT_STR);
            types.Add(SqlDbType.NVarChar, DataType.DT_WSTR);
            types.Add(SqlDbType.TinyInt, DataType.DT_UI1);
            types.Add(SqlDbType.SmallInt, DataType.DT_I2);
            types.Add(SqlDbType.Int, DataType.DT_I4);
            // DateTime is mapped to a date-only type, so any time of day is not carried over.
            types.Add(SqlDbType.DateTime, DataType.DT_DBDATE);
            types.Add(SqlDbType.Float, DataType.DT_R8);
            types.Add(SqlDbType.Decimal, DataType.DT_NUMERIC);
            types.Add(SqlDbType.UniqueIdentifier, DataType.DT_GUID);
            types.Add(SqlDbType.Bit, DataType.DT_BOOL);
            types.Add(SqlDbType.Money, DataType.DT_CY);

            // Fixed byte widths for the numeric and date types. String and decimal types are
            // absent because their size comes from Length, Precision and Scale.
            lengths = new Dictionary<DataType, int>();
            lengths.Add(DataType.DT_I1, 1);
            lengths.Add(DataType.DT_I2, 2);
            lengths.Add(DataType.DT_I4, 4);
            lengths.Add(DataType.DT_DBDATE, 4);
            lengths.Add(DataType.DT_R8, 8);
        }

        /// <summary>
        /// Create new instance of the <see cref="AttributeInfo"/> class.
        /// </summary>
        public AttributeInfo()
        {
            // An attribute made with no settings is a visible VarChar used in OLAP with an
            // optimised hierarchy. XML attributes left out on deserialise keep these values.
            DbType = SqlDbType.VarChar;
            HierarchyOptimized = true;
            UseInOlap = true;
            Visible = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Тип для SQL.
        /// </summary>
        [XmlAttribute("dbType")]
        public SqlDbType DbType { get; set; }

        /// <summary>
        /// Длина.
        /// </summary>
        [XmlAttribute("length")]
        public int Length { get; set; }

        /// <summary>
        /// Точность.
        /// </summary>
        [XmlAttribute("precision")]
        public int Precision { get; set; }

        /// <summary>
        /// Масштаб.
        /// </summary>
        [XmlAttribute("scale")]
        public int Scale { get; set; }

        /// <summary>
        /// Способ использования атрибута в OLAP.
        /// </summary>
        [XmlAttribute("useInOlap")]
        public bool UseInOlap { get; set; }

        /// <summary>
        /// Видимость атрибута в клиенте.
        /// </summary>
        [XmlAttribute("visible")]
        public bool Visible { get; set; }

        /// <summary>
        /// Вычисляемый атрибут включен в иерархию.
        /// </summary>
        [XmlAttribute("hierarchyEnabled")]
        public bool HierarchyEnabled { get; set; }

        /// <summary>
        /// Признак того, что иерархия атрибута оптимизирована.
        /// </summary>
        [XmlAttribute("hierarchyOptimized")]
        public bool HierarchyOptimized { get; set; }

        /// <summary>
        /// Является ли мерой.
        /// </summary>
        [XmlAttribute("isMeasure")]
        public bool IsMeasure { get; set; }

        /// <summary>
        /// Является ли регистратором.
        /// </summary>
        [XmlAttribute("isRegistrator")]
        public bool IsRegistrator { get; set; }

        /// <summary>
        /// Является ли первичным ключом.
        /// Устанавливается на этапе заполнения данных куба.
        /// </summary>
        [XmlAttribute("isPrimaryKey")]
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// Является ли идентификатором записи.
        /// Устанавливается на этапе заполнения данных куба.
        /// </summary>
        [XmlAttribute("isIdentity")]
        public bool IsIdentity { get; set; }

        /// <summary>
        /// Является ли атрибутом имени.
        /// </summary>
        [XmlAttribute("isName")]
        public bool IsName { get; set; }

        /// <summary>
        /// Является ли вычисляемый атрибут аргументом (E0..En - Находим все возможные атрибуты)
        /// </summary>
        [XmlAttribute("isOperator")]
        public bool IsOperator { get; set; }

        /// <summary>
        /// Является ли вычисляемый атрибут формулой
        /// </summary>
        [XmlAttribute("isFormula")]
        public bool IsFormula { get; set; }

        /// <summary>
        /// Тип атрибута.
        /// </summary>
        [XmlAttribute("attributeType")]
        public string AttributeType { get; set; }

        /// <summary>
        /// Колонка значения словаря в БД.
        /// </summary>
        [XmlAttribute("valueColumn")]
        public string ValueColumn { get; set; }

        /// <summary>
        /// Колонка ключа словаря в БД.
        /// </summary>
        [XmlAttribute("keyColumn")]
        public string KeyColumn { get; set; }

        /// <summary>
        /// Gets type for IS.
        /// </summary>
        [XmlIgnore]
        public DataType DTSDataType
        {
            // Throws for any DbType with no entry in the types table, for example BigInt, Char or
            // Date.
            get { return types[DbType]; }
        }
        #endregion

        #region Overrides

        ///<inheritdoc/>
        public override AttributeInfo AsAttribute()
        {
            // An attribute is its own attribute view, so no copy is made.
            return this;
        }

        ///<inheritdoc/>
        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
        #endregion
    }
}
