/*
 * Checks the Analysis Services database that ScriptHelper.BuildDatabaseScript builds from the
 * sample package description, and how CubeSchemaHelpers types data items. Most tests pass a null
 * Database by ref, then inspect both the object the call fills in and the XMLA string it returns.
 * Several tests change the sample's cubes or tables before building. That is harmless because
 * xUnit makes a new class instance for every test, so each test starts from its own
 * Packages.Sample().
 */
using System;
using System.Linq;
using Microsoft.AnalysisServices;
using Welralix.Olap.Schema;
using Xunit;

namespace Welralix.Tests
{
    public class AnalysisDatabaseTests
    {
        /// <summary>
        /// Rebuilt for every test, so the changes made in one test never reach another.
        /// </summary>
        private readonly PackageInfo sample = Packages.Sample();

        [Fact]
        public void DatabaseScriptHoldsTheDimensionsCalendarAndCube()
        {
            Database database = null;
            // The database goes in as null and comes back assigned through the ref parameter; the
            // third argument is passed as null here.
            string xmla = ScriptHelper.BuildDatabaseScript(sample, ref database, null);

            Assert.Equal("SalesOlap", database.ID);
            // The order is part of the contract: Category comes before Product because Product
            // refers to it, and the two calendar dimensions come last.
            Assert.Equal(new[] { "Category", "Product", "1482858460", "cf2_dates" }, database.Dimensions.Select(d => d.Name));
            var view = database.DataSourceViews[0];
            // The data source view gets one table per source, listed in this order, and keeps the
            // column types, so Sales.id is an int.
            Assert.Equal(new[] { "ttab", "Category", "Product", "Sales", "cf2_dates", "SalesMG" },
                view.Schema.Tables.Cast<System.Data.DataTable>().Select(t => t.TableName));
            Assert.Equal(typeof(int), view.Schema.Tables["Sales"].Columns["id"].DataType);
            // Product's first parent relation points at Category through the CategoryId column.
            Assert.Equal("CategoryId", view.Schema.Tables["Product"].ParentRelations[0].ParentColumns[0].ColumnName);

            var product = database.Dimensions["Product"];
            Assert.Equal(new[] { "CategoryRef", "Product" }, product.Attributes.Select(a => a.Name));
            Assert.Equal("ProductName", ((ColumnBinding)product.Attributes["Product"].NameColumn.Source).ColumnID);

            Cube cube = database.Cubes["SalesCube"];
            Assert.Equal(new[] { "Product", "Calendar", "1482858460", "Product1482850682CategoryRef" }, cube.Dimensions.Select(d => d.Name));
            Assert.True(cube.Dimensions["Product"].Attributes["CategoryRef"].AttributeHierarchyVisible);

            MeasureGroup group = cube.MeasureGroups["SalesMG"];
            Assert.Equal(new[] { "SalesMG1482850682Amount", "SalesMG1482850682Amount14828505041482850393", "SalesMG1482850682Quantity" },
                group.Measures.Select(m => m.Name));
            // The second measure, built from the Amount item that carries an aggregation setting,
            // aggregates with LastChild.
            Assert.Equal(AggregationFunction.LastChild, group.Measures[1].AggregateFunction);
            Assert.Equal(new[] { "Product", "Calendar", "Product1482850682CategoryRef" }, group.Dimensions.Select(d => d.CubeDimensionID));
            // The third measure group dimension is a reference dimension: it joins the group
            // through the Product cube dimension at its CategoryRef attribute.
            var reference = (ReferenceMeasureGroupDimension)group.Dimensions[2];
            Assert.Equal("Product", reference.IntermediateCubeDimensionID);
            Assert.Equal("CategoryRef", reference.IntermediateGranularityAttributeID);
            Assert.Equal("SalesMG", group.Partitions[0].Name);

            var drillThrough = (DrillThroughAction)cube.Actions.Single();
            // The drill-through action lists three attribute columns and two measure columns,
            // leaving out the LastChild measure.
            Assert.Equal(3, drillThrough.Columns.OfType<CubeAttributeBinding>().Count());
            Assert.Equal(new[] { "SalesMG1482850682Amount", "SalesMG1482850682Quantity" },
                drillThrough.Columns.OfType<MeasureBinding>().Select(b => b.MeasureID));
            Assert.EndsWith("CALCULATE;", cube.MdxScripts["1482854245"].Commands[0].Text);

            // The script is an XMLA Create command in the engine namespace.
            Assert.StartsWith("<Create xmlns=\"http://schemas.microsoft.com/analysisservices/2003/engine\">", xmla);
            Assert.Contains("<Name>SalesCube</Name>", xmla);
        }

        [Fact]
        public void AnalysisServicesPackageStopsAtTheHiddenDdlMonikerAfterBuildingTheDatabase()
        {
            var builder = new TimestampedPackageBuilder(sample);
            // BuildDataFlowPipeline throws an ArgumentException naming moniker "1482856656", but
            // TargetDatabase still holds the cube, which shows the database is built before the
            // failing step.
            var error = Assert.Throws<ArgumentException>(() => builder.BuildDataFlowPipeline());
            Assert.Contains("1482856656", error.Message);
            Assert.Equal("SalesCube", builder.TargetDatabase.Cubes[0].Name);
        }

        [Fact]
        public void AnUnknownCubeDimensionKindStopsTheCube()
        {
            // Giving the second cube dimension an unknown DimType makes the build throw exactly
            // System.Exception, because Assert.Throws does not accept subclasses, with the message
            // asserted below.
            sample.Cubes[0].Dimensions[1].DimType = "Other";
            Database database = null;
            var error = Assert.Throws<Exception>(() => ScriptHelper.BuildDatabaseScript(sample, ref database, null));
            Assert.Equal("1482850401Calendar1482850308", error.Message);
        }

        [Fact]
        public void AReferenceThatTheStorageDimensionLeavesOutGetsNoNameColumn()
        {
            var product = sample.FindTable("Product");
            // Adds a reference whose DataMember the Product storage dimension does not carry; the
            // attribute list then stays the same as in the first test.
            var excluded = new ReferenceInfo { Name = "OldCategoryRef", DataMember = "1482857927", TypeName = "Category", Dimension = sample.FindTable("Category") };
            product.Dimensions = product.Dimensions.Concat(new[] { excluded }).ToArray();
            Database database = null;
            ScriptHelper.BuildDatabaseScript(sample, ref database, null);
            Assert.Equal(new[] { "CategoryRef", "Product" }, database.Dimensions["Product"].Attributes.Select(a => a.Name));
        }

        [Fact]
        public void AggregationItemsAreTrimmedBeforeTheSeparator()
        {
            // Puts a space inside the aggregation string; none of the measure names built from it
            // may start or end with whitespace.
            sample.Cubes[0].MeasureGroups[0].Measures[0].AggregationFunction = "1482850393 1482850519";
            Database database = null;
            ScriptHelper.BuildDatabaseScript(sample, ref database, null);
            Assert.DoesNotContain(database.Cubes["SalesCube"].MeasureGroups["SalesMG"].Measures, m => m.Name != m.Name.Trim());
        }

        [Fact]
        public void DecimalColumnsBindAsCurrencyAndMissingColumnsBindToNothing()
        {
            // A hand-made database and view, independent of the sample, isolate how column types
            // become data item types.
            var database = new Database("d", "d");
            var view = CubeSchemaHelpers.CreateDataSourceView(database);
            var table = view.Schema.Tables.Add("t");
            table.Columns.Add("money", typeof(decimal));
            table.Columns.Add("count", typeof(int));

            // decimal maps to OleDbType.Currency and int to Integer, while a column the table
            // lacks gives null instead of an error.
            Assert.Equal(System.Data.OleDb.OleDbType.Currency, CubeSchemaHelpers.CreateDataItem(view, "t", "money").DataType);
            Assert.Equal(System.Data.OleDb.OleDbType.Integer, CubeSchemaHelpers.CreateDataItem(view, "t", "count").DataType);
            Assert.Null(CubeSchemaHelpers.CreateDataItem(view, "t", "missing"));
        }
    }
}
