/*
 * Builds a package that rebuilds and processes an Analysis Services database. It first tries to
 * connect to the destination database, and only if that works does it add a DDL task that deletes
 * it. It then adds a DDL task that creates the database from a generated XMLA script kept in a
 * package variable, and a processing task. The create task follows the delete on Completion, so it
 * runs even if the delete fails, and processing follows the create only on success.
 * DestinationDatabaseId must be set before BuildDataFlowPipeline runs, and TargetDatabase is
 * filled through the ref argument to BuildDatabaseScript.
 */
using log4net;

using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.DataTransformationServices.Tasks.DTSProcessingTask;

using Welralix.Olap.Schema;
using Microsoft.AnalysisServices;
#pragma warning disable CS0436

internal sealed class TimestampedPackageBuilder : DataFlowBuilder
{
    /// <summary>
    /// Passed by ref to ScriptHelper.BuildDatabaseScript, which may assign it while producing the
    /// create script.
    /// </summary>
    internal Database TargetDatabase;

    /// <summary>
    /// Handed to BuildDatabaseScript as the ID for the generated database.
    /// </summary>
    internal string DestinationDatabaseId;

    /// <summary>
    /// Passes a null license to the base.
    /// </summary>
    internal TimestampedPackageBuilder(PackageInfo pi)
        : base(pi, null)
    {
    }

    static readonly ILog logger = LogManager.GetLogger(typeof(TimestampedPackageBuilder));

    internal override void BuildDataFlowPipeline()
    {
        logger.Debug("Begin body generation");


        SequenceNode scMain = new SequenceNode(GetConnectionFactory(), "Fact and dimensions");

        Microsoft.AnalysisServices.Server srv = new Microsoft.AnalysisServices.Server();


        // Any exception from Connect is swallowed, which leaves srv.Connected false so that no
        // delete task is added.
        try { srv.Connect(GetPackageInfo().GetConnectionString(GetPackageInfo().DestSsasDatabaseName)); }
        catch { } //ignoring connection failure

        Executable taskAlterDestination = null;
        if (srv.Connected)
        {
            // The connection only tells whether the server is reachable; it is closed at once.
            srv.Disconnect();
            logger.Debug(StringResolver.LookupText(1482857352));
            // The delete runs against a connection string built with an empty database name, so it
            // targets the server rather than the database it removes.
            taskAlterDestination = CreateDdlTask(
                scMain,
                StringResolver.LookupText(1482857033),
                GetPackageInfo().GetConnectionString(string.Empty),
                ScriptHelper.ScriptDeleteDatabase(GetPackageInfo())
                );
        }

        logger.Debug(StringResolver.LookupText(1482857062));
        string xmlaPacketStr = ScriptHelper.BuildDatabaseScript(GetPackageInfo(), ref TargetDatabase, DestinationDatabaseId);
        //create destination database from metadata packet
        Executable taskCreateDestination = CreateGeneratedDdlTask(
            scMain,
            StringResolver.LookupText(1482857007),
            GetPackageInfo().GetConnectionString(string.Empty),
            xmlaPacketStr
            );

        if (taskAlterDestination != null)
        {
            //link tasks only if the first destination task was constructed
            AddPrecedenceConstraint(scMain, taskAlterDestination, taskCreateDestination, DTSExecResult.Completion);
        }
        
        Executable taskProcessDestination = CreateProcessingTask(
            scMain, 
            StringResolver.LookupText(1482857156), 
            GetPackageInfo().GetConnectionString(GetPackageInfo().DestSsasDatabaseName),
            ScriptHelper.ScriptProcessBatch(GetPackageInfo())
            );

        // Processing runs only after the create task succeeds.
        AddSuccessConstraint(scMain, taskCreateDestination, taskProcessDestination);
    }

    /// <summary>
    /// Adds an Analysis Services DDL task whose script text is stored inline as DirectInput. The
    /// connection is registered through the shared connection factory, and the new manager's Name
    /// is assigned to the task.
    /// </summary>
    internal Executable CreateDdlTask(SequenceNode scOk, 
        string taskName, string connectionName, string param)
    {
        logger.Debug(taskName);
        TaskHost task = (TaskHost)scOk.GetSequence().Executables.Add(StringResolver.LookupText(1482856656));
        task.Name = taskName;

        // The `as` cast yields null if the added executable is not an ASExecuteDDLTask.
        ASExecuteDDLTask taskObj = task.InnerObject as ASExecuteDDLTask;
        taskObj.ConnectionName = GetConnectionFactory().AddConnection(connectionName,
            StringResolver.LookupText(1482857218)).Name;
        taskObj.SourceType = DDLSourceType.DirectInput;
        taskObj.Source = param;

        return task;
    }

    /// <summary>
    /// Same as CreateDdlTask, except the script is stored in a package variable. The variable name
    /// and the task's Source reference are each a looked-up prefix plus taskName.
    /// </summary>
    internal Executable CreateGeneratedDdlTask(SequenceNode scOk,
        string taskName, string connectionName, string param)
    {
        logger.Debug(taskName);
        TaskHost task = (TaskHost)scOk.GetSequence().Executables.Add(StringResolver.LookupText(1482856656));
        task.Name = taskName;

        ASExecuteDDLTask taskObj = task.InnerObject as ASExecuteDDLTask;
        taskObj.ConnectionName = GetConnectionFactory().AddConnection(connectionName,
            StringResolver.LookupText(1482857218)).Name;
        GetConnectionFactory().AddVariable(StringResolver.LookupText(1482857214) + taskName, false, param);
        // With SourceType set to Variable, Source holds a reference to the variable rather than
        // the script text.
        taskObj.SourceType = DDLSourceType.Variable;
        taskObj.Source = StringResolver.LookupText(1482857189) + taskName;

        return task;
    }

    //return processing task in sequence scOk
    //with connectionname & xmla processing commands param
    internal Executable CreateProcessingTask(SequenceNode scOk,
        string taskName, string connectionName, string param)
    {
        logger.Debug(taskName);
        // The processing commands are passed as text; this method does not check that they are
        // valid XMLA.
        TaskHost task = (TaskHost)scOk.GetSequence().Executables.Add(StringResolver.LookupText(1482857114));
        task.Name = taskName;

        DTSProcessingTask taskObj = task.InnerObject as DTSProcessingTask;
        taskObj.ConnectionName = GetConnectionFactory().AddConnection(connectionName,
            StringResolver.LookupText(1482857218)).Name;
        taskObj.ProcessingCommands = param;

        return task;
    }
}
