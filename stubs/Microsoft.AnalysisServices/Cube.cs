// Stand-in for Analysis Management Objects (AMO), which no registry serves: cubes, their
// dimensions, measure groups, measures, partitions, actions and MDX scripts, with only the members
// that Welralix calls.
using System.Collections.Generic;

namespace Microsoft.AnalysisServices
{
    /// <summary>
    /// Cubes, measure groups and their parts form a tree joined by Owner links, which the [Link]
    /// properties walk upward, so an object must be added to its parent's collection before those
    /// properties are read. Adding a cube dimension finds the database dimension through the cube's
    /// Parent, so the cube must already be in a database that holds a dimension of that ID. It then
    /// copies each of that dimension's attributes and hierarchies as visible and enabled;
    /// attributes or hierarchies added to the dimension later are not copied. A measure group takes
    /// each cube dimension at most once. The enums hold only some of the values of the AMO enums of
    /// those names.
    /// </summary>
    public enum ProcessingMode { Regular, LazyAggregations }
    public enum MeasureGroupType { Regular, Sales }
    public enum AggregationFunction { Sum, Count, Min, Max, FirstChild, LastChild }
    public enum MeasureGroupAttributeType { Regular, Granularity }
    public enum ReferenceDimensionMaterialization { Indirect, Regular }
    public enum ActionType { DataSet, Url, Rowset }
    public enum ActionTargetType { Cells, Cube }
    public enum AttributeBindingType { All, Key, Name }

    public class Cube : MajorObject
    {
        public Cube()
        {
            Dimensions = new CubeDimensionCollection(this);
            MeasureGroups = new NewingCollection<MeasureGroup>(this);
            Actions = new NamedCollection<Action>(this);
            MdxScripts = new NamedCollection<MdxScript>(this);
        }

        public Binding Source { get; set; }
        public StorageMode StorageMode { get; set; }
        public ErrorConfiguration ErrorConfiguration { get; set; }
        public CubeDimensionCollection Dimensions { get; private set; }
        public NewingCollection<MeasureGroup> MeasureGroups { get; private set; }
        public NamedCollection<Action> Actions { get; private set; }
        public NamedCollection<MdxScript> MdxScripts { get; private set; }

        [Link]
        public Database Parent
        {
            get { return (Database)Owner; }
        }

        /// <summary>The measures of every measure group, in group order.</summary>
        [Link]
        public IEnumerable<Measure> AllMeasures
        {
            get
            {
                List<Measure> measures = new List<Measure>();
                foreach (MeasureGroup group in MeasureGroups) measures.AddRange(group.Measures);
                return measures;
            }
        }
    }

    public class CubeAttribute : ModelComponent
    {
        public string AttributeID { get; set; }
        public bool AttributeHierarchyVisible { get; set; }
        public bool AttributeHierarchyEnabled { get; set; }
        public OptimizationType AttributeHierarchyOptimizedState { get; set; }

        /// <summary>The database dimension's attribute of that ID.</summary>
        [Link]
        public DimensionAttribute Attribute
        {
            get { return ((CubeDimension)Owner).Dimension.Attributes.Find(AttributeID); }
        }
    }

    public class CubeHierarchy : ModelComponent
    {
        public string HierarchyID { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>Parts of a cube dimension found by index or by the ID of what they stand for.</summary>
    public class CubeDimensionPartCollection<T> : PartCollection<T> where T : ModelComponent
    {
        private readonly System.Func<T, string> id;

        internal CubeDimensionPartCollection(System.Func<T, string> id)
        {
            this.id = id;
        }

        public T this[string itemID]
        {
            get
            {
                foreach (T item in this)
                {
                    if (id(item) == itemID) return item;
                }
                throw new System.ArgumentException("No part has the ID '" + itemID + "'.", "itemID");
            }
        }
    }

    public class CubeDimension : NamedComponent
    {
        public CubeDimension()
        {
            Attributes = new CubeDimensionPartCollection<CubeAttribute>(a => a.AttributeID);
            Hierarchies = new CubeDimensionPartCollection<CubeHierarchy>(h => h.HierarchyID);
        }

        public string DimensionID { get; set; }
        public CubeDimensionPartCollection<CubeAttribute> Attributes { get; private set; }
        public CubeDimensionPartCollection<CubeHierarchy> Hierarchies { get; private set; }

        /// <summary>The database dimension that this cube dimension uses.</summary>
        [Link]
        public Dimension Dimension
        {
            get { return ((Cube)Owner).Parent.Dimensions.Find(DimensionID); }
        }
    }

    public class CubeDimensionCollection : NamedCollection<CubeDimension>
    {
        internal CubeDimensionCollection(ModelComponent owner) : base(owner)
        {
        }

        /// <summary>Adds a cube dimension on a database dimension and takes its attributes and hierarchies.</summary>
        public CubeDimension Add(string dimensionID, string name, string id)
        {
            return Add(new CubeDimension { DimensionID = dimensionID, Name = name, ID = id });
        }

        internal override void OnAdded(CubeDimension item)
        {
            Dimension dimension = item.Dimension;
            if (dimension == null) throw new System.ArgumentException("The database has no dimension with the ID '" + item.DimensionID + "'.");
            foreach (DimensionAttribute attribute in dimension.Attributes)
            {
                item.Attributes.Add(new CubeAttribute
                {
                    Owner = item,
                    AttributeID = attribute.ID,
                    AttributeHierarchyVisible = true,
                    AttributeHierarchyEnabled = true,
                    AttributeHierarchyOptimizedState = attribute.AttributeHierarchyOptimizedState
                });
            }
            foreach (Hierarchy hierarchy in dimension.Hierarchies)
            {
                item.Hierarchies.Add(new CubeHierarchy { Owner = item, HierarchyID = hierarchy.ID, Enabled = true, Visible = true });
            }
        }
    }

    public class MeasureGroupAttribute : ModelComponent
    {
        public MeasureGroupAttribute()
        {
            KeyColumns = new PartCollection<DataItem>();
        }

        public string AttributeID { get; set; }
        public MeasureGroupAttributeType Type { get; set; }
        public PartCollection<DataItem> KeyColumns { get; private set; }
    }

    public class MeasureGroupAttributeCollection : PartCollection<MeasureGroupAttribute>
    {
        public new MeasureGroupAttribute Add(string attributeID)
        {
            MeasureGroupAttribute attribute = new MeasureGroupAttribute { AttributeID = attributeID };
            base.Add(attribute);
            return attribute;
        }
    }

    public abstract class MeasureGroupDimension : ModelComponent
    {
        protected MeasureGroupDimension()
        {
            Attributes = new MeasureGroupAttributeCollection();
        }

        public string CubeDimensionID { get; set; }
        public MeasureGroupAttributeCollection Attributes { get; private set; }

        /// <summary>The database dimension of the cube dimension of that ID in the measure group's cube.</summary>
        [Link]
        public Dimension Dimension
        {
            get { return ((MeasureGroup)Owner).Parent.Dimensions.Find(CubeDimensionID).Dimension; }
        }
    }

    public class RegularMeasureGroupDimension : MeasureGroupDimension
    {
        public RegularMeasureGroupDimension(string cubeDimensionID)
        {
            CubeDimensionID = cubeDimensionID;
        }
    }

    public class DegenerateMeasureGroupDimension : MeasureGroupDimension
    {
        public DegenerateMeasureGroupDimension(string cubeDimensionID)
        {
            CubeDimensionID = cubeDimensionID;
        }
    }

    public class ReferenceMeasureGroupDimension : MeasureGroupDimension
    {
        public string IntermediateCubeDimensionID { get; set; }
        public string IntermediateGranularityAttributeID { get; set; }
        public ReferenceDimensionMaterialization Materialization { get; set; }
    }

    public class MeasureGroupDimensionCollection : PartCollection<MeasureGroupDimension>
    {
        private readonly MeasureGroup owner;

        internal MeasureGroupDimensionCollection(MeasureGroup owner)
        {
            this.owner = owner;
        }

        public new MeasureGroupDimension Add(MeasureGroupDimension dimension)
        {
            if (Find(dimension.CubeDimensionID) != null)
                throw new System.InvalidOperationException("The measure group already has the cube dimension '" + dimension.CubeDimensionID + "'.");
            dimension.Owner = owner;
            base.Add(dimension);
            return dimension;
        }

        /// <summary>The measure group dimension on the cube dimension of that ID, or null.</summary>
        public MeasureGroupDimension Find(string cubeDimensionID)
        {
            foreach (MeasureGroupDimension dimension in this)
            {
                if (dimension.CubeDimensionID == cubeDimensionID) return dimension;
            }
            return null;
        }
    }

    public class MeasureGroup : MajorObject
    {
        public MeasureGroup()
        {
            Measures = new NamedCollection<Measure>(this);
            Dimensions = new MeasureGroupDimensionCollection(this);
            Partitions = new NewingCollection<Partition>(this);
        }

        public StorageMode StorageMode { get; set; }
        public ProcessingMode ProcessingMode { get; set; }
        public MeasureGroupType Type { get; set; }
        public NamedCollection<Measure> Measures { get; private set; }
        public MeasureGroupDimensionCollection Dimensions { get; private set; }
        public NewingCollection<Partition> Partitions { get; private set; }

        [Link]
        public Cube Parent
        {
            get { return (Cube)Owner; }
        }

        [Link]
        public Database ParentDatabase
        {
            get { return Parent.Parent; }
        }
    }

    public class Measure : NamedComponent
    {
        public Measure(string name)
        {
            Name = name;
            ID = name;
            Visible = true;
        }

        public AggregationFunction AggregateFunction { get; set; }
        public string FormatString { get; set; }
        public string DisplayFolder { get; set; }
        public DataItem Source { get; set; }
        public bool Visible { get; set; }

        [Link]
        public MeasureGroup Parent
        {
            get { return (MeasureGroup)Owner; }
        }
    }

    public class Partition : MajorObject
    {
        public StorageMode StorageMode { get; set; }
        public Binding Source { get; set; }
    }

    public class CubeAttributeBinding : Binding
    {
        public string CubeID { get; set; }
        public string CubeDimensionID { get; set; }
        public string AttributeID { get; set; }
        public AttributeBindingType Type { get; set; }
    }

    public class MeasureBinding : Binding
    {
        public string MeasureID { get; set; }
    }

    public abstract class Action : NamedComponent
    {
        public ActionType Type { get; set; }
        public ActionTargetType TargetType { get; set; }
        public string Target { get; set; }
        public string Caption { get; set; }
        public string Condition { get; set; }
    }

    public class DrillThroughAction : Action
    {
        public DrillThroughAction(string name, string id)
        {
            Name = name;
            ID = id;
            Columns = new PartCollection<Binding>();
        }

        public bool Default { get; set; }
        public PartCollection<Binding> Columns { get; private set; }
    }

    public class Command
    {
        public string Text { get; set; }
    }

    public class MdxScript : MajorObject
    {
        public MdxScript(string name, string id)
        {
            Name = name;
            ID = id;
            Commands = new PartCollection<Command>();
        }

        public PartCollection<Command> Commands { get; private set; }
    }
}
