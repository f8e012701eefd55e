// Stand-in for the SQL Server Integration Services tasks that Welralix configures (not served by
// any registry): Execute SQL, Script, and the Analysis Services DDL and processing tasks. They
// keep what is set and write it into the package XML; nothing runs them.
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Microsoft.SqlServer.Dts.Runtime;

namespace Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask
{
    public enum SqlStatementSourceType
    {
        DirectInput,
        FileConnection,
        Variable
    }

    public enum ResultSetType
    {
        ResultSetType_None,
        ResultSetType_SingleRow,
        ResultSetType_Rowset,
        ResultSetType_XML
    }

    public interface IDTSResultBinding
    {
        string DtsVariableName { get; set; }
        object ResultName { get; set; }
    }

    public interface IDTSResultBindings : IEnumerable
    {
        IDTSResultBinding Add();
    }

    public interface IDTSExecuteSQL
    {
        string Connection { get; set; }
        SqlStatementSourceType SqlStatementSourceType { get; set; }
        string SqlStatementSource { get; set; }
        ResultSetType ResultSetType { get; set; }
        IDTSResultBindings ResultSetBindings { get; }
    }

    public class ExecuteSQLTask : DtsObject, IDTSExecuteSQL
    {
        private readonly ResultBindings bindings = new ResultBindings();

        internal ExecuteSQLTask()
        {
        }

        public string Connection { get; set; }
        public SqlStatementSourceType SqlStatementSourceType { get; set; }
        public string SqlStatementSource { get; set; }
        public ResultSetType ResultSetType { get; set; }

        public IDTSResultBindings ResultSetBindings
        {
            get { return bindings; }
        }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ExecuteSQL");
            writer.WriteAttributeString("Connection", Connection);
            writer.WriteAttributeString("SqlStatementSourceType", SqlStatementSourceType.ToString());
            writer.WriteAttributeString("ResultSetType", ResultSetType.ToString());
            writer.WriteElementString("SqlStatementSource", SqlStatementSource);
            foreach (IDTSResultBinding binding in bindings)
            {
                writer.WriteStartElement("ResultBinding");
                writer.WriteAttributeString("DtsVariableName", binding.DtsVariableName);
                writer.WriteAttributeString("ResultName", System.Convert.ToString(binding.ResultName));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private class ResultBinding : IDTSResultBinding
        {
            public string DtsVariableName { get; set; }
            public object ResultName { get; set; }
        }

        private class ResultBindings : IDTSResultBindings
        {
            private readonly List<IDTSResultBinding> items = new List<IDTSResultBinding>();

            public IDTSResultBinding Add()
            {
                IDTSResultBinding binding = new ResultBinding();
                items.Add(binding);
                return binding;
            }

            public IEnumerator GetEnumerator()
            {
                return items.GetEnumerator();
            }
        }
    }
}

namespace Microsoft.SqlServer.Dts.Tasks.ScriptTask
{
    public class ScriptTaskCodeProvider
    {
        internal readonly SortedList<string, string> Sources = new SortedList<string, string>();

        public void PutSourceCode(string moniker, string code)
        {
            Sources[moniker] = code;
        }
    }

    public class ScriptTask : DtsObject
    {
        private readonly ScriptTaskCodeProvider codeProvider = new ScriptTaskCodeProvider();

        internal ScriptTask()
        {
            VsaProjectName = "ScriptTask_" + NewId().Trim('{', '}');
        }

        public string EntryPoint { get; set; }
        public bool PreCompile { get; set; }
        public string VsaProjectName { get; private set; }

        public ScriptTaskCodeProvider CodeProvider
        {
            get { return codeProvider; }
        }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Script");
            writer.WriteAttributeString("EntryPoint", EntryPoint);
            writer.WriteAttributeString("VsaProjectName", VsaProjectName);
            foreach (KeyValuePair<string, string> source in codeProvider.Sources)
            {
                writer.WriteStartElement("Source");
                writer.WriteAttributeString("Name", source.Key);
                writer.WriteString(source.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}

namespace Microsoft.DataTransformationServices.Tasks.DTSProcessingTask
{
    public enum DDLSourceType
    {
        DirectInput,
        FileConnection,
        Variable
    }

    /// <summary>Runs an XMLA command on Analysis Services.</summary>
    public class ASExecuteDDLTask : DtsObject
    {
        internal ASExecuteDDLTask()
        {
        }

        public string ConnectionName { get; set; }
        public DDLSourceType SourceType { get; set; }
        public string Source { get; set; }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ASExecuteDDL");
            writer.WriteAttributeString("ConnectionName", ConnectionName);
            writer.WriteAttributeString("SourceType", SourceType.ToString());
            writer.WriteElementString("Source", Source);
            writer.WriteEndElement();
        }
    }

    /// <summary>Processes Analysis Services objects with an XMLA batch.</summary>
    public class DTSProcessingTask : DtsObject
    {
        internal DTSProcessingTask()
        {
        }

        public string ConnectionName { get; set; }
        public string ProcessingCommands { get; set; }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ASProcessing");
            writer.WriteAttributeString("ConnectionName", ConnectionName);
            writer.WriteElementString("ProcessingCommands", ProcessingCommands);
            writer.WriteEndElement();
        }
    }
}
