/*
 * Assembles an SSIS package control flow for a dimension load in two sequence containers. The
 * first creates the destination database, loads system tables one after another, starts the loads
 * of related tables side by side, and runs the relationship script once they finish. It then
 * starts loads of the remaining plain tables. The second container follows the first and holds one
 * SQL task per transformation-linked view, ordered so each view runs after the views its
 * transformation reads. Ordering rests on success constraints, so a failing task blocks the tasks
 * chained after it.
 */
using System;
using System.Collections;
using Welralix.Olap.Licensing;
using Welralix.Olap.Schema;
using log4net;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using PackageInfo = Welralix.Olap.Schema.PackageInfo;

/// <summary>
/// Reuses the fact builder's helpers and replaces only the pipeline construction.
/// </summary>
internal sealed class DimensionPackageBuilder : FactPackageBuilder
{
    internal DimensionPackageBuilder(PackageInfo pkgInfo, GeneratorLicense license) : base(pkgInfo, license)
    {
    }

    private static readonly ILog log =
        log4net.LogManager.GetLogger(typeof(DimensionPackageBuilder));

    internal override void BuildDataFlowPipeline()
    {
        log.Debug("Adding Master database create task");
        SequenceNode taskWr = new SequenceNode(GetConnectionFactory(), "Create dest database");

        log.Debug("Adding CreateMasterDatabase task");
        Executable oldEx = AddSqlTask(taskWr,
                                "Create dest database file",
                                GetPackageInfo().GetMasterConnectionString(),
                                ScriptBuilder.BuildConfigurationScript(GetPackageInfo().DestDatabaseName,
                                GetPackageInfo().DestDatabaseSize));

        oldEx = AddScriptTasks("Delete destination file", taskWr, oldEx);

        log.Debug("Adding CreateDestinaationDatabase task");
        Executable newEx = AddSqlTask(taskWr,
                                               "Set database info",
                                               GetPackageInfo().GetDestConnectionString(),
                                               ScriptBuilder.BuildScript(GetPackageInfo()));

        AddSuccessConstraint(taskWr, oldEx, newEx);

        oldEx = newEx;
        // System tables load serially: each data flow waits on the previous task and oldEx
        // advances to it, so the last system load gates the clean-up step.
        foreach (TableInfo ti in GetPackageInfo().Tables)
        {
            if (ti.IsSystem)
            {
                log.Debug("Generation of system table " + ti.Name);
                PipelineComponentBuilder pipeWr = new PipelineComponentBuilder(taskWr, ti.Name);
                IDTSComponentMetaData90 srcComp = CreateSourceComponent(pipeWr, ti.Source.Source);
                CreateTableFlow(pipeWr, ti, srcComp, LoadMode.Default);

                AddSuccessConstraint(taskWr, oldEx, pipeWr.GetTaskHost());
                oldEx = pipeWr.GetTaskHost();
            }
        }
        oldEx = AddScriptTasks("Clean up destination file", taskWr, oldEx);

        log.Debug("Create destination schema");
        Executable[] tasks = new Executable[] { };
        // The array is sized to the full table count, which bounds ind in both loops below; for
        // example, five tables with two related ones fill only tasks[0] and tasks[1].
        Array.Resize(ref tasks, GetPackageInfo().Tables.GetLength(0));
        int ind = 0;
        for (int ti = 0; ti < GetPackageInfo().Tables.Length; ti++)
        {
            if (!GetPackageInfo().Tables[ti].IsView && GetPackageInfo().Tables[ti].GetRelationships() != null && !GetPackageInfo().Tables[ti].IsSystem)
            {
                // Every load here hangs off the same predecessor, so these loads can run in
                // parallel.
                Executable ex = CreateConditionalLoadTask(taskWr, GetPackageInfo().Tables[ti], false);
                AddSuccessConstraint(taskWr, oldEx, ex);
                tasks[ind] = ex;
                ind++;
            }
        }

        oldEx = AddSqlTask(taskWr, "Alter destination schema", GetPackageInfo().GetDestConnectionString(), ScriptBuilder.BuildRelationshipScript(GetPackageInfo()));

        // Fan-in: the relationship script waits on each related-table load, and SSIS by default
        // requires all of these constraints to be met before it runs.
        for (int ti = 0; ti < ind; ti++)
            AddSuccessConstraint(taskWr, tasks[ti], oldEx);

        oldEx = AddScriptTasks("Clean up destination file", taskWr, oldEx);

        // Now create other tables
        ind = 0;
        for (int ti = 0; ti < GetPackageInfo().Tables.Length; ti++)
        {
            // Tables with no relationships that no transformation uses are loaded here; each waits
            // only on the second clean-up step.
            if (GetPackageInfo().Tables[ti].GetRelationships() == null && !GetPackageInfo().Tables[ti].IsSystem && !GetPackageInfo().Tables[ti].IsView && !GetPackageInfo().TableAssociatedWithTransformation(GetPackageInfo().Tables[ti].Name))
            {
                Executable ex = CreateConditionalLoadTask(taskWr, GetPackageInfo().Tables[ti], true);
                AddSuccessConstraint(taskWr, oldEx, ex);
                tasks[ind] = ex;
                ind++;
            }
        }

        log.Debug("Create view datasets");
        SequenceNode viewWrapper = new SequenceNode(GetConnectionFactory(), "Create view datasets");
        // This package-level constraint makes the whole view container follow the first container.
        GetConnectionFactory().GetPackage().PrecedenceConstraints.Add((Executable)taskWr.GetSequence(), (Executable)viewWrapper.GetSequence());
        SortedList views = new SortedList();
        foreach (TableInfo ti in GetPackageInfo().Tables)
            if (ti.IsView && GetPackageInfo().ViewAssociatedWithTransformation(ti.Name))
            {
                newEx = AddSqlTask(viewWrapper, ti.Name,
                                       GetPackageInfo().GetDestConnectionString(), ((CommandInfo)ti.Source.Source).CommandText);
                views.Add(ti.Name, newEx);
            }

        // Create transformations
        foreach (TransformationInfo tri in GetPackageInfo().Transformations)
        {
            // If a transformation's output view has no task, IndexOfKey returns -1 and GetByIndex
            // then throws.
            newEx = (Executable)views.GetByIndex(views.IndexOfKey(tri.OutputViewName));
            foreach (InputInfo ii in tri.Inputs)
                if (ii.Type == "View")
                {
                    string viewName = GetPackageInfo().GetTransformationByName(ii.Name).OutputViewName;
                    oldEx = (Executable)views.GetByIndex(views.IndexOfKey(viewName));
                    AddSuccessConstraint(viewWrapper, oldEx, newEx);
                }
        }
    }
}
