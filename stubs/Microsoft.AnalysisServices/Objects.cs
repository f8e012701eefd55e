// Stand-in for Analysis Management Objects (AMO), which no registry serves: the database, its data
// sources, source views, dimensions and cubes, with only the members that Welralix calls.
using System.Data;
using System.Data.OleDb;

namespace Microsoft.AnalysisServices
{
    /// <summary>
    /// The database, dimensions and hierarchies keep their data sources, source views, dimensions,
    /// cubes, attributes, hierarchies and levels in collections whose Add(name) makes an object
    /// that has that name as its ID. A DataItem binds to a table column and is typed WChar unless a
    /// type is given. KeyAttribute returns the first attribute whose usage is Key. An attribute
    /// relationship takes the related attribute's ID as both its ID and its name, so a second
    /// relationship to the same attribute is refused. The enums hold only some of the values of the
    /// AMO enums of those names.
    /// </summary>
    public enum DimensionType { Regular, Time, Accounts }
    public enum UnknownMemberBehavior { None, Visible, Hidden }
    public enum DimensionStorageMode { Molap, Rolap }
    public enum StorageMode { Molap, Rolap, Holap }
    public enum ErrorOption { IgnoreError, ReportAndContinue, ReportAndStop }
    public enum OptimizationType { FullyOptimized, NotOptimized }
    public enum AttributeUsage { Regular, Key, Parent }
    public enum AttributeType { Regular, Account, AccountName, AccountNumber, AccountType, Years, Quarters, Months, TenDays, Weeks, Date }
    public enum OrderBy { Key, Name }
    public enum MembersWithData { NonLeafDataVisible, NonLeafDataHidden }
    public enum RelationshipType { Flexible, Rigid }
    public enum NullProcessing { Automatic, ZeroOrBlank, UnknownMember, Error, Preserve }

    public class Database : MajorObject
    {
        public Database()
        {
            DataSources = new NewingCollection<DataSource>(this);
            DataSourceViews = new NewingCollection<DataSourceView>(this);
            Dimensions = new NewingCollection<Dimension>(this);
            Cubes = new NewingCollection<Cube>(this);
        }

        public Database(string name, string id) : this()
        {
            Name = name;
            ID = id;
        }

        public NewingCollection<DataSource> DataSources { get; private set; }
        public NewingCollection<DataSourceView> DataSourceViews { get; private set; }
        public NewingCollection<Dimension> Dimensions { get; private set; }
        public NewingCollection<Cube> Cubes { get; private set; }
    }

    public class DataSource : MajorObject
    {
        public string ConnectionString { get; set; }
    }

    public class DataSourceView : MajorObject
    {
        public string DataSourceID { get; set; }
        public DataSet Schema { get; set; }

        [Link]
        public Database Parent
        {
            get { return (Database)Owner; }
        }
    }

    public abstract class Binding
    {
    }

    public class ColumnBinding : Binding
    {
        public ColumnBinding(string tableID, string columnID)
        {
            TableID = tableID;
            ColumnID = columnID;
        }

        public string TableID { get; set; }
        public string ColumnID { get; set; }
    }

    public class DataSourceViewBinding : Binding
    {
        public DataSourceViewBinding(string dataSourceViewID)
        {
            DataSourceViewID = dataSourceViewID;
        }

        public string DataSourceViewID { get; set; }
    }

    public class QueryBinding : Binding
    {
        public QueryBinding(string dataSourceID, string queryDefinition)
        {
            DataSourceID = dataSourceID;
            QueryDefinition = queryDefinition;
        }

        public string DataSourceID { get; set; }
        public string QueryDefinition { get; set; }
    }

    /// <summary>A column of the source view that an object binds to.</summary>
    public class DataItem
    {
        public DataItem(string tableID, string columnID)
        {
            Source = new ColumnBinding(tableID, columnID);
            DataType = OleDbType.WChar;
        }

        public DataItem(string tableID, string columnID, OleDbType dataType) : this(tableID, columnID)
        {
            DataType = dataType;
        }

        public Binding Source { get; set; }
        public OleDbType DataType { get; set; }
        public int DataSize { get; set; }
        public NullProcessing NullProcessing { get; set; }
    }

    public class ErrorConfiguration
    {
        public long KeyErrorLimit { get; set; }
        public ErrorOption KeyNotFound { get; set; }
        public ErrorOption NullKeyNotAllowed { get; set; }
    }

    public class Dimension : MajorObject
    {
        public Dimension()
        {
            Attributes = new NewingCollection<DimensionAttribute>(this);
            Hierarchies = new NewingCollection<Hierarchy>(this);
        }

        public DimensionType Type { get; set; }
        public UnknownMemberBehavior UnknownMember { get; set; }
        public string AttributeAllMemberName { get; set; }
        public Binding Source { get; set; }
        public DimensionStorageMode StorageMode { get; set; }
        public ErrorConfiguration ErrorConfiguration { get; set; }
        public int Language { get; set; }
        public NewingCollection<DimensionAttribute> Attributes { get; private set; }
        public NewingCollection<Hierarchy> Hierarchies { get; private set; }

        /// <summary>The attribute whose usage is Key, or null.</summary>
        [Link]
        public DimensionAttribute KeyAttribute
        {
            get
            {
                foreach (DimensionAttribute attribute in Attributes)
                {
                    if (attribute.Usage == AttributeUsage.Key) return attribute;
                }
                return null;
            }
        }
    }

    public class AttributeRelationship : NamedComponent
    {
        public RelationshipType RelationshipType { get; set; }
    }

    public class AttributeRelationshipCollection : NamedCollection<AttributeRelationship>
    {
        internal AttributeRelationshipCollection(ModelComponent owner) : base(owner)
        {
        }

        /// <summary>A relationship to the attribute of that ID, which need not exist yet.</summary>
        public AttributeRelationship Add(string attributeID)
        {
            return Add(new AttributeRelationship { ID = attributeID, Name = attributeID });
        }
    }

    public class DimensionAttribute : NamedComponent
    {
        public DimensionAttribute()
        {
            KeyColumns = new PartCollection<DataItem>();
            AttributeRelationships = new AttributeRelationshipCollection(this);
            AttributeHierarchyVisible = true;
            AttributeHierarchyEnabled = true;
        }

        public AttributeUsage Usage { get; set; }
        public AttributeType Type { get; set; }
        public OrderBy OrderBy { get; set; }
        public PartCollection<DataItem> KeyColumns { get; private set; }
        public DataItem NameColumn { get; set; }
        public DataItem ValueColumn { get; set; }
        public DataItem CustomRollupColumn { get; set; }
        public DataItem UnaryOperatorColumn { get; set; }
        public bool AttributeHierarchyVisible { get; set; }
        public bool AttributeHierarchyEnabled { get; set; }
        public bool AttributeHierarchyOrdered { get; set; }
        public OptimizationType AttributeHierarchyOptimizedState { get; set; }
        public bool MemberNamesUnique { get; set; }
        public MembersWithData MembersWithData { get; set; }
        public string NamingTemplate { get; set; }
        public AttributeRelationshipCollection AttributeRelationships { get; private set; }
    }

    public class Level : NamedComponent
    {
        public string SourceAttributeID { get; set; }
    }

    public class Hierarchy : NamedComponent
    {
        public Hierarchy()
        {
            Levels = new NewingCollection<Level>(this);
        }

        public string AllMemberName { get; set; }
        public NewingCollection<Level> Levels { get; private set; }
    }
}
