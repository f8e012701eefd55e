// Stand-in for SQL Server Integration Services (SSIS), which no registry serves. SSIS is an engine
// and is not rebuilt: this is a plain object model that lets Welralix build packages and write them
// as readable XML. Executables are made from their public monikers only; an unknown moniker is
// refused, as SSIS refuses it. Nothing here runs a package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using Microsoft.DataTransformationServices.Tasks.DTSProcessingTask;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask;
using Microsoft.SqlServer.Dts.Tasks.ScriptTask;

namespace Microsoft.SqlServer.Dts.Runtime
{
    public interface Executable
    {
    }

    public interface IDTSEvents
    {
    }

    public enum DTSExecResult
    {
        Success,
        Failure,
        Completion,
        Canceled
    }

    public enum DTSTransactionOption
    {
        NotSupported,
        Supported,
        Required
    }

    public abstract class DtsObject
    {
        private static int lastId;

        /// <summary>A new identifier, unique in this process.</summary>
        internal static string NewId()
        {
            // Identifiers are a counter in braces, such as "{1}" then "{2}", shared by containers
            // and connection managers; SSIS gives each object a GUID in braces.
            return "{" + Interlocked.Increment(ref lastId).ToString(CultureInfo.InvariantCulture) + "}";
        }

        internal abstract void WriteXml(XmlWriter writer);

        internal static void WriteValue(XmlWriter writer, object value)
        {
            writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        internal static void WriteProperty(XmlWriter writer, string name, object value)
        {
            writer.WriteStartElement("Property");
            writer.WriteAttributeString("Name", name);
            WriteValue(writer, value);
            writer.WriteEndElement();
        }
    }

    /// <summary>A named value; the bag that holds it takes any name.</summary>
    public class DtsProperty
    {
        internal DtsProperty(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        internal object Value { get; private set; }

        public object GetValue(object o)
        {
            // The argument is ignored and the value kept on this property is returned, so one
            // property object holds one value; in SSIS GetValue reads the property from the object
            // passed in.
            return Value;
        }

        public void SetValue(object o, object value)
        {
            // Likewise the target object is ignored and the value stays on the property itself.
            Value = value;
        }
    }

    public class DtsProperties : IEnumerable
    {
        private readonly List<DtsProperty> items = new List<DtsProperty>();

        public DtsProperty this[string name]
        {
            get
            {
                // Any name not found is added and returned, where SSIS throws for a property the
                // object does not have.
                DtsProperty property = items.Find(p => p.Name == name);
                if (property == null)
                {
                    property = new DtsProperty(name);
                    items.Add(property);
                }
                return property;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal void WriteXml(XmlWriter writer)
        {
            foreach (DtsProperty property in items)
            {
                DtsObject.WriteProperty(writer, property.Name, property.Value);
            }
        }
    }

    public abstract class DtsContainer : DtsObject, Executable
    {
        private readonly DtsProperties properties = new DtsProperties();

        protected DtsContainer()
        {
            ID = NewId();
        }

        public string ID { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool DelayValidation { get; set; }

        public DtsProperties Properties
        {
            get { return properties; }
        }

        internal abstract string Kind { get; }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Kind);
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ID", ID);
            if (Description != null) writer.WriteAttributeString("Description", Description);
            if (DelayValidation) writer.WriteAttributeString("DelayValidation", "true");
            WriteAttributes(writer);
            properties.WriteXml(writer);
            WriteContent(writer);
            writer.WriteEndElement();
        }

        internal virtual void WriteAttributes(XmlWriter writer)
        {
        }

        internal virtual void WriteContent(XmlWriter writer)
        {
        }
    }

    /// <summary>A task in the control flow; InnerObject is the task itself.</summary>
    public class TaskHost : DtsContainer
    {
        internal TaskHost(string moniker, object innerObject)
        {
            Moniker = moniker;
            InnerObject = innerObject;
        }

        internal string Moniker { get; private set; }

        public object InnerObject { get; private set; }

        internal override string Kind
        {
            get { return "Task"; }
        }

        internal override void WriteAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("Moniker", Moniker);
        }

        internal override void WriteContent(XmlWriter writer)
        {
            ((DtsObject)InnerObject).WriteXml(writer);
        }
    }

    public class Sequence : DtsContainer
    {
        private readonly Executables executables = new Executables();
        private readonly PrecedenceConstraints constraints = new PrecedenceConstraints();

        internal Sequence()
        {
        }

        public Executables Executables
        {
            get { return executables; }
        }

        public PrecedenceConstraints PrecedenceConstraints
        {
            get { return constraints; }
        }

        internal override string Kind
        {
            get { return "Sequence"; }
        }

        internal override void WriteContent(XmlWriter writer)
        {
            executables.WriteXml(writer);
            constraints.WriteXml(writer);
        }
    }

    /// <summary>A container that holds executables and the constraints between them.</summary>
    public class IDTSSequence : Sequence
    {
        internal IDTSSequence()
        {
        }
    }

    public class Package : IDTSSequence
    {
        private readonly Connections connections = new Connections();
        private readonly Variables variables = new Variables();

        public Package()
        {
            MaxConcurrentExecutables = -1;
        }

        public Connections Connections
        {
            get { return connections; }
        }

        public Variables Variables
        {
            get { return variables; }
        }

        public int MaxConcurrentExecutables { get; set; }

        internal override string Kind
        {
            get { return "Package"; }
        }

        internal override void WriteAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("MaxConcurrentExecutables", MaxConcurrentExecutables.ToString(CultureInfo.InvariantCulture));
        }

        internal override void WriteContent(XmlWriter writer)
        {
            connections.WriteXml(writer);
            variables.WriteXml(writer);
            base.WriteContent(writer);
        }
    }

    public class ForEachLoop : IDTSSequence
    {
        private readonly ForEachVariableMappings mappings = new ForEachVariableMappings();

        internal ForEachLoop()
        {
        }

        public ForEachEnumeratorHost ForEachEnumerator { get; set; }

        public ForEachVariableMappings VariableMappings
        {
            get { return mappings; }
        }

        internal override string Kind
        {
            get { return "ForEachLoop"; }
        }

        internal override void WriteContent(XmlWriter writer)
        {
            if (ForEachEnumerator != null) ForEachEnumerator.WriteXml(writer);
            mappings.WriteXml(writer);
            base.WriteContent(writer);
        }
    }

    public class Executables : IEnumerable
    {
        private readonly List<DtsContainer> items = new List<DtsContainer>();

        /// <summary>Makes the executable that a public moniker names; any other moniker is refused.</summary>
        public Executable Add(string moniker)
        {
            DtsContainer executable;
            switch (moniker)
            {
                case "STOCK:SEQUENCE":
                    executable = new IDTSSequence();
                    break;
                case "STOCK:FOREACHLOOP":
                    executable = new ForEachLoop();
                    break;
                case "STOCK:SQLTask":
                case "Microsoft.ExecuteSQLTask":
                    executable = new TaskHost(moniker, new ExecuteSQLTask());
                    break;
                case "STOCK:PipelineTask":
                    executable = new TaskHost(moniker, new MainPipe());
                    break;
                case "STOCK:ScriptTask":
                    executable = new TaskHost(moniker, new ScriptTask());
                    break;
                default:
                    if (moniker == typeof(ASExecuteDDLTask).FullName || moniker == typeof(ASExecuteDDLTask).AssemblyQualifiedName)
                        executable = new TaskHost(moniker, new ASExecuteDDLTask());
                    else if (moniker == typeof(DTSProcessingTask).FullName || moniker == typeof(DTSProcessingTask).AssemblyQualifiedName)
                        executable = new TaskHost(moniker, new DTSProcessingTask());
                    else
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The executable moniker \"{0}\" is not known.", moniker), "moniker");
                    break;
            }
            items.Add(executable);
            return executable;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Executables");
            foreach (DtsContainer item in items) item.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    public class PrecedenceConstraint
    {
        internal PrecedenceConstraint(Executable precedenceExecutable, Executable constrainedExecutable)
        {
            PrecedenceExecutable = precedenceExecutable;
            ConstrainedExecutable = constrainedExecutable;
        }

        public Executable PrecedenceExecutable { get; private set; }
        public Executable ConstrainedExecutable { get; private set; }
        public DTSExecResult Value { get; set; }
    }

    public class PrecedenceConstraints : IEnumerable
    {
        private readonly List<PrecedenceConstraint> items = new List<PrecedenceConstraint>();

        public PrecedenceConstraint Add(Executable precedenceExecutable, Executable constrainedExecutable)
        {
            PrecedenceConstraint constraint = new PrecedenceConstraint(precedenceExecutable, constrainedExecutable);
            items.Add(constraint);
            return constraint;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("PrecedenceConstraints");
            foreach (PrecedenceConstraint constraint in items)
            {
                writer.WriteStartElement("PrecedenceConstraint");
                writer.WriteAttributeString("From", ((DtsContainer)constraint.PrecedenceExecutable).ID);
                writer.WriteAttributeString("To", ((DtsContainer)constraint.ConstrainedExecutable).ID);
                writer.WriteAttributeString("Value", constraint.Value.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    public class ConnectionManager : Wrapper.IDTSConnectionManager90
    {
        internal ConnectionManager(string creationName)
        {
            CreationName = creationName;
            ID = DtsObject.NewId();
        }

        public string ID { get; private set; }
        public string Name { get; set; }
        public string CreationName { get; private set; }
        public string ConnectionString { get; set; }
    }

    public class Connections : IEnumerable
    {
        private readonly List<ConnectionManager> items = new List<ConnectionManager>();

        public ConnectionManager Add(string creationName)
        {
            // Any creation name is accepted; SSIS refuses a creation name for which no connection
            // manager type is registered.
            ConnectionManager connection = new ConnectionManager(creationName);
            items.Add(connection);
            return connection;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Connections");
            foreach (ConnectionManager connection in items)
            {
                writer.WriteStartElement("Connection");
                writer.WriteAttributeString("Name", connection.Name);
                writer.WriteAttributeString("ID", connection.ID);
                writer.WriteAttributeString("CreationName", connection.CreationName);
                writer.WriteAttributeString("ConnectionString", connection.ConnectionString);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    public class Variable
    {
        internal Variable(string name, bool readOnly, string nameSpace, object value)
        {
            Name = name;
            ReadOnly = readOnly;
            Namespace = nameSpace;
            Value = value;
        }

        public string Name { get; private set; }
        public string Namespace { get; private set; }
        public bool ReadOnly { get; private set; }
        public object Value { get; set; }

        public string QualifiedName
        {
            get { return Namespace + "::" + Name; }
        }
    }

    public class Variables : IEnumerable
    {
        private readonly List<Variable> items = new List<Variable>();

        public Variable Add(string name, bool readOnly, string nameSpace, object value)
        {
            Variable variable = new Variable(name, readOnly, nameSpace, value);
            if (items.Exists(v => v.QualifiedName == variable.QualifiedName))
                throw new ArgumentException("The variable \"" + variable.QualifiedName + "\" already exists.", "name");
            items.Add(variable);
            return variable;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Variables");
            foreach (Variable variable in items)
            {
                writer.WriteStartElement("Variable");
                writer.WriteAttributeString("Name", variable.QualifiedName);
                writer.WriteAttributeString("ReadOnly", variable.ReadOnly ? "true" : "false");
                writer.WriteAttributeString("Type", variable.Value == null ? "null" : variable.Value.GetType().Name);
                if (variable.Value is string || (variable.Value != null && variable.Value.GetType().IsPrimitive))
                    DtsObject.WriteValue(writer, variable.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    public static class DtsConvert
    {
        public static Wrapper.IDTSConnectionManager90 ToConnectionManager90(ConnectionManager connectionManager)
        {
            return connectionManager;
        }
    }

    public class ForEachEnumeratorHost : DtsObject
    {
        private readonly DtsProperties properties = new DtsProperties();

        internal ForEachEnumeratorHost(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public bool CollectionEnumerator { get; set; }

        public DtsProperties Properties
        {
            get { return properties; }
        }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ForEachEnumerator");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("CollectionEnumerator", CollectionEnumerator ? "true" : "false");
            properties.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    public class ForEachEnumeratorInfo
    {
        internal ForEachEnumeratorInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public ForEachEnumeratorHost CreateNew()
        {
            return new ForEachEnumeratorHost(Name);
        }
    }

    /// <summary>The foreach enumerators known by their public names.</summary>
    public class ForEachEnumeratorInfos
    {
        private static readonly string[] names =
        {
            "Foreach ADO Enumerator", "Foreach File Enumerator", "Foreach Item Enumerator",
            "Foreach From Variable Enumerator", "Foreach NodeList Enumerator"
        };

        public ForEachEnumeratorInfo this[string name]
        {
            get
            {
                // Only these five names are known, so other enumerators that SSIS ships, such as
                // the Foreach SMO Enumerator, are refused here.
                if (Array.IndexOf(names, name) < 0)
                    throw new ArgumentException("The foreach enumerator \"" + name + "\" is not known.", "name");
                return new ForEachEnumeratorInfo(name);
            }
        }
    }

    public class ForEachVariableMapping
    {
        public string VariableName { get; set; }
        public int ValueIndex { get; set; }
    }

    public class ForEachVariableMappings : IEnumerable
    {
        private readonly List<ForEachVariableMapping> items = new List<ForEachVariableMapping>();

        public ForEachVariableMapping Add()
        {
            ForEachVariableMapping mapping = new ForEachVariableMapping();
            items.Add(mapping);
            return mapping;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal void WriteXml(XmlWriter writer)
        {
            foreach (ForEachVariableMapping mapping in items)
            {
                writer.WriteStartElement("VariableMapping");
                writer.WriteAttributeString("VariableName", mapping.VariableName);
                writer.WriteAttributeString("ValueIndex", mapping.ValueIndex.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }
    }

    public class Application
    {
        private readonly ForEachEnumeratorInfos enumerators = new ForEachEnumeratorInfos();

        public ForEachEnumeratorInfos ForEachEnumeratorInfos
        {
            get { return enumerators; }
        }

        /// <summary>Writes the package as readable XML.</summary>
        public void SaveToXml(string fileName, Package package, IDTSEvents events)
        {
            // The events argument is ignored and the file gets this stub's own XML layout rather
            // than the package format that SSIS saves and can load back.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                package.WriteXml(writer);
            }
        }
    }
}

namespace Microsoft.SqlServer.Dts.Runtime.Wrapper
{
    /// <summary>OLE DB based data types of the data flow.</summary>
    public enum DataType
    {
        DT_EMPTY = 0,
        DT_I2 = 2,
        DT_I4 = 3,
        DT_R8 = 5,
        DT_CY = 6,
        DT_BOOL = 11,
        DT_I1 = 16,
        DT_UI1 = 17,
        DT_GUID = 72,
        DT_STR = 129,
        DT_WSTR = 130,
        DT_NUMERIC = 131,
        DT_DBDATE = 133
    }

    public interface IDTSConnectionManager90
    {
    }
}
