// Stand-in for the SQL Server Integration Services data flow object model (not served by any
// registry): components, inputs, outputs, columns, external metadata, custom properties and paths.
// A path shows the upstream output's columns as the downstream virtual input. Sources read no
// database, so ReinitializeMetaData gives them no columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace Microsoft.SqlServer.Dts.Pipeline
{
    /// <summary>The managed data flow namespace, which Welralix imports; it needs nothing of it.</summary>
    internal static class NamespaceDoc
    {
    }
}

namespace Microsoft.SqlServer.Dts.Pipeline.Wrapper
{
    public enum DTSUsageType
    {
        UT_READONLY,
        UT_READWRITE,
        UT_IGNORED
    }

    public enum DTSRowDisposition
    {
        RD_NotUsed,
        RD_IgnoreFailure,
        RD_RedirectRow,
        RD_FailComponent
    }

    /// <summary>Base of the data flow objects: a name, an ID unique in the process and custom properties.</summary>
    public abstract class PipelineObject
    {
        private static int lastId;
        private readonly IDTSCustomPropertyCollection90 properties = new IDTSCustomPropertyCollection90();

        protected PipelineObject()
        {
            // IDs come from one counter shared by every object in the process, so they keep rising
            // across packages; SSIS assigns IDs within each package.
            ID = Interlocked.Increment(ref lastId);
        }

        public int ID { get; private set; }
        public string Name { get; set; }

        public IDTSCustomPropertyCollection90 CustomPropertyCollection
        {
            get { return properties; }
        }

        /// <summary>Opens the element with the ID, the name and the given attribute pairs, then the properties.</summary>
        internal void WriteStart(XmlWriter writer, string element, params string[] attributes)
        {
            writer.WriteStartElement(element);
            writer.WriteAttributeString("ID", ID.ToString(CultureInfo.InvariantCulture));
            if (Name != null) writer.WriteAttributeString("Name", Name);
            for (int i = 0; i < attributes.Length; i += 2)
            {
                if (attributes[i + 1] != null) writer.WriteAttributeString(attributes[i], attributes[i + 1]);
            }
            properties.WriteXml(writer);
        }
    }

    public class IDTSCustomProperty90
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class IDTSCustomPropertyCollection90 : IEnumerable
    {
        private readonly List<IDTSCustomProperty90> items = new List<IDTSCustomProperty90>();

        public IDTSCustomProperty90 New()
        {
            IDTSCustomProperty90 property = new IDTSCustomProperty90();
            items.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>Sets the property of that name, adding it when missing.</summary>
        internal void Set(string name, object value)
        {
            IDTSCustomProperty90 property = items.Find(p => p.Name == name);
            if (property == null)
            {
                property = New();
                property.Name = name;
            }
            property.Value = value;
        }

        internal void WriteXml(XmlWriter writer)
        {
            foreach (IDTSCustomProperty90 property in items)
            {
                DtsObject.WriteProperty(writer, property.Name, property.Value);
            }
        }
    }

    /// <summary>A list of data flow objects found by index or ID.</summary>
    public class PipelineCollection<T> : IEnumerable where T : PipelineObject
    {
        internal readonly List<T> Items = new List<T>();

        public T this[int index]
        {
            get { return Items[index]; }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public T GetObjectByID(int id)
        {
            T item = Items.Find(i => i.ID == id);
            if (item == null) throw new ArgumentException("No object has the ID " + id + ".", "id");
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        internal T Add(T item)
        {
            Items.Add(item);
            return item;
        }
    }

    /// <summary>The type fields that columns share.</summary>
    public abstract class TypedColumn : PipelineObject
    {
        public DataType DataType { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public int CodePage { get; set; }

        /// <summary>Takes the name and type fields of another column.</summary>
        internal void CopyFrom(TypedColumn column)
        {
            Name = column.Name;
            DataType = column.DataType;
            Length = column.Length;
            Precision = column.Precision;
            Scale = column.Scale;
            CodePage = column.CodePage;
        }

        internal void WriteType(XmlWriter writer)
        {
            writer.WriteStartElement("Type");
            writer.WriteAttributeString("DataType", DataType.ToString());
            writer.WriteAttributeString("Length", Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Precision", Precision.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Scale", Scale.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("CodePage", CodePage.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }

    public class IDTSExternalMetadataColumn90 : TypedColumn
    {
    }

    public class IDTSExternalMetadataColumnCollection90 : PipelineCollection<IDTSExternalMetadataColumn90>
    {
        public IDTSExternalMetadataColumnCollection90()
        {
            IsUsed = true;
        }

        public bool IsUsed { get; set; }

        public IDTSExternalMetadataColumn90 New()
        {
            return Add(new IDTSExternalMetadataColumn90());
        }

        internal void WriteXml(XmlWriter writer)
        {
            foreach (IDTSExternalMetadataColumn90 column in Items)
            {
                column.WriteStart(writer, "ExternalColumn");
                column.WriteType(writer);
                writer.WriteEndElement();
            }
        }
    }

    public class IDTSInputColumn90 : TypedColumn
    {
        public int LineageID { get; internal set; }
        public int ExternalMetadataColumnID { get; set; }
        public DTSRowDisposition ErrorRowDisposition { get; set; }
        public DTSUsageType UsageType { get; internal set; }
    }

    public class IDTSOutputColumn90 : TypedColumn
    {
        public IDTSOutputColumn90()
        {
            LineageID = ID;
        }

        public int LineageID { get; private set; }
        public int ExternalMetadataColumnID { get; set; }
        public int SortKeyPosition { get; set; }
        public string ErrorOrTruncationOperation { get; set; }
        public DTSRowDisposition ErrorRowDisposition { get; set; }
        public DTSRowDisposition TruncationRowDisposition { get; set; }

        public void SetDataTypeProperties(DataType type, int length, int precision, int scale, int codePage)
        {
            DataType = type;
            Length = length;
            Precision = precision;
            Scale = scale;
            CodePage = codePage;
        }
    }

    public class IDTSInputColumnCollection90 : PipelineCollection<IDTSInputColumn90>
    {
    }

    public class IDTSOutputColumnCollection90 : PipelineCollection<IDTSOutputColumn90>
    {
        public IDTSOutputColumn90 New()
        {
            return Add(new IDTSOutputColumn90());
        }
    }

    public class IDTSVirtualInputColumn90 : TypedColumn
    {
        public int LineageID { get; internal set; }
    }

    /// <summary>The columns that the upstream output offers to an input.</summary>
    public class IDTSVirtualInput90
    {
        private readonly PipelineCollection<IDTSVirtualInputColumn90> columns = new PipelineCollection<IDTSVirtualInputColumn90>();

        public PipelineCollection<IDTSVirtualInputColumn90> VirtualInputColumnCollection
        {
            get { return columns; }
        }
    }

    public class IDTSInput90 : PipelineObject
    {
        private readonly IDTSInputColumnCollection90 columns = new IDTSInputColumnCollection90();
        private readonly IDTSExternalMetadataColumnCollection90 external = new IDTSExternalMetadataColumnCollection90();

        public IDTSInputColumnCollection90 InputColumnCollection
        {
            get { return columns; }
        }

        public IDTSExternalMetadataColumnCollection90 ExternalMetadataColumnCollection
        {
            get { return external; }
        }

        /// <summary>The output that a path attached to this input, if any.</summary>
        internal IDTSOutput90 Upstream { get; set; }

        public IDTSVirtualInput90 GetVirtualInput()
        {
            IDTSVirtualInput90 virtualInput = new IDTSVirtualInput90();
            if (Upstream != null)
            {
                // Only the attached output's own columns are offered, whereas SSIS also offers
                // columns that reach that output through synchronous components further up.
                foreach (IDTSOutputColumn90 column in Upstream.OutputColumnCollection)
                {
                    IDTSVirtualInputColumn90 virtualColumn = new IDTSVirtualInputColumn90();
                    virtualColumn.CopyFrom(column);
                    virtualColumn.LineageID = column.LineageID;
                    virtualInput.VirtualInputColumnCollection.Add(virtualColumn);
                }
            }
            return virtualInput;
        }

        internal void WriteXml(XmlWriter writer)
        {
            WriteStart(writer, "Input");
            foreach (IDTSInputColumn90 column in columns)
            {
                column.WriteStart(writer, "InputColumn", "LineageID", column.LineageID.ToString(CultureInfo.InvariantCulture),
                    "UsageType", column.UsageType.ToString(), "ExternalMetadataColumnID", column.ExternalMetadataColumnID.ToString(CultureInfo.InvariantCulture));
                column.WriteType(writer);
                writer.WriteEndElement();
            }
            if (external.IsUsed) external.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    public class IDTSOutput90 : PipelineObject
    {
        private readonly IDTSOutputColumnCollection90 columns = new IDTSOutputColumnCollection90();
        private readonly IDTSExternalMetadataColumnCollection90 external = new IDTSExternalMetadataColumnCollection90();

        public IDTSOutputColumnCollection90 OutputColumnCollection
        {
            get { return columns; }
        }

        public IDTSExternalMetadataColumnCollection90 ExternalMetadataColumnCollection
        {
            get { return external; }
        }

        public bool IsSorted { get; set; }
        public DTSRowDisposition ErrorRowDisposition { get; set; }
        public DTSRowDisposition TruncationRowDisposition { get; set; }

        internal void WriteXml(XmlWriter writer)
        {
            WriteStart(writer, "Output", "IsSorted", IsSorted ? "true" : null);
            foreach (IDTSOutputColumn90 column in columns)
            {
                column.WriteStart(writer, "OutputColumn", "LineageID", column.LineageID.ToString(CultureInfo.InvariantCulture),
                    "SortKeyPosition", column.SortKeyPosition.ToString(CultureInfo.InvariantCulture),
                    "ExternalMetadataColumnID", column.ExternalMetadataColumnID.ToString(CultureInfo.InvariantCulture));
                column.WriteType(writer);
                writer.WriteEndElement();
            }
            if (external.IsUsed) external.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    public class IDTSRuntimeConnection90 : PipelineObject
    {
        public string ConnectionManagerID { get; set; }
        public IDTSConnectionManager90 ConnectionManager { get; set; }
    }

    public class IDTSComponentMetaData90 : PipelineObject
    {
        private readonly PipelineCollection<IDTSInput90> inputs = new PipelineCollection<IDTSInput90>();
        private readonly PipelineCollection<IDTSOutput90> outputs = new PipelineCollection<IDTSOutput90>();
        private readonly PipelineCollection<IDTSRuntimeConnection90> connections = new PipelineCollection<IDTSRuntimeConnection90>();

        public string ComponentClassID { get; set; }
        public bool ValidateExternalMetadata { get; set; }

        public PipelineCollection<IDTSInput90> InputCollection
        {
            get { return inputs; }
        }

        public PipelineCollection<IDTSOutput90> OutputCollection
        {
            get { return outputs; }
        }

        public PipelineCollection<IDTSRuntimeConnection90> RuntimeConnectionCollection
        {
            get { return connections; }
        }

        public CManagedComponentWrapper Instantiate()
        {
            return new CManagedComponentWrapper(this);
        }

        internal void WriteXml(XmlWriter writer)
        {
            WriteStart(writer, "Component", "ComponentClassID", ComponentClassID);
            foreach (IDTSRuntimeConnection90 connection in connections)
            {
                if (connection.ConnectionManagerID == null) continue;
                writer.WriteStartElement("Connection");
                writer.WriteAttributeString("ConnectionManagerID", connection.ConnectionManagerID);
                writer.WriteEndElement();
            }
            foreach (IDTSInput90 input in inputs) input.WriteXml(writer);
            foreach (IDTSOutput90 output in outputs) output.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>Design-time calls on a component; this stand-in keeps what they set.</summary>
    public class CManagedComponentWrapper
    {
        private readonly IDTSComponentMetaData90 component;

        internal CManagedComponentWrapper(IDTSComponentMetaData90 component)
        {
            this.component = component;
        }

        /// <summary>Gives the component one input, one output and one runtime connection.</summary>
        public void ProvideComponentProperties()
        {
            // Every component gets the same one input, one output and one runtime connection
            // whatever its ComponentClassID, and a second call adds nothing; in SSIS each
            // component type sets up its own inputs, outputs and connections, so a source has no
            // input.
            if (component.InputCollection.Count > 0) return;
            component.InputCollection.Add(new IDTSInput90 { Name = "Input" });
            component.OutputCollection.Add(new IDTSOutput90 { Name = "Output" });
            component.RuntimeConnectionCollection.Add(new IDTSRuntimeConnection90 { Name = "Connection" });
        }

        public void SetComponentProperty(string propertyName, object value)
        {
            // A property name that does not exist yet is added with the value, where SSIS throws
            // for a custom property the component does not define.
            component.CustomPropertyCollection.Set(propertyName, value);
        }

        /// <summary>
        /// Does nothing in this stub; SSIS acquires the connections that the runtime connection
        /// collection names.
        /// </summary>
        public void AcquireConnections(object transaction)
        {
        }

        /// <summary>No database is read, so no column is added.</summary>
        public void ReinitializeMetaData()
        {
        }

        /// <summary>
        /// Also does nothing here, where SSIS releases the connections it acquired.
        /// </summary>
        public void ReleaseConnections()
        {
        }

        /// <summary>Makes the upstream column of that lineage an input column, or drops it when ignored.</summary>
        public IDTSInputColumn90 SetUsageType(int inputID, IDTSVirtualInput90 virtualInput, int lineageID, DTSUsageType usageType)
        {
            IDTSInput90 input = component.InputCollection.GetObjectByID(inputID);
            IDTSInputColumn90 column = input.InputColumnCollection.Items.Find(c => c.LineageID == lineageID);
            if (usageType == DTSUsageType.UT_IGNORED)
            {
                if (column != null) input.InputColumnCollection.Items.Remove(column);
                return null;
            }
            if (column == null)
            {
                IDTSVirtualInputColumn90 upstream = null;
                foreach (IDTSVirtualInputColumn90 candidate in virtualInput.VirtualInputColumnCollection)
                {
                    if (candidate.LineageID == lineageID) upstream = candidate;
                }
                if (upstream == null) throw new ArgumentException("No upstream column has the lineage ID " + lineageID + ".", "lineageID");
                column = new IDTSInputColumn90();
                column.CopyFrom(upstream);
                column.LineageID = lineageID;
                input.InputColumnCollection.Add(column);
            }
            column.UsageType = usageType;
            return column;
        }

        public void SetInputColumnProperty(int inputID, int inputColumnID, string propertyName, object value)
        {
            // As with component properties, a name the column does not have is added rather than
            // refused as SSIS does.
            component.InputCollection.GetObjectByID(inputID).InputColumnCollection.GetObjectByID(inputColumnID).CustomPropertyCollection.Set(propertyName, value);
        }

        public void SetOutputColumnProperty(int outputID, int outputColumnID, string propertyName, object value)
        {
            component.OutputCollection.GetObjectByID(outputID).OutputColumnCollection.GetObjectByID(outputColumnID).CustomPropertyCollection.Set(propertyName, value);
        }
    }

    public class IDTSPath90 : PipelineObject
    {
        internal IDTSOutput90 StartPoint { get; private set; }
        internal IDTSInput90 EndPoint { get; private set; }

        public void AttachPathAndPropagateNotifications(IDTSOutput90 output, IDTSInput90 input)
        {
            StartPoint = output;
            EndPoint = input;
            // Only the link is recorded, so the downstream input's GetVirtualInput sees this
            // output; no notification reaches either component, whereas SSIS calls
            // OnInputPathAttached so the component can update its metadata.
            input.Upstream = output;
        }
    }

    public class IDTSPathCollection90 : PipelineCollection<IDTSPath90>
    {
        public IDTSPath90 New()
        {
            return Add(new IDTSPath90());
        }
    }

    public class IDTSComponentMetaDataCollection90 : PipelineCollection<IDTSComponentMetaData90>
    {
        public IDTSComponentMetaData90 New()
        {
            return Add(new IDTSComponentMetaData90());
        }
    }

    public class IDTSPipeline90 : DtsObject
    {
        private readonly IDTSComponentMetaDataCollection90 components = new IDTSComponentMetaDataCollection90();
        private readonly IDTSPathCollection90 paths = new IDTSPathCollection90();

        internal IDTSPipeline90()
        {
        }

        public IDTSComponentMetaDataCollection90 ComponentMetaDataCollection
        {
            get { return components; }
        }

        public IDTSPathCollection90 PathCollection
        {
            get { return paths; }
        }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Pipeline");
            foreach (IDTSComponentMetaData90 component in components) component.WriteXml(writer);
            foreach (IDTSPath90 path in paths)
            {
                writer.WriteStartElement("Path");
                writer.WriteAttributeString("From", path.StartPoint == null ? string.Empty : path.StartPoint.ID.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("To", path.EndPoint == null ? string.Empty : path.EndPoint.ID.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>The data flow task.</summary>
    public class MainPipe : IDTSPipeline90
    {
        internal MainPipe()
        {
        }
    }
}
