/*
 * Generates the control flow of an SSIS package that runs one outer sequence of steps in a fixed
 * order, each step linked to the one before it by a success constraint. BuildDataFlowPipeline is
 * the entry point. It chains a root SQL task, a setup sequence, per-table incremental change
 * sequences, a shared SQL command, a nested loader sequence and a final Analysis Services
 * processing stage. Most SQL text comes from named actions in the package info, with looked-up
 * marker strings replaced by table or database names. Several containers get
 * DTSTransactionOption.Required, and the package runs only one executable at a time.
 */
using System;
using System.Data;
using System.Text;

using Microsoft.SqlServer.Dts.Runtime;

using Welralix.Olap.Schema;
using Microsoft.SqlServer.Dts.Tasks.ScriptTask;
using Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.DataTransformationServices.Tasks.DTSProcessingTask;
using log4net;

using Executable = Microsoft.SqlServer.Dts.Runtime.Executable;
using Database = Microsoft.AnalysisServices.Database;
using PackageInfo = Welralix.Olap.Schema.PackageInfo;

/// <summary>
///  Generator of package control flow
/// </summary>
internal sealed class PackageBuilder2 : DataFlowBuilder
{
    /// <summary>
    /// Shared by all instances; writes debug traces when the pipeline build starts and when each
    /// per-table data-flow task is created.
    /// </summary>
    private static readonly ILog logger = LogManager.GetLogger(typeof(DataFlowBuilder));
    /// <summary>
    /// Static, so all instances share one value and the most recent constructor call decides it.
    /// </summary>
    public static Database TargetDatabase;

    /// <summary>
    /// Package info and license go to the base builder; the target database goes into the shared
    /// static field.
    /// </summary>
    public PackageBuilder2(PackageInfo packageInfo, Database targetDatabase, Welralix.Olap.Licensing.GeneratorLicense license)
        : base(packageInfo, license)
    {
        TargetDatabase = targetDatabase;
    }

    /// <summary>
    /// Outer chain on downLoaderBuilder: root loader → setup sequence → per-table sync sequence →
    /// common command → incremental loader → processing. Each AddSuccessConstraint(parent, from,
    /// to) adds the link inside parent, so a step starts only after the previous one succeeds.
    /// </summary>
    internal override void BuildDataFlowPipeline()
    {
        logger.Debug(StringResolver.LookupText(1482874075));
        // With a limit of one, executables that have no precedence constraint between them, such
        // as the preparation and per-table tasks, still never run in parallel.
        GetConnectionFactory().GetPackage().MaxConcurrentExecutables = 1;
        // The outer sequence is created directly from the connection factory; every later
        // SequenceNode takes this node, or one nested in it, as its parent.
        SequenceNode downLoaderBuilder = new SequenceNode(GetConnectionFactory(), StringResolver.LookupText(1482857373));

        // Root task on the destination connection; its text lists DDL for every qualifying table
        // and cube (see GetRootCommandText).
        Executable loader = AddSqlTask(downLoaderBuilder, StringResolver.LookupText(1482874006), GetPackageInfo().GetDestConnectionString(), GetRootCommandText());
        SequenceNode calcLastDataBuilder = new SequenceNode(downLoaderBuilder, StringResolver.LookupText(1482873995));
        Sequence sequence = calcLastDataBuilder.GetSequence();
        // Required makes the container join an existing transaction or start one, so the setup
        // work commits or rolls back as a unit. The same value is set on the incremental loader,
        // the processing stage and each per-table sequence.
        sequence.Properties[StringResolver.LookupText(1482874041)].SetValue(sequence, DTSTransactionOption.Required);
        AddDatabaseSetupTask(calcLastDataBuilder);
        AddSuccessConstraint(downLoaderBuilder, loader, calcLastDataBuilder.GetSequence());

        SequenceNode syncAllDataBuilder = new SequenceNode(downLoaderBuilder, StringResolver.LookupText(1482874705));
        // Fills syncAll with one chained sequence per qualifying table.
        AddIncrementalLoadSequences(syncAllDataBuilder);
        AddSuccessConstraint(downLoaderBuilder, calcLastDataBuilder.GetSequence(), syncAllDataBuilder.GetSequence());

        // The hard cast throws InvalidCastException if the action's source is not a CommandInfo.
        // The same id names both the action and the task created from it.
        CommandInfo commandInfo = (CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482874695)).Source.Source;
        Executable commonCommand = AddSqlTask(downLoaderBuilder, StringResolver.LookupText(1482874695),
            commandInfo.ConnectionString,
            commandInfo.CommandText);
        AddSuccessConstraint(downLoaderBuilder, syncAllDataBuilder.GetSequence(), commonCommand);

        // The outer loader and its first child are given the same looked-up name id.
        SequenceNode incLoaderBuilder = new SequenceNode(downLoaderBuilder, StringResolver.LookupText(1482874624));
        sequence = incLoaderBuilder.GetSequence();
        sequence.Properties[StringResolver.LookupText(1482874041)].SetValue(sequence, DTSTransactionOption.Required);
        SequenceNode forEachIncLoaderBuilder = new SequenceNode(incLoaderBuilder, StringResolver.LookupText(1482874624));
        // Preparation runs in the first child, per-table tasks in the second, and a constraint
        // orders the two children.
        AddPreparationTasks(forEachIncLoaderBuilder);
        SequenceNode forEachLoaderBuilder = new SequenceNode(incLoaderBuilder, StringResolver.LookupText(1482874673));
        AddTableTasks(forEachLoaderBuilder);
        AddSuccessConstraint(incLoaderBuilder, forEachIncLoaderBuilder.GetSequence(), forEachLoaderBuilder.GetSequence());

        // AddPlaceholderTask adds nothing, so this sequence holds no tasks but still sits in the
        // chain between the table tasks and finalize.
        SequenceNode placeholderBuilder = new SequenceNode(incLoaderBuilder, StringResolver.LookupText(1482874685));
        AddPlaceholderTask(placeholderBuilder);
        AddSuccessConstraint(incLoaderBuilder, forEachLoaderBuilder.GetSequence(), placeholderBuilder.GetSequence());
        Executable placeholder = placeholderBuilder.GetSequence();

        SequenceNode finalizeBuilder = new SequenceNode(incLoaderBuilder, StringResolver.LookupText(1482874832));
        AddFinalizeTask(finalizeBuilder);
        AddSuccessConstraint(incLoaderBuilder, placeholder, finalizeBuilder.GetSequence());

        // The whole incremental loader waits for the common command. That command in turn waits
        // for the per-table sync sequences.
        AddSuccessConstraint(downLoaderBuilder, commonCommand, incLoaderBuilder.GetSequence());

        SequenceNode processAfterLoading = new SequenceNode(downLoaderBuilder, StringResolver.LookupText(1482874816));
        sequence = processAfterLoading.GetSequence();
        sequence.Properties[StringResolver.LookupText(1482874041)].SetValue(sequence, DTSTransactionOption.Required);
        AddSuccessConstraint(downLoaderBuilder, incLoaderBuilder.GetSequence(), processAfterLoading.GetSequence());
        // Steps are added after the constraint is created. Order does not matter here, because the
        // constraint links the container, not its contents.
        AddProcessingSteps(processAfterLoading);
    }

    /// <summary>
    /// Runs the setup action's text with its marker string replaced by the source database name.
    /// The same marker id is replaced by a table name in the apply and per-table tasks.
    /// </summary>
    protected void AddDatabaseSetupTask(SequenceNode builder)
    {
        CommandInfo commandInfo = (CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482874472)).Source.Source;
        AddSqlTask(builder, StringResolver.LookupText(1482874621),
            commandInfo.ConnectionString,
            commandInfo.CommandText.Replace(StringResolver.LookupText(1482861223), GetPackageInfo().SrcDatabaseName));
    }

    protected void AddPlaceholderTask(SequenceNode builder)
    {
    }

    /// <summary>
    /// Only a table that has an OLAP object, a CommandInfo source and increment info qualifies.
    /// Each qualifying table gets a sequence of changes flow → key lookup flow → apply SQL →
    /// cleanup SQL, and each sequence is linked after the previous qualifying one. Example: tables
    /// A (qualifies), B (no increment info), C (qualifies) give sequences A and C with a constraint
    /// A→C. B is skipped without breaking the chain.
    /// </summary>
    protected void AddIncrementalLoadSequences(SequenceNode builder)
    {
        Executable latestPreviousLoader = null;

        foreach (TableInfo table in GetPackageInfo().Tables)
        {
            if (table.GetOlapObject() != null && table.Source.Source is CommandInfo && table.IncrementInfo != null)
            {
                SequenceNode detailsBuilder = new SequenceNode(builder, table.Name + StringResolver.LookupText(1482874521));
                // The container is cast to Sequence so its transaction property can be set.
                Executable container = detailsBuilder.GetContainer();
                ((Sequence)container).Properties[StringResolver.LookupText(1482874041)].SetValue(container, DTSTransactionOption.Required);
                if (latestPreviousLoader != null)
                {
                    AddSuccessConstraint(builder, latestPreviousLoader, detailsBuilder.GetSequence());
                }

                // The increment info, not the table itself, is passed as the TableInfo for both
                // data flows, so their names and change tables come from it. Both flows get the
                // same looked-up key column.
                Executable changesTask = CreateChangesTask(detailsBuilder, table.IncrementInfo, StringResolver.LookupText(1482874336));
                Executable keyLookupTask = CreateKeyLookupTask(detailsBuilder, table.IncrementInfo, StringResolver.LookupText(1482874336));
                AddSuccessConstraint(detailsBuilder, changesTask, keyLookupTask);

                CommandInfo commandInfo = (CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482874500)).Source.Source;
                // Two replacements: the shared marker becomes the table name, and a second marker
                // becomes a fixed looked-up string. This task uses the action's connection.
                Executable applyTask = AddSqlTask(detailsBuilder, table.Name + StringResolver.LookupText(1482867071),
                    commandInfo.ConnectionString,
                    commandInfo.CommandText.Replace(StringResolver.LookupText(1482861223), table.Name).Replace(StringResolver.LookupText(1482867055), StringResolver.LookupText(1482866965)));
                AddSuccessConstraint(detailsBuilder, keyLookupTask, applyTask);

                // Three replacements: the increment info's changes table name, the package's node
                // table name and the table's source table name. Unlike the apply task, this runs
                // on the table's own source connection.
                string cleanupText = ((CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482866998)).Source.Source).CommandText;
                cleanupText = cleanupText.Replace(StringResolver.LookupText(1482867095), table.IncrementInfo.ChangesTableName).Replace(StringResolver.LookupText(1482867086), GetPackageInfo().NodeTableName).Replace(StringResolver.LookupText(1482867106), table.SrcTableName);
                Executable cleanupTask = AddSqlTask(detailsBuilder, table.Name + StringResolver.LookupText(1482866780), ((CommandInfo)table.Source.Source).ConnectionString, cleanupText);
                AddSuccessConstraint(detailsBuilder, applyTask, cleanupTask);

                // Only a qualifying table updates this, so the next qualifying table links to the
                // last one built.
                latestPreviousLoader = detailsBuilder.GetSequence();
            }
        }
    }

    /// <summary>
    /// Adds two SQL tasks from two actions with no constraint between them. Only the one-executable
    /// limit keeps them from overlapping.
    /// </summary>
    protected void AddPreparationTasks(SequenceNode builder)
    {
        CommandInfo commandInfo = (CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482866761)).Source.Source;
        AddSqlTask(builder, StringResolver.LookupText(1482866744), commandInfo.ConnectionString, commandInfo.CommandText);
        commandInfo = (CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482866885)).Source.Source;
        AddSqlTask(builder, StringResolver.LookupText(1482867550), commandInfo.ConnectionString, commandInfo.CommandText);
    }

    /// <summary>
    /// Adds one task per table that has an OLAP object and increment info, using the same action
    /// text with the marker replaced by the table name. Unlike AddIncrementalLoadSequences, it does
    /// not require a CommandInfo source. The filter matches the one in GetRootCommandText.
    /// </summary>
    protected void AddTableTasks(SequenceNode builder)
    {
        CommandInfo commandInfo = (CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482867469)).Source.Source;
        foreach (TableInfo ti in GetPackageInfo().Tables)
        {
            if (ti.GetOlapObject() != null && ti.IncrementInfo != null)
            {
                AddSqlTask(builder, ti.Name + StringResolver.LookupText(1482867684), commandInfo.ConnectionString, commandInfo.CommandText.Replace(StringResolver.LookupText(1482861223), ti.Name));
            }
        }
    }

    protected void AddFinalizeTask(SequenceNode builder)
    {
        // A single task from the finalize action, placed in its own sequence after the empty
        // stage.
        CommandInfo commandInfo = (CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482867601)).Source.Source;
        AddSqlTask(builder, StringResolver.LookupText(1482867322), commandInfo.ConnectionString, commandInfo.CommandText);
    }

    /// <summary>
    /// Builds a data-flow task named table name plus a suffix. Its source query is the action
    /// template with four replacements: the table's own source command text, the changes table
    /// name, the key column and the node table name. CreateTableFlow in ModifiedData mode sends
    /// those rows to the target described by TryChangesIdSource. The TaskHost is returned so the
    /// caller can chain it.
    /// </summary>
    protected Executable CreateChangesTask(SequenceNode builder, TableInfo table, string keyColumn)
    {
        logger.Debug(StringResolver.LookupText(1482867259) + table.Name);
        PipelineComponentBuilder containerBuilder = new PipelineComponentBuilder(builder, table.Name + StringResolver.LookupText(1482859489));
        CommandInfo incrementalInfo = new CommandInfo();
        // Queries run against the table's source connection, not the action's.
        incrementalInfo.ConnectionString = ((CommandInfo)table.Source.Source).ConnectionString;
        incrementalInfo.CommandText = ((CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482867438)).Source.Source).CommandText
            .Replace(StringResolver.LookupText(1482868093), ((CommandInfo)table.Source.Source).CommandText)
            .Replace(StringResolver.LookupText(1482867095), table.ChangesTableName)
            .Replace(StringResolver.LookupText(1482867991), keyColumn)
            .Replace(StringResolver.LookupText(1482867086), GetPackageInfo().NodeTableName);

        IDTSComponentMetaData90 changesSource
            = CreateCommandSource(containerBuilder, incrementalInfo, false);

        TableInfo changedId = table.TryChangesIdSource();
        // The target's name gets the same suffix as the task's name.
        changedId.Name += StringResolver.LookupText(1482859489);
        CreateTableFlow(
            containerBuilder,
            changedId,
            changesSource,
            LoadMode.ModifiedData);

        return containerBuilder.GetTaskHost();
    }

    /// <summary>
    /// Builds a second data flow whose target is a one-column table created here. Its source query
    /// concatenates fixed fragments with the key column, the changes table name and the node table
    /// name, and it runs on the table's source connection.
    /// </summary>
    protected Executable CreateKeyLookupTask(SequenceNode builder, TableInfo table, string keyColumn)
    {
        logger.Debug(StringResolver.LookupText(1482867979) + table.Name);
        PipelineComponentBuilder containerBuilder = new PipelineComponentBuilder(builder, table.Name + StringResolver.LookupText(1482861483));

        TableInfo tableInfoWatermark = new TableInfo();
        tableInfoWatermark.Name = table.Name + StringResolver.LookupText(1482861483);
        AttributeInfo nodeIdAttribute = new AttributeInfo();
        nodeIdAttribute.Name = StringResolver.LookupText(1482868210);
        nodeIdAttribute.DbType = SqlDbType.UniqueIdentifier;
        nodeIdAttribute.DataMember = StringResolver.LookupText(1482868210);
        // A single UniqueIdentifier attribute, whose name and data member are the same looked-up
        // string, so the flow maps exactly one column.
        tableInfoWatermark.Attributes = new AttributeInfo[1];
        tableInfoWatermark.Attributes[0] = nodeIdAttribute;
        CommandInfo watermarkCommand = new CommandInfo();
        watermarkCommand.ConnectionString = ((CommandInfo)table.Source.Source).ConnectionString;
        watermarkCommand.CommandText = StringResolver.LookupText(1482868193) + keyColumn
            + StringResolver.LookupText(1482868117) + table.ChangesTableName
            + StringResolver.LookupText(1482868154) + GetPackageInfo().NodeTableName
            + StringResolver.LookupText(1482867793);
        tableInfoWatermark.Source = new SourceInfo();
        // The watermark command is attached to the TableInfo as well, so CreateTableFlow sees the
        // same source that feeds the flow.
        tableInfoWatermark.Source.Source = watermarkCommand;

        IDTSComponentMetaData90 watermarkSource = CreateCommandSource(containerBuilder, watermarkCommand, false);
        CreateTableFlow(
            containerBuilder,
            tableInfoWatermark,
            watermarkSource,
            LoadMode.ModifiedData);

        return containerBuilder.GetTaskHost();
    }

    /// <summary>
    /// Formats one line per generated name with a single format string. Each table with an OLAP
    /// object and increment info adds two lines, each cube adds four, and two fixed lines always
    /// end the text. Example: 2 qualifying tables and 1 cube give 4 + 4 + 2 = 10 lines; with none,
    /// only the 2 fixed lines remain.
    /// </summary>
    private string GetRootCommandText()
    {
        StringBuilder outputDdlCommand = new StringBuilder();
        foreach (TableInfo ti in GetPackageInfo().Tables)
        {
            if (ti.GetOlapObject() != null && ti.IncrementInfo != null)
            {
                // Each name is passed through Analysis Services' GetSyntacticallyValidName before
                // being formatted.
                outputDdlCommand.AppendFormat(StringResolver.LookupText(1482868606), Microsoft.AnalysisServices.Utils.GetSyntacticallyValidName(ti.Name + StringResolver.LookupText(1482868501), typeof(string)));
                outputDdlCommand.AppendLine();
                outputDdlCommand.AppendFormat(StringResolver.LookupText(1482868606), Microsoft.AnalysisServices.Utils.GetSyntacticallyValidName(ti.Name + StringResolver.LookupText(1482868484), typeof(string)));
                outputDdlCommand.AppendLine();
            }
        }
        foreach (CubeInfo ci in GetPackageInfo().Cubes)
        {
            outputDdlCommand.AppendFormat(StringResolver.LookupText(1482868606), Microsoft.AnalysisServices.Utils.GetSyntacticallyValidName(ci.Name + StringResolver.LookupText(1482868501), typeof(string)));
            outputDdlCommand.AppendLine();
            outputDdlCommand.AppendFormat(StringResolver.LookupText(1482868606), Microsoft.AnalysisServices.Utils.GetSyntacticallyValidName(ci.Name + StringResolver.LookupText(1482868484), typeof(string)));
            outputDdlCommand.AppendLine();
            outputDdlCommand.AppendFormat(StringResolver.LookupText(1482868606), Microsoft.AnalysisServices.Utils.GetSyntacticallyValidName(ci.Name + StringResolver.LookupText(1482868535), typeof(string)));
            outputDdlCommand.AppendLine();
            outputDdlCommand.AppendFormat(StringResolver.LookupText(1482868606), Microsoft.AnalysisServices.Utils.GetSyntacticallyValidName(ci.Name + StringResolver.LookupText(1482868519), typeof(string)));
            outputDdlCommand.AppendLine();
        }

        outputDdlCommand.AppendLine(StringResolver.LookupText(1482868695));
        outputDdlCommand.AppendLine(StringResolver.LookupText(1482868706));

        return outputDdlCommand.ToString();
    }

    /// <summary>
    /// Chain built here: select task → foreach loop (script task per row) → Analysis Services DDL
    /// task → follow-up SQL → deploy tasks. The select query embeds the destination SSAS database
    /// name. Its rowset is stored in a variable, the loop walks that variable, and the DDL task
    /// reads its statement from another variable.
    /// </summary>
    protected void AddProcessingSteps(SequenceNode builder)
    {
        // The initial value is an object, not a string, so the variable can later hold the full
        // rowset that SSIS binds to it.
        object resultSet = new object();
        GetConnectionFactory().AddVariable(StringResolver.LookupText(1482868617), false, resultSet);
        GetConnectionFactory().AddVariable(StringResolver.LookupText(1482868642), false, string.Empty);

        Executable selectTask = AddSqlTask(builder, StringResolver.LookupText(1482868314), GetPackageInfo().GetDestConnectionString(),
            StringResolver.LookupText(1482868275) + GetPackageInfo().DestSsasDatabaseName + StringResolver.LookupText(1482862735));
        // The 'as' cast yields null if the inner object is not IDTSExecuteSQL, and the next line
        // would then throw.
        IDTSExecuteSQL executeSql = ((TaskHost)selectTask).InnerObject as IDTSExecuteSQL;
        // A full rowset, rather than a single row, lets the foreach loop enumerate every returned
        // row.
        executeSql.ResultSetType = ResultSetType.ResultSetType_Rowset;
        IDTSResultBinding resultBinding = executeSql.ResultSetBindings.Add();
        resultBinding.DtsVariableName = StringResolver.LookupText(1482868267);
        resultBinding.ResultName = StringResolver.LookupText(1482856488);

        ForEachLoop forEachResultSetLoop = AddForEachLoop(builder, StringResolver.LookupText(1482868422));

        ForEachEnumeratorInfo enumeratorInfo;
        Application application = new Application();

        // If looking up the first enumerator name throws, any exception falls back to the second
        // name.
        try
        {
            enumeratorInfo = application.ForEachEnumeratorInfos[StringResolver.LookupText(1482868477)];
        }
        catch
        {
            enumeratorInfo = application.ForEachEnumeratorInfos[StringResolver.LookupText(1482868382)];
        }

        ForEachEnumeratorHost enumerator = enumeratorInfo.CreateNew();

        enumerator.CollectionEnumerator = true;
        // The enumerator's source is set to the same variable name as the result binding, so the
        // loop walks the rowset the select task filled.
        enumerator.Properties[StringResolver.LookupText(1482869079)].SetValue(enumerator, StringResolver.LookupText(1482868267));

        forEachResultSetLoop.ForEachEnumerator = enumerator;

        GetConnectionFactory().AddVariable(StringResolver.LookupText(1482869068), false, string.Empty);

        ForEachVariableMappings mappings = forEachResultSetLoop.VariableMappings;

        ForEachVariableMapping mapping = mappings.Add();
        mapping.VariableName = StringResolver.LookupText(1482869108);
        // Index 0 copies the first column of each row into the mapped variable on every iteration.
        mapping.ValueIndex = 0;

        CommandInfo ddlcommandInfo = (CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482869094)).Source.Source;

        // Added to the loop's executables, not the builder's sequence, so it runs once per row.
        // Its two properties are set to the names of variables added above.
        TaskHost ddlSchemaHost = CreateScriptTask(forEachResultSetLoop.Executables, StringResolver.LookupText(1482856874), ddlcommandInfo.CommandText);
        ddlSchemaHost.Properties[StringResolver.LookupText(1482869185)].SetValue(ddlSchemaHost, StringResolver.LookupText(1482869068));
        ddlSchemaHost.Properties[StringResolver.LookupText(1482869241)].SetValue(ddlSchemaHost, StringResolver.LookupText(1482868642));

        AddSuccessConstraint(builder, selectTask, forEachResultSetLoop);

        // Added to the outer sequence by creation moniker, so it runs once after the loop ends.
        TaskHost ddlTaskHost = (TaskHost)builder.GetSequence().Executables.Add(StringResolver.LookupText(1482856656));
        ddlTaskHost.Name = StringResolver.LookupText(1482869142);
        ASExecuteDDLTask ddlTask = ddlTaskHost.InnerObject as ASExecuteDDLTask;

        // The SSAS connection is built from the connection info stored under the destination
        // database name.
        ddlTask.ConnectionName = GetConnectionFactory().AddSsasConnection(GetPackageInfo().GetConnectionInfoByName(GetPackageInfo().DestDatabaseName), StringResolver.LookupText(1482857218)).Name;

        // The DDL is read from a variable at run time, so it runs whatever text that variable
        // holds when the loop has finished.
        ddlTask.SourceType = DDLSourceType.Variable;
        ddlTask.Source = StringResolver.LookupText(1482869127);

        AddSuccessConstraint(builder, forEachResultSetLoop, ddlTaskHost);

        ddlcommandInfo = (CommandInfo)GetPackageInfo().GetActionByName(StringResolver.LookupText(1482869153)).Source.Source;

        // Uses the action's own connection, and its task name is the action name.
        Executable followUpTask = AddSqlTask(builder, StringResolver.LookupText(1482869153), ddlcommandInfo.ConnectionString, ddlcommandInfo.CommandText);
        AddSuccessConstraint(builder, ddlTaskHost, followUpTask);

        // The inherited AddDeployTasks receives the builder and the follow-up task.
        AddDeployTasks(builder, followUpTask);
    }

    /// <summary>
    /// Adds a script task to the given collection, names it and writes two source files into its
    /// code provider. The first is assembled from fixed lines with the project name inserted in
    /// three places. The second contains the caller's command text unchanged.
    /// </summary>
    protected TaskHost CreateScriptTask(Executables parent, string name, string command)
    {
        TaskHost scriptTaskHost = (TaskHost)parent.Add(StringResolver.LookupText(1482868758));
        scriptTaskHost.Name = name;
        scriptTaskHost.Description = name;

        ScriptTask scriptTask = (ScriptTask)scriptTaskHost.InnerObject;

        scriptTask.EntryPoint = StringResolver.LookupText(1482868745);
        // Turns off precompiling, so no precompiled binary is stored; the task works from the
        // source files put below.
        scriptTask.PreCompile = false;

        // Read once so both file names and the generated code refer to the task's own project.
        string projectName = scriptTask.VsaProjectName;
        string filename = StringResolver.LookupText(1482868798) + projectName
            + StringResolver.LookupText(1482868947) + projectName
            + StringResolver.LookupText(1482868955);

        StringBuilder codeBuilder = new StringBuilder();
        codeBuilder.AppendLine(StringResolver.LookupText(1482868938));
        codeBuilder.AppendLine(StringResolver.LookupText(1482868966));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869513));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869563));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869544) + projectName + StringResolver.LookupText(1482869703));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869708));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869683) + projectName + StringResolver.LookupText(1482869703));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869669));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869392));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869422) + projectName + StringResolver.LookupText(1482870086));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870092));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870243));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870161));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870148));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869824));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869770));
        codeBuilder.AppendLine(StringResolver.LookupText(1482869998));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870650));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870726));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870778));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870762));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870719));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870700));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870367));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870345));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870393));
        codeBuilder.AppendLine(StringResolver.LookupText(1482870314));
        codeBuilder.AppendLine(StringResolver.LookupText(1482879317));
        codeBuilder.AppendLine(StringResolver.LookupText(1482879306));
        codeBuilder.AppendLine(StringResolver.LookupText(1482879349));
        codeBuilder.AppendLine(StringResolver.LookupText(1482879333));
        codeBuilder.AppendLine(StringResolver.LookupText(1482879258));
        codeBuilder.AppendLine(StringResolver.LookupText(1482879243));
        codeBuilder.AppendLine(StringResolver.LookupText(1482879292));

        scriptTask.CodeProvider.PutSourceCode(filename, codeBuilder.ToString());

        // The variable is reused for the second file: same prefix and project name, different
        // suffix.
        filename = StringResolver.LookupText(1482868798) + projectName + StringResolver.LookupText(1482879449);
        scriptTask.CodeProvider.PutSourceCode(filename, command);

        return scriptTaskHost;
    }
}
