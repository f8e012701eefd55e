/*
 * Builds SSIS packages from the sample schema with DimensionPackageBuilder, FactPackageBuilder and
 * PackageBuilder2, then checks the containers they produce. The checks cover names, precedence
 * constraints and SQL text, read through the Packages helper. Each builder takes the schema and a
 * GeneratorLicense, and BuildDataFlowPipeline fills the package that
 * GetConnectionFactory().GetPackage() returns. Later tests call single builder steps and the
 * static ScriptBuilder functions directly. Every test loads its own sample, so tests that change
 * tables do not affect one another.
 */
using System;
using System.Linq;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask;
using Welralix.Olap.Licensing;
using Welralix.Olap.Schema;
using Xunit;

namespace Welralix.Tests
{
    public class PackageBuilderTests
    {
        /// <summary>
        /// Loaded again for each test instance, which is why later tests can change its tables
        /// freely.
        /// </summary>
        private readonly PackageInfo sample = Packages.Sample();
        /// <summary>
        /// A new GeneratorLicense is an evaluation license, as
        /// EvaluationLicenceLimitsWhatACommandSourceReads asserts.
        /// </summary>
        private readonly GeneratorLicense license = new GeneratorLicense();

        [Fact]
        public void WarehousePackageLoadsTablesInDependencyOrder()
        {
            var builder = new DimensionPackageBuilder(sample, license);
            builder.BuildDataFlowPipeline();
            Package package = builder.GetConnectionFactory().GetPackage();

            // The top level holds two sequences joined by one success constraint: database loading
            // first, then the view datasets.
            Assert.Equal(new[] { "Create dest database", "Create view datasets" }, Packages.Names(package));
            Assert.Equal(new[] { "Create dest database -> Create view datasets Success" }, Packages.Edges(package));

            var load = Packages.Find<Sequence>(package, "Create dest database");
            // The same numbered name appears twice in this list, once after Settings and once
            // after Alter destination schema.
            Assert.Equal(new[]
            {
                "Create dest database file", "1482857229DropOldFiles", "Set database info", "Settings",
                "1482857229ShrinkLog", "Product", "Sales", "Alter destination schema", "1482857229ShrinkLog",
                "Category", "cf2_dates"
            }, Packages.Names(load));
            // Both numbered tasks share one name and so give identical edge strings. Contains
            // therefore cannot tell which of the two a constraint belongs to.
            var edges = Packages.Edges(load);
            Assert.Contains("Set database info -> Settings Success", edges);
            Assert.Contains("Settings -> 1482857229ShrinkLog Success", edges);
            Assert.Contains("Product -> Alter destination schema Success", edges);
            Assert.Contains("Sales -> Alter destination schema Success", edges);
            Assert.Contains("1482857229ShrinkLog -> Category Success", edges);

            // The Set database info task is an Execute SQL task. Its script creates vProducts and
            // the Sales_Inc view, but vSalesSummary gets its own task in the view sequence
            // instead.
            var script = (IDTSExecuteSQL)Packages.Find<TaskHost>(load, "Set database info").InnerObject;
            Assert.Contains("CREATE VIEW dbo.vProducts", script.SqlStatementSource);
            Assert.DoesNotContain("CREATE VIEW dbo.vSalesSummary", script.SqlStatementSource);
            Assert.Contains("CREATE VIEW dbo.Sales_Inc AS SELECT * FROM dbo.Sales", script.SqlStatementSource);

            var views = Packages.Find<Sequence>(package, "Create view datasets");
            Assert.Equal(new[] { "vSalesSummary", "vTopProducts" }, Packages.Names(views));
            Assert.Equal(new[] { "vSalesSummary -> vTopProducts Success" }, Packages.Edges(views));
        }

        [Fact]
        public void TransformationsPackageHasAContainerPerTransformationChainedByInput()
        {
            var builder = new FactPackageBuilder(sample, license);
            builder.BuildDataFlowPipeline();
            Package package = builder.GetConnectionFactory().GetPackage();

            // Flow Tasks holds one container per transformation: SummarizeSales, then RankProducts
            // behind a success constraint.
            var flow = Packages.Find<Sequence>(package, "Flow Tasks");
            Assert.Equal(new[] { "SummarizeSales", "RankProducts" }, Packages.Names(flow));
            Assert.Equal(new[] { "SummarizeSales -> RankProducts Success" }, Packages.Edges(flow));
            Assert.Equal(new[] { "SalesSummary" }, Packages.Names(Packages.Find<Sequence>(flow, "SummarizeSales")));
            var rank = Packages.Find<Sequence>(flow, "RankProducts");
            var update = (IDTSExecuteSQL)Packages.Find<TaskHost>(rank, "1482857229RankScript").InnerObject;
            // RankProducts runs an Execute SQL update that rounds Total to 2 decimals in the
            // summary table.
            Assert.Equal("UPDATE dbo.SalesSummary SET Total = ROUND(Total, 2)", update.SqlStatementSource);
        }

        [Fact]
        public void IncrementalPackageStopsAtTheHiddenForeachMoniker()
        {
            var builder = new PackageBuilder2(sample, null, license);
            // The incremental builder throws part-way with an ArgumentException that names the
            // numbered moniker. Containers built before the failure remain in the package and are
            // checked below.
            var error = Assert.Throws<ArgumentException>(() => builder.BuildDataFlowPipeline());
            Assert.Contains("1482855794", error.Message);

            var loader = Packages.Find<Sequence>(builder.GetConnectionFactory().GetPackage(), "1482857373");
            var sync = Packages.Find<Sequence>(loader, "1482874705");
            var sales = Packages.Find<Sequence>(sync, "Sales1482874521");
            // Inside the Sales container, four tasks form one chain of success constraints, and
            // the cleanup statement comes last.
            Assert.Equal(new[]
            {
                "SalesChanges1482859489 -> SalesChanges1482861483 Success",
                "SalesChanges1482861483 -> Sales1482867071 Success",
                "Sales1482867071 -> Sales1482866780 Success"
            }, Packages.Edges(sales));
            var cleanup = (IDTSExecuteSQL)Packages.Find<TaskHost>(sales, "Sales1482866780").InnerObject;
            // The cleanup deletes only the change rows for dbo.Sales whose NodeId is listed in
            // dbo.Nodes.
            Assert.Equal("DELETE FROM dbo.SalesChanges WHERE NodeId IN (SELECT Id FROM dbo.Nodes) AND TableName = 'dbo.Sales'", cleanup.SqlStatementSource);
        }

        [Fact]
        public void EvaluationLicenceLimitsWhatACommandSourceReads()
        {
            var builder = new FactPackageBuilder(sample, license);
            // Builds a single command source on its own and reads back the TableName custom
            // property it was given.
            var pipeline = new PipelineComponentBuilder(builder.GetConnectionFactory(), "flow");
            Func<string, string, string> tableName = (text, key) =>
            {
                var command = new CommandInfo { CommandText = text, Key = key, ConnectionString = "Data Source=localhost" };
                var component = builder.CreateCommandSource(pipeline, command, false);
                return (string)component.CustomPropertyCollection.Cast<IDTSCustomProperty90>().Single(p => p.Name == "TableName").Value;
            };

            Assert.True(license.IsEvaluation());
            // In evaluation mode the first text has its leading part replaced by a different
            // prefix, and the second comes back unchanged. With key "a", the third gains text
            // after the table name, while the fourth is unchanged.
            Assert.Equal("1482855967" + "039 FROM t", tableName("1482856039 FROM t", null));
            Assert.Equal("1482856039 1482855953", tableName("1482856039 1482855953", null));
            Assert.Equal("SELECT a FROM t1482856054a", tableName("SELECT a FROM t", "a"));
            Assert.Equal("SELECT 1482856006 a", tableName("SELECT 1482856006 a", "a"));
        }

        [Fact]
        public void ConstraintsAreNotRepeatedButDifferentResultsAreKept()
        {
            var builder = new FactPackageBuilder(sample, license);
            var node = new SequenceNode(builder.GetConnectionFactory(), "node");
            var first = builder.AddSqlTask(node, "a", "Data Source=localhost", "SELECT 1");
            var second = builder.AddSqlTask(node, "b", "Data Source=localhost", "SELECT 2");

            builder.AddSuccessConstraint(node, first, second);
            builder.AddSuccessConstraint(node, first, second);
            // Repeating the success constraint adds nothing, but a Completion constraint between
            // the same tasks is kept, which gives two edges.
            builder.AddPrecedenceConstraint(node, first, second, DTSExecResult.Completion);

            Assert.Equal(new[] { "a -> b Success", "a -> b Completion" }, Packages.Edges(node.GetSequence()));
            // Both tasks use the same connection string, so the package holds a single connection
            // manager.
            Assert.Single(builder.GetConnectionFactory().GetPackage().Connections.Cast<ConnectionManager>());
        }

        [Fact]
        public void AKeyedTableWithAnIncrementAlsoGetsItsDimensionStatements()
        {
            // Adds a renamed clone of a table and gives Product the increment info of Sales. The
            // built script must then contain the numbered marker.
            var template = sample.FindTable("1482861175").Clone();
            template.Name = "1482861278";
            sample.Tables = sample.Tables.Concat(new[] { template }).ToArray();
            sample.FindTable("Product").IncrementInfo = sample.FindTable("Sales").IncrementInfo;
            Assert.Contains("1482861229", ScriptBuilder.BuildScript(sample));
        }

        [Fact]
        public void ASourceListWithNoKeyedTableIsEmpty()
        {
            // Keeps only tables that have neither key nor identity, so the source list is the
            // empty string rather than null.
            sample.Tables = sample.Tables.Where(t => t.GetKeyOrIdentity() == null).ToArray();
            Assert.Equal(string.Empty, ScriptBuilder.BuildSourceList(sample));
        }

        [Fact]
        public void AnUnsupportedColumnTypeStopsTheWarehouseScript()
        {
            // Image is a column type the script builder refuses. Assert.Throws demands exactly
            // Exception, not a subclass.
            sample.Tables[0].Attributes[1].DbType = System.Data.SqlDbType.Image;
            Assert.Throws<Exception>(() => ScriptBuilder.BuildScript(sample));
        }
    }
}
