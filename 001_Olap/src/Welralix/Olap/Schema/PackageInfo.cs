using System.Data.Common;
using System.IO;
using System.Xml.Serialization;

namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Схема пакета: таблицы, кубы, преобразования, сценарии, базы данных и их подключения.
    /// </summary>
    [System.Serializable()]
    [XmlRoot("package")]
    public sealed class PackageInfo : NamedElementInfo
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(PackageInfo));

        public PackageInfo()
        {
            this.CodePage = 1251;
        }

        [XmlElement("table")]
        public TableInfo[] Tables
        {
            get { return NullSafe.ArrayOrEmpty<TableInfo>(this.tables); }
            set { this.tables = value; }
        }

        private TableInfo[] tables;

        [XmlElement("cube")]
        public CubeInfo[] Cubes
        {
            get { return NullSafe.ArrayOrEmpty<CubeInfo>(this.cubes); }
            set { this.cubes = value; }
        }

        private CubeInfo[] cubes;

        [XmlElement("transformation")]
        public TransformationInfo[] Transformations
        {
            get { return NullSafe.ArrayOrEmpty<TransformationInfo>(this.transformations); }
            set { this.transformations = value; }
        }

        private TransformationInfo[] transformations;

        /// <summary>
        /// Сценарии пакета (действия), выполняемые на своих фазах или по имени.
        /// </summary>
        [XmlElement("script")]
        public ScriptInfo[] Scripts
        {
            get { return NullSafe.ArrayOrEmpty<ScriptInfo>(this.scripts); }
            set { this.scripts = value; }
        }

        private ScriptInfo[] scripts;

        /// <summary>
        /// Кодовая страница строковых данных.
        /// </summary>
        [XmlAttribute("codePage")]
        public int CodePage { get; set; }

        /// <summary>
        /// Строить ли пакет инкрементальной загрузки.
        /// </summary>
        [XmlAttribute("createIncPackage")]
        public bool CreateIncPackage { get; set; }

        [XmlAttribute("isStandardEdition")]
        public bool IsStandardEdition { get; set; }

        [XmlAttribute("srcDatabaseName")]
        public string SrcDatabaseName { get; set; }

        /// <summary>
        /// База данных хранилища.
        /// </summary>
        [XmlAttribute("destDatabaseName")]
        public string DestDatabaseName { get; set; }

        /// <summary>
        /// Размер базы данных хранилища, МБ.
        /// </summary>
        [XmlAttribute("destDatabaseSize")]
        public int DestDatabaseSize { get; set; }

        /// <summary>
        /// Аналитическая база данных.
        /// </summary>
        [XmlAttribute("destSsasDatabaseName")]
        public string DestSsasDatabaseName { get; set; }

        /// <summary>
        /// Таблица узлов, по которой отбираются изменения.
        /// </summary>
        [XmlAttribute("nodeTableName")]
        public string NodeTableName { get; set; }

        /// <summary>
        /// Подключение OLE DB к базе данных хранилища.
        /// </summary>
        [XmlAttribute("destConnectionString")]
        public string DestConnectionString { get; set; }

        /// <summary>
        /// Подключение OLE DB к базе master сервера хранилища.
        /// </summary>
        [XmlAttribute("masterConnectionString")]
        public string MasterConnectionString { get; set; }

        /// <summary>
        /// Подключение к серверу Analysis Services, без базы данных.
        /// </summary>
        [XmlAttribute("ssasConnectionString")]
        public string SsasConnectionString { get; set; }

        /// <summary>
        /// Загружает схему из файла и связывает каждую ссылку с ее таблицей.
        /// </summary>
        public static PackageInfo Load(string fileName)
        {
            PackageInfo package;
            using (Stream stream = File.OpenRead(fileName))
            {
                package = (PackageInfo)serializer.Deserialize(stream);
            }
            foreach (TableInfo table in package.Tables)
            {
                package.resolve(table);
                if (table.IncrementInfo != null)
                    package.resolve(table.IncrementInfo);
            }
            foreach (CubeInfo cube in package.Cubes)
            {
                foreach (CubeDimensionInfo dimension in cube.Dimensions)
                    dimension.Dimension = package.FindTable(dimension.TypeName);
            }
            return package;
        }

        private void resolve(TableInfo table)
        {
            foreach (ReferenceInfo reference in table.Dimensions)
                reference.Dimension = FindTable(reference.TypeName);
        }

        public string GetDestConnectionString()
        {
            return this.DestConnectionString;
        }

        public string GetMasterConnectionString()
        {
            return this.MasterConnectionString;
        }

        /// <summary>
        /// Подключение к аналитической базе данных; с пустым именем - к серверу.
        /// </summary>
        public string GetSsasConnectionString(string databaseName)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = this.SsasConnectionString;
            if (!string.IsNullOrEmpty(databaseName))
                builder["Initial Catalog"] = databaseName;
            return builder.ConnectionString;
        }

        public string GetConnectionString(string databaseName)
        {
            return GetSsasConnectionString(databaseName);
        }

        /// <summary>
        /// Подключение к базе данных с этим именем: хранилищу, источнику или аналитической базе.
        /// </summary>
        public string GetConnectionInfoByName(string databaseName)
        {
            if (databaseName == this.DestDatabaseName)
                return GetDestConnectionString();
            if (databaseName == this.DestSsasDatabaseName)
                return GetSsasConnectionString(databaseName);
            return null;
        }

        public TableInfo FindTable(string name)
        {
            foreach (TableInfo table in this.Tables)
            {
                if (table.Name == name)
                    return table;
            }
            return null;
        }

        public TableInfo FindDimension(string typeName)
        {
            return FindTable(typeName);
        }

        public TableInfo FindDimensionByName(string name)
        {
            return FindTable(name);
        }

        public TransformationInfo GetTransformationByName(string name)
        {
            foreach (TransformationInfo transformation in this.Transformations)
            {
                if (transformation.Name == name)
                    return transformation;
            }
            return null;
        }

        public ScriptInfo FindScript(string name)
        {
            foreach (ScriptInfo script in this.Scripts)
            {
                if (script.Name == name)
                    return script;
            }
            return null;
        }

        public ScriptInfo GetActionByName(string name)
        {
            return FindScript(name);
        }

        /// <summary>
        /// Материализует ли какое-либо преобразование свой результат в эту таблицу.
        /// </summary>
        public bool TableAssociatedWithTransformation(string tableName)
        {
            foreach (TransformationInfo transformation in this.Transformations)
            {
                if (transformation.Materialization && transformation.OutputMaterializationName == tableName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Является ли представление результатом какого-либо преобразования.
        /// </summary>
        public bool ViewAssociatedWithTransformation(string viewName)
        {
            foreach (TransformationInfo transformation in this.Transformations)
            {
                if (transformation.OutputViewName == viewName)
                    return true;
            }
            return false;
        }

        public override void Accept(SchemaVisitorBase visitor)
        {
            visitor.Visit(this);
        }
    }
}
