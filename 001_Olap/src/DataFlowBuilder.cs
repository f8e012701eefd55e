/*
 * Builds SQL Server Integration Services package content: data flow components (table, command,
 * XML, join and pivot sources, OLE DB command and destination components) wired into one pipeline,
 * and control flow tasks (Execute SQL, For Each loop, Analysis Services DDL) linked by precedence
 * constraints. Subclasses implement BuildDataFlowPipeline and call these helpers.
 * CreateSourceComponent dispatches on the source kind and recurses, so a join or pivot builds its
 * own upstream sources before itself. Each component follows the same order: create, Instantiate,
 * ProvideComponentProperties, name through MakeUniqueName, connect with a path, then map columns
 * by lineage ID. One instance shares a naming counter and a PackageBuilder that supplies
 * connections and variables to every helper.
 */
using System;
using System.Data;
using Welralix.Olap.Schema;
using Welralix.Olap.Licensing;

using log4net;

using RuntimeWrapper = Microsoft.SqlServer.Dts.Runtime.Wrapper;

using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask;
using Microsoft.DataTransformationServices.Tasks.DTSProcessingTask;

/// <summary>
/// This is a base class of generator builders.
/// </summary>
internal abstract class DataFlowBuilder
{
    /// <summary>
    /// Shared by all instances; the Debug calls trace each component or task as it is created.
    /// </summary>
    private static readonly ILog log =
        LogManager.GetLogger(typeof(DataFlowBuilder));

    /// <summary>
    /// Package description that supplies connection strings, dimensions, scripts, transformations
    /// and the code page.
    /// </summary>
    private readonly PackageInfo package;
    /// <summary>
    /// Created once per builder from the same package. Every connection manager and package
    /// variable in this class is requested through it.
    /// </summary>
    private readonly PackageBuilder packageBuilder;
    /// <summary>
    /// Read only in CreateCommandSource, where an evaluation license changes the generated SQL.
    /// </summary>
    private readonly GeneratorLicense license;

    /// <summary>
    /// Consumed by MakeUniqueName. It starts at 1 and grows by one per call, so names built by one
    /// instance carry different numbers. Join column renames use it too.
    /// </summary>
    private int componentCount = 1;

    /// <summary>
    /// .Ctor
    /// </summary>
    /// <param name="package">Package structure.</param>
    /// <param name="license">License.</param>
    internal DataFlowBuilder(
        PackageInfo package,
        GeneratorLicense license)
    {
        this.package = package;
        this.packageBuilder = new PackageBuilder(package);
        this.license = license;
    }

    /// <summary>
    /// Entry point each concrete builder implements to build its pipeline using the helpers below.
    /// </summary>
    internal abstract void BuildDataFlowPipeline();

    /// <summary>
    /// Returns the PackageBuilder created in the constructor, not a new object.
    /// </summary>
    internal PackageBuilder GetConnectionFactory()
    {
        return packageBuilder;
    }

    internal PackageInfo GetPackageInfo()
    {
        return package;
    }

    /// <summary>
    /// Joins output 0 of source to input 0 of target in the main pipe. Attaching and propagating
    /// notifications is what makes the upstream columns appear in the target's virtual input, so
    /// callers read GetVirtualInput only after this call. A second input, as in a join, needs its
    /// own path.
    /// </summary>
    internal static void ConnectComponents(
        PipelineComponentBuilder pipeline,
        IDTSComponentMetaData90 source,
        IDTSComponentMetaData90 target)
    {
        IDTSPath90 path = pipeline.GetMainPipe().PathCollection.New();
        path.AttachPathAndPropagateNotifications(source.OutputCollection[0], target.InputCollection[0]);
    }

    /// <summary>
    /// Builds the tail of the flow for one table after the given upstream component and returns the
    /// last component added. In Lookup mode it chains extra destinations for GUID attributes and
    /// dimension references. It then ends with an OLE DB command component whose SqlCommand is the
    /// table name literal and whose AccessMode is 3 for Lookup and 0 otherwise.
    /// </summary>
    internal IDTSComponentMetaData90 CreateTableFlow(PipelineComponentBuilder pipeline, TableInfo table, IDTSComponentMetaData90 component, LoadMode mode)
    {
        log.Debug("AddLookupWithOleDbCommandSource method. Table name: " + table.Name);

        // Views, and tables not tied to a transformation, first get a CreateTableSource step. The
        // component it returns becomes the new upstream.
        if (table.IsView || !GetPackageInfo().TableAssociatedWithTransformation(table.Name))
        {
            component = CreateTableSource(pipeline, table, component);
        }

        // Each AddDestComponentForRegistrator call returns the new component, which becomes the
        // upstream for the next. The result is a chain in attribute order, followed by dimension
        // order.
        if (mode == LoadMode.Lookup)
        {
            // Set Registrator property.
            foreach (AttributeInfo attr in table.Attributes)
            {
                // Only non-key GUID attributes get a destination. A GUID primary key is passed
                // through unchanged.
                if (attr.DbType == SqlDbType.UniqueIdentifier && !attr.IsPrimaryKey)
                {
                    component = AddDestComponentForRegistrator(pipeline, table, attr, component);
                }
            }

            // Set Dimension props.
            foreach (ReferenceInfo rel in table.Dimensions)
            {
                // References without a data member name have no column to feed, so they are
                // skipped.
                if (!string.IsNullOrEmpty(rel.DataMember))
                {
                    component = AddDestComponentForRegistrator(pipeline, table, rel, component);
                }
            }
        }
        
        IDTSComponentMetaData90 target = pipeline.GetMainPipe().ComponentMetaDataCollection.New();
        target.ComponentClassID = "Microsoft.OLEDBCommand.DTSComponent.Partition.90";
        target.ValidateExternalMetadata = true;

        // Instantiate must come before ProvideComponentProperties, and the component properties
        // set below exist only after that call.
        CManagedComponentWrapper wrapper = target.Instantiate();
        wrapper.ProvideComponentProperties();
        target.Name = MakeUniqueName("LookupWithOleDbCommand");
                    
        ConnectionManager cm = CreateDestinationConnection();
        // Both the ID and the converted runtime manager are set, so the component's runtime
        // connection refers to the package's connection manager.
        target.RuntimeConnectionCollection[0].ConnectionManagerID = cm.ID;
        target.RuntimeConnectionCollection[0].ConnectionManager = 
            Microsoft.SqlServer.Dts.Runtime.DtsConvert.ToConnectionManager90(cm);

        wrapper.SetComponentProperty(
            "SqlCommand",
            ScriptBuilder.FormatLiteral(table.Name));

        if (mode == LoadMode.Lookup)
        {
            wrapper.SetComponentProperty("AccessMode", 3);
        }
        else
        {
            wrapper.SetComponentProperty("AccessMode", 0);
        }

        wrapper.SetComponentProperty("DefaultCodePage", false);

        // The path must exist before GetVirtualInput is read, or the virtual input would have no
        // columns.
        ConnectComponents(pipeline, component, target);

        IDTSVirtualInput90 virtualInput = target.InputCollection[0].GetVirtualInput();
        // Every upstream column is first marked ignored, so that ConfigureExternalMetadata can
        // then select only the columns that match table members.
        foreach (IDTSVirtualInputColumn90 virtualColumn in virtualInput.VirtualInputColumnCollection)
        {
            wrapper.SetUsageType(target.InputCollection[0].ID, virtualInput, virtualColumn.LineageID, DTSUsageType.UT_IGNORED);
        }

        ConfigureExternalMetadata(target, wrapper, table, mode);

        return target;
    }

    /// <summary>
    /// Adds an OLE DB destination after the given component. It chooses the TableName text and an
    /// integer output type by the kind of data member. Only the upstream column whose name equals
    /// the data member is kept, read-only. A new output column named data member plus "_SIC" is
    /// added. ConfigureExternalMetadata later looks for exactly that "_SIC" name in Lookup mode.
    /// </summary>
    private IDTSComponentMetaData90 AddDestComponentForRegistrator(
        PipelineComponentBuilder pipeline,
        TableInfo table,
        DataMemberInfo dataMember,
        IDTSComponentMetaData90 component)
    {
        IDTSComponentMetaData90 destination = pipeline.GetMainPipe().ComponentMetaDataCollection.New();
        destination.ValidateExternalMetadata = true;
        destination.ComponentClassID = "Microsoft.OLEDBDestination.90";

        CManagedComponentWrapper wrapper = destination.Instantiate();
        wrapper.ProvideComponentProperties();

        destination.Name = string.Format("Set Id of {0} (Key.[Registrator] = 0)", dataMember.DataMember);

        ConnectionManager cm = CreateDestinationConnection();

        destination.RuntimeConnectionCollection[0].ConnectionManagerID = cm.ID;
        destination.RuntimeConnectionCollection[0].ConnectionManager =
            Microsoft.SqlServer.Dts.Runtime.DtsConvert.ToConnectionManager90(cm);

        string strCol;

        TableInfo outDim = null;

        // DT_I4 unless a reference is found, in which case the referenced dimension's key width
        // decides.
        RuntimeWrapper.DataType outputColType = RuntimeWrapper.DataType.DT_I4;
        // A registrator attribute and the fallback branch produce the same text; only a reference
        // builds a subquery.
        if (dataMember is AttributeInfo && ((AttributeInfo)dataMember).IsRegistrator)
        {
            // AttributeInfo.
            strCol = "Key.[Registrator]";
        }
        else if (dataMember is ReferenceInfo)
        {
            // Set Dimension.Attr.
            outDim = GetPackageInfo().FindDimension(((ReferenceInfo)dataMember).TypeName);

            // The Analysis Services Utils helper turns the dimension name into one that is
            // syntactically valid as an object name.
            string dimensionName = Microsoft.AnalysisServices.Utils.GetSyntacticallyValidName(
                outDim.Name,
                typeof(string));

            // Example: a dimension with KeyWidth 2 gives DT_I2 for the "_SIC" column and for the
            // column alias below.
            outputColType = GetKeyDataType(outDim);

            string keyName = outDim.KeyAttribute().Name;

            // Wraps the key name and dimension name in fixed text from StringResolver to form a
            // subquery condition over the key column.
            strCol = "Source.[" + keyName
            + "] IN ( SELECT TOP 1 _RL.[" + keyName
            + StringResolver.LookupText(1482854530)
            + dimensionName + StringResolver.LookupText(1482854587);
        }
        else
        {
            strCol = "Key.[Registrator]";
        }

        wrapper.SetComponentProperty(
            "TableName",
            strCol);

        // Template whose !DataMember token is replaced by the enum name of outputColType. For
        // example, DT_I4 yields "[Id].[DT_I4] AS [DataMember]".
        string spropCols = "[DirectOutput],[Id].[!DataMember] AS [DataMember], 'OLEDB_DEST' AS [StorageMode] "
            + "FROM Source INNER JOIN Key ON Source.Type = Key.Type";
        spropCols = spropCols.Replace("!DataMember", outputColType.ToString());

        // AliasColumns.
        wrapper.SetComponentProperty("AliasColumns", spropCols);

        ConnectComponents(pipeline, component, destination);

        IDTSVirtualInput90 virtualInput = destination.InputCollection[0].GetVirtualInput();
        // Rows that fail on this output are ignored rather than failing the component.
        destination.OutputCollection[0].ErrorRowDisposition = DTSRowDisposition.RD_IgnoreFailure;
        foreach (IDTSVirtualInputColumn90 virtualColumn in virtualInput.VirtualInputColumnCollection)
        {
            // Exact, case-sensitive match, unlike the Find helpers. If no upstream column has this
            // name, no "_SIC" output column is created.
            if (virtualColumn.Name == dataMember.DataMember)
            {
                IDTSInputColumn90 inputColumn = wrapper.SetUsageType(destination.InputCollection[0].ID, virtualInput, virtualColumn.LineageID, DTSUsageType.UT_READONLY);
                wrapper.SetInputColumnProperty(
                    destination.InputCollection[0].ID,
                    inputColumn.ID,
                    StringResolver.LookupText(1482854938),
                    StringResolver.LookupText(1482854966));

                IDTSOutputColumn90 outputColumn = destination.OutputCollection[0].OutputColumnCollection.New();

                outputColumn.Name = dataMember.DataMember + "_SIC";

                IDTSCustomProperty90 property = outputColumn.CustomPropertyCollection.New();
                property.Name = "MergeJoinLeftInputCol";
                property.Value = "_SIC";

                // Length, precision, scale and code page are all 0, which fits the integer types
                // chosen above.
                outputColumn.SetDataTypeProperties(outputColType, 0, 0, 0, 0);
                outputColumn.TruncationRowDisposition = DTSRowDisposition.RD_IgnoreFailure;
            }
            else
            {
                wrapper.SetUsageType(destination.InputCollection[0].ID, virtualInput, virtualColumn.LineageID, DTSUsageType.UT_IGNORED);
            }
        }

        return destination;
    }

    /// <summary>
    /// Maps KeyWidth 1 to DT_UI1 and 2 to DT_I2. Every other width, including 0, 4 and 8, maps to
    /// DT_I4.
    /// </summary>
    internal static RuntimeWrapper.DataType GetKeyDataType(TableInfo table)
    {
        if (table.KeyWidth == 1)
        {
            return RuntimeWrapper.DataType.DT_UI1;
        }
        if (table.KeyWidth == 2)
        {
            return RuntimeWrapper.DataType.DT_I2;
        }
        return RuntimeWrapper.DataType.DT_I4;
    }

    /// <summary>
    /// For each table data member, finds the upstream column by name, marks it read-only and
    /// creates external metadata for it. In Lookup mode the name searched for a GUID member carries
    /// "_SIC". Members with no matching virtual column are skipped silently. In Source mode a GUID
    /// member gets two external columns: "&lt;name&gt;_SIC" as DT_GUID mapped to the input column,
    /// and a plain-named one that is not mapped to any input column.
    /// </summary>
    internal static void ConfigureExternalMetadata(IDTSComponentMetaData90 target, CManagedComponentWrapper wrapper, TableInfo table, LoadMode mode)
    {
        DataMemberInfo[] members = table.GetAllDataMembers();

        IDTSVirtualInput90 virtualInput = target.InputCollection[0].GetVirtualInput();

        foreach (DataMemberInfo dataMember in members)
        {
            string colName = dataMember.DataMember;

            // AsAttribute is called on every member, references included, so each member must
            // supply attribute type data.
            bool isGuid = dataMember.AsAttribute().DbType == SqlDbType.UniqueIdentifier;

            if (isGuid && mode == LoadMode.Lookup)
            {
                // Matches the output column added by AddDestComponentForRegistrator for this
                // member.
                colName += "_SIC";
            }

            IDTSVirtualInputColumn90 virtCol = FindVirtualInputColumn(virtualInput, colName);
            
            if (virtCol != null)
            {
                wrapper.SetUsageType(target.InputCollection[0].ID, virtualInput, virtCol.LineageID, DTSUsageType.UT_READONLY);

                // Case-insensitive lookup; the column exists here because SetUsageType just
                // selected it.
                IDTSInputColumn90 inputCol = FindInputColumn(target.InputCollection[0], colName);

                IDTSExternalMetadataColumn90 metadataColumn = target.InputCollection[0].ExternalMetadataColumnCollection.New();

                AttributeInfo attr = dataMember.AsAttribute();

                if (mode == LoadMode.Source && isGuid)
                {
                    inputCol.ExternalMetadataColumnID = metadataColumn.ID;
                    metadataColumn.Name = dataMember.Name + "_SIC";
                    metadataColumn.DataType = RuntimeWrapper.DataType.DT_GUID;
                    // Only the first column was given to inputCol, so this second column is
                    // reached by name alone.
                    metadataColumn = target.InputCollection[0].ExternalMetadataColumnCollection.New();
                    metadataColumn.Name = dataMember.Name;

                    // A primary key takes the table's own key width type; other GUID members
                    // default to DT_I4.
                    if (dataMember is AttributeInfo && ((AttributeInfo)dataMember).IsPrimaryKey && table != null)
                    {
                        metadataColumn.DataType = GetKeyDataType(table);
                    }
                    else
                    {
                        metadataColumn.DataType = RuntimeWrapper.DataType.DT_I4;
                    }
                }
                else
                {
                    inputCol.ExternalMetadataColumnID = metadataColumn.ID;
                    metadataColumn.Name = dataMember.Name;

                    if (isGuid && mode == LoadMode.Lookup)
                    {
                        if (dataMember is ReferenceInfo)
                        {
                            // Uses the referenced dimension's KeyWidth, which matches the type
                            // AddDestComponentForRegistrator gave the "_SIC" column.
                            metadataColumn.DataType = GetKeyDataType(((ReferenceInfo)dataMember).Dimension);
                        }
                        else
                        {
                            metadataColumn.DataType = RuntimeWrapper.DataType.DT_I4;
                        }
                    }
                    else
                    {
                        metadataColumn.DataType = attr.DTSDataType;
                    }

                    // Size data comes from the attribute, but the code page is copied from the
                    // actual input column.
                    metadataColumn.Precision = attr.Precision;
                    metadataColumn.Scale = attr.Scale;
                    metadataColumn.Length = attr.Length;
                    metadataColumn.CodePage = inputCol.CodePage;
                }
            }
        }
    }

    /// <summary>
    /// Case-insensitive linear search that returns the first match, or null when no column has the
    /// name.
    /// </summary>
    internal static IDTSInputColumn90 FindInputColumn(IDTSInput90 input, string name)
    {
        IDTSInputColumn90 foundColumn = null;

        foreach (IDTSInputColumn90 curInputColumn in input.InputColumnCollection)
        {
            if (string.Compare(curInputColumn.Name, name, true) == 0)
            {
                foundColumn = curInputColumn;
                break;
            }
        }

        return foundColumn;
    }

    /// <summary>
    /// Same search over output columns, but a missing name throws an Exception naming the column
    /// instead of returning null.
    /// </summary>
    internal static IDTSOutputColumn90 GetOutputColumn(IDTSOutput90 output, string name)
    {
        IDTSOutputColumn90 foundColumn = null;

        foreach (IDTSOutputColumn90 outputColumn in output.OutputColumnCollection)
        {
            if (string.Compare(outputColumn.Name, name, true) == 0)
            {
                foundColumn = outputColumn;
                break;
            }
        }

        if (foundColumn == null)
        {
            throw new Exception(string.Format("Can not find {0}", name));
        }

        return foundColumn;
    }

    /// <summary>
    /// Case-insensitive, first match, null when absent. ConfigureExternalMetadata and
    /// CreateTableSource skip null results, while the pivot row key result is used directly.
    /// </summary>
    internal static IDTSVirtualInputColumn90 FindVirtualInputColumn(IDTSVirtualInput90 input, string name)
    {
        IDTSVirtualInputColumn90 foundColumn = null;

        foreach (IDTSVirtualInputColumn90 virtualInputColumn in input.VirtualInputColumnCollection)
        {
            if (string.Compare(virtualInputColumn.Name, name, true) == 0)
            {
                foundColumn = virtualInputColumn;
                break;
            }
        }

        return foundColumn;
    }

    /// <summary>
    /// OLE DB connection for the package's destination connection string, obtained through the
    /// shared PackageBuilder.
    /// </summary>
    internal ConnectionManager CreateDestinationConnection()
    {
        return GetConnectionFactory().GetOrAddConnection(GetPackageInfo().GetDestConnectionString(), "OLEDB");
    }

    /// <summary>
    /// Adds a named Execute SQL task to the sequence, using an OLE DB connection for the given
    /// string and the SQL as direct input. It adds no precedence constraint; callers link it.
    /// </summary>
    internal Executable AddSqlTask(SequenceNode sequence, string name, string connectionString, string sql)
    {
        log.Debug("Creating execute SQL task");

        TaskHost sqlTask = 
            (TaskHost)sequence.GetSequence().Executables.Add("Microsoft.ExecuteSQLTask");

        sqlTask.Name = name;

        // An as-cast, so a host whose inner object is not an Execute SQL task gives null here.
        IDTSExecuteSQL executeSql = sqlTask.InnerObject as IDTSExecuteSQL;

        executeSql.Connection = GetConnectionFactory().GetOrAddConnection(
            connectionString, "OLEDB").ID;

        executeSql.SqlStatementSourceType = SqlStatementSourceType.DirectInput;
        executeSql.SqlStatementSource = sql;
        return sqlTask;
    }

    /// <summary>
    /// Adds an executable by a fixed moniker and casts it; a result that is not a ForEachLoop
    /// becomes null before Name is set.
    /// </summary>
    internal ForEachLoop AddForEachLoop(SequenceNode sequence, string name)
    {
        log.Debug(StringResolver.LookupText(1482855770));

        ForEachLoop loop =
            sequence.GetSequence().Executables.Add(StringResolver.LookupText(1482855794)) as ForEachLoop;

        loop.Name = name;
        return loop;
    }

    /// <summary>
    /// Shortcut that links source to target on success through AddPrecedenceConstraint.
    /// </summary>
    internal void AddSuccessConstraint(
        SequenceNode sequence,
        Executable source,
        Executable target)
    {
        this.AddPrecedenceConstraint(sequence, source, target, DTSExecResult.Success);
    }

    /// <summary>
    /// Adds a constraint only when no existing one already has the same source, target and result
    /// value, so repeated calls do not duplicate links. The same pair with a different result value
    /// still gets a second constraint.
    /// </summary>
    internal void AddPrecedenceConstraint(
        SequenceNode sequence, 
        Executable source, 
        Executable target, 
        DTSExecResult executionResult)
    {
        foreach (PrecedenceConstraint constraint in sequence.GetSequence().PrecedenceConstraints)
        {
            // Compares the executables by reference, not by name.
            if (constraint.ConstrainedExecutable == (DtsObject)target
                && constraint.PrecedenceExecutable == (DtsObject)source
                && executionResult == constraint.Value) 
            {
                return;
            }
        }

        PrecedenceConstraint pct =
            sequence.GetSequence().PrecedenceConstraints.Add(source, target);
        pct.Value = executionResult;
    }

    /// <summary>
    /// Builds the component for a source description by its kind and returns null for any other
    /// kind. Join and pivot call back into this method for their inputs, so nested sources are
    /// built depth-first.
    /// </summary>
    internal IDTSComponentMetaData90 CreateSourceComponent(PipelineComponentBuilder pipeline, SourceElementInfo source)
    {
        log.Debug(StringResolver.LookupText(1482855786));

        if (source is CommandInfo)
        {
            return CreateCommandSource(pipeline, (CommandInfo)source, false);
        }
        if (source is XMLTableInfo)
        {
            return CreateXmlTableSource(pipeline, (XMLTableInfo)source);
        }
        if (source is JoinInfo)
        {
            return CreateJoinComponent(pipeline, (JoinInfo)source);
        }
        if (source is PivotInfo)
        {
            return CreatePivotComponent(pipeline, (PivotInfo)source);
        }
        return null;
    }

    /// <summary>
    /// With createProperty true, the custom property is added by name first so the wrapper call has
    /// a property to set. With false, the component must already define it.
    /// </summary>
    internal void SetOutputColumnProperty(
        CManagedComponentWrapper wrapper,
        IDTSOutput90 output,
        IDTSOutputColumn90 column,
        string propertyName,
        object value,
        bool createProperty)
    {
        if (createProperty)
        {
            IDTSCustomProperty90 property = column.CustomPropertyCollection.New();
            property.Name = propertyName;
        }

        wrapper.SetOutputColumnProperty(output.ID, column.ID, propertyName, value);
    }

    /// <summary>
    /// Input-column counterpart of SetOutputColumnProperty, with the same createProperty rule.
    /// </summary>
    internal void SetInputColumnProperty(
        CManagedComponentWrapper wrapper,
        IDTSInput90 input,
        IDTSInputColumn90 column,
        string propertyName,
        object value,
        bool createProperty)
    {
        if (createProperty)
        {
            IDTSCustomProperty90 property = column.CustomPropertyCollection.New();
            property.Name = propertyName;
        }

        wrapper.SetInputColumnProperty(input.ID, column.ID, propertyName, value);
    }

    /// <summary>
    /// Builds the pivot's upstream source recursively and connects it. It marks every upstream
    /// column read-only and sets a pivot usage on each. After a metadata refresh it adds one
    /// row-key output column and one output column per PivotColumnInfo, which carries the value
    /// column's type.
    /// </summary>
    internal IDTSComponentMetaData90 CreatePivotComponent(PipelineComponentBuilder pipeline, PivotInfo pivot)
    {
        log.Debug(StringResolver.LookupText(1482855681));

        IDTSComponentMetaData90 target = pipeline.GetMainPipe().ComponentMetaDataCollection.New();
        target.ComponentClassID = StringResolver.LookupText(1482855740);
        target.ValidateExternalMetadata = false;

        CManagedComponentWrapper wrapper = target.Instantiate();
        wrapper.ProvideComponentProperties();
        target.Name = MakeUniqueName(StringResolver.LookupText(1482855899));

        IDTSComponentMetaData90 source = CreateSourceComponent(pipeline, pivot.Source.Source);
        ConnectComponents(pipeline, source, target);

        IDTSInput90 input = target.InputCollection[0];
        // Stays null if no upstream column matches ValueMember, and is then used for every pivot
        // column below.
        IDTSInputColumn90 valueColumn = null;
        IDTSVirtualInput90 virtualInput = target.InputCollection[0].GetVirtualInput();

        foreach (IDTSVirtualInputColumn90 virtualColumn in virtualInput.VirtualInputColumnCollection)
        {
            IDTSInputColumn90 inputColumn = wrapper.SetUsageType(target.InputCollection[0].ID, virtualInput, virtualColumn.LineageID, DTSUsageType.UT_READONLY);

            // Usage is 1 for the row key, 2 for the column key, 3 for the value and 0 for
            // pass-through, compared case-insensitively. The first matching test wins, so if
            // RowKey equals ColumnKey the column gets 1.
            int pivotUsage = 0;
            if (string.Compare(inputColumn.Name, pivot.RowKey, true) == 0)
            {
                pivotUsage = 1;
            }
            else if (string.Compare(inputColumn.Name, pivot.ColumnKey, true) == 0)
            {
                pivotUsage = 2;
            }
            else if (string.Compare(inputColumn.Name, pivot.ValueMember, true) == 0)
            {
                pivotUsage = 3;
                valueColumn = inputColumn;
            }

            // createProperty is false because this property already exists after
            // ProvideComponentProperties.
            SetInputColumnProperty(wrapper, input, inputColumn, StringResolver.LookupText(1482855920), pivotUsage, false);
            inputColumn.ErrorRowDisposition = DTSRowDisposition.RD_IgnoreFailure;
        }

        // Refreshes the component's metadata from the configured input before the output columns
        // are added by hand.
        wrapper.AcquireConnections(null);
        wrapper.ReinitializeMetaData();
        wrapper.ReleaseConnections();

        IDTSOutput90 output = target.OutputCollection[0];
        // The row-key column must exist upstream; its lineage ID and type are copied to the new
        // output column.
        IDTSVirtualInputColumn90 rowKeyColumn = FindVirtualInputColumn(virtualInput, pivot.RowKey);
        // The output is marked sorted, with the row key as sort position 1.
        output.IsSorted = true;

        IDTSOutputColumn90 rowKeyOutput = output.OutputColumnCollection.New();
        rowKeyOutput.Name = pivot.RowKey;

        IDTSCustomProperty90 property = rowKeyOutput.CustomPropertyCollection.New();
        property.Name = StringResolver.LookupText(1482855905);
        // The row-key column gets null for the first property and the row-key lineage ID for the
        // second. Each pivot column gets its key value and the value column's lineage ID.
        wrapper.SetOutputColumnProperty(output.ID, rowKeyOutput.ID, property.Name, null);

        property = rowKeyOutput.CustomPropertyCollection.New();
        property.Name = StringResolver.LookupText(1482855829);
        wrapper.SetOutputColumnProperty(output.ID, rowKeyOutput.ID, property.Name, rowKeyColumn.LineageID);

        rowKeyOutput.SetDataTypeProperties(rowKeyColumn.DataType, rowKeyColumn.Length, rowKeyColumn.Precision, rowKeyColumn.Scale, rowKeyColumn.CodePage);
        rowKeyOutput.SortKeyPosition = 1;

        // With no Columns, only the row-key output column is created.
        if (pivot.Columns != null)
        {
            foreach (PivotColumnInfo column in pivot.Columns)
            {
                IDTSOutputColumn90 columnOutput = output.OutputColumnCollection.New();
                columnOutput.Name = column.Name;

                IDTSCustomProperty90 columnProperty = columnOutput.CustomPropertyCollection.New();
                columnProperty.Name = StringResolver.LookupText(1482855905);
                wrapper.SetOutputColumnProperty(output.ID, columnOutput.ID, columnProperty.Name, column.KeyValue);

                columnProperty = columnOutput.CustomPropertyCollection.New();
                columnProperty.Name = StringResolver.LookupText(1482855829);
                wrapper.SetOutputColumnProperty(output.ID, columnOutput.ID, columnProperty.Name, valueColumn.LineageID);

                columnOutput.SetDataTypeProperties(valueColumn.DataType, valueColumn.Length, valueColumn.Precision, valueColumn.Scale, valueColumn.CodePage);
                columnOutput.ErrorRowDisposition = DTSRowDisposition.RD_IgnoreFailure;
            }
        }

        wrapper.ReleaseConnections();
        return target;
    }

    /// <summary>
    /// Builds left and right upstream sources recursively and attaches them to inputs 0 and 1.
    /// After a metadata refresh it maps both inputs, sets one property to 1 and sets a join type
    /// code of 0, 1 or 2 by which of three texts matches JoinType. Any other text leaves the
    /// component's default. The output is marked sorted.
    /// </summary>
    internal IDTSComponentMetaData90 CreateJoinComponent(PipelineComponentBuilder pipeline, JoinInfo join)
    {
        log.Debug(StringResolver.LookupText(1482855816));

        IDTSComponentMetaData90 target = pipeline.GetMainPipe().ComponentMetaDataCollection.New();
        target.ComponentClassID = StringResolver.LookupText(1482855846);
        target.ValidateExternalMetadata = false;

        CManagedComponentWrapper wrapper = target.Instantiate();
        wrapper.ProvideComponentProperties();
        target.Name = MakeUniqueName(StringResolver.LookupText(1482855489));

        IDTSComponentMetaData90 left = CreateSourceComponent(pipeline, join.Left.Source);
        IDTSPath90 leftPath = pipeline.GetMainPipe().PathCollection.New();
        leftPath.AttachPathAndPropagateNotifications(left.OutputCollection[0], target.InputCollection[0]);

        IDTSComponentMetaData90 right = CreateSourceComponent(pipeline, join.Right.Source);
        IDTSPath90 rightPath = pipeline.GetMainPipe().PathCollection.New();
        rightPath.AttachPathAndPropagateNotifications(right.OutputCollection[0], target.InputCollection[1]);

        wrapper.AcquireConnections(null);
        wrapper.ReinitializeMetaData();
        wrapper.ReleaseConnections();

        // Input 0 is mapped first; only its columns are turned into output columns.
        MapJoinInputColumns(wrapper, target, 0);
        MapJoinInputColumns(wrapper, target, 1);

        wrapper.SetComponentProperty(StringResolver.LookupText(1482855522), 1);

        string joinType = join.JoinType;
        if (joinType == StringResolver.LookupText(1482855446))
        {
            wrapper.SetComponentProperty(StringResolver.LookupText(1482855458), 0);
        }
        else if (joinType == StringResolver.LookupText(1482855430))
        {
            wrapper.SetComponentProperty(StringResolver.LookupText(1482855458), 1);
        }
        else if (joinType == StringResolver.LookupText(1482855478))
        {
            wrapper.SetComponentProperty(StringResolver.LookupText(1482855458), 2);
        }

        target.OutputCollection[0].IsSorted = true;
        return target;
    }

    /// <summary>
    /// For each upstream column of the given input: a column not yet selected is selected
    /// read-only. On input 1, an already present column is reselected unless it has one fixed name.
    /// On input 0, an already present column gets a same-named output column and is itself renamed
    /// uniquely. That output column is linked to the input column ID through a custom property and
    /// copies its type.
    /// </summary>
    private void MapJoinInputColumns(CManagedComponentWrapper wrapper, IDTSComponentMetaData90 component, int inputIndex)
    {
        IDTSInput90 input = component.InputCollection[inputIndex];
        IDTSVirtualInput90 virtualInput = input.GetVirtualInput();
        IDTSOutput90 output = component.OutputCollection[0];

        foreach (IDTSVirtualInputColumn90 virtualColumn in virtualInput.VirtualInputColumnCollection)
        {
            IDTSInputColumn90 inputColumn = FindInputColumn(input, virtualColumn.Name);

            if (inputColumn == null)
            {
                wrapper.SetUsageType(input.ID, virtualInput, virtualColumn.LineageID, DTSUsageType.UT_READONLY);
            }
            else if (inputIndex == 1)
            {
                if (inputColumn.Name != StringResolver.LookupText(1482855469))
                {
                    wrapper.SetUsageType(input.ID, virtualInput, virtualColumn.LineageID, DTSUsageType.UT_READONLY);
                }
            }
            else
            {
                IDTSOutputColumn90 outputColumn = output.OutputColumnCollection.New();
                outputColumn.Name = inputColumn.Name;
                // The output keeps the original name while the input column takes a counter-based
                // name, so the two no longer share a name.
                inputColumn.Name = MakeUniqueName(inputColumn.Name);

                IDTSCustomProperty90 property = outputColumn.CustomPropertyCollection.New();
                property.Name = StringResolver.LookupText(1482855646);
                wrapper.SetOutputColumnProperty(output.ID, outputColumn.ID, property.Name, inputColumn.ID);

                outputColumn.SetDataTypeProperties(inputColumn.DataType, inputColumn.Length, inputColumn.Precision, inputColumn.Scale, inputColumn.CodePage);
            }
        }
    }

    /// <summary>
    /// Serializes the table to XML in the package code page and stores it in a new package
    /// variable. It creates a source that reads from that variable, with AccessMode 2 and a
    /// property holding a fixed prefix plus the variable name. After the metadata refresh, each
    /// external column's type and name are copied onto the same-named output column.
    /// </summary>
    internal IDTSComponentMetaData90 CreateXmlTableSource(PipelineComponentBuilder pipeline, XMLTableInfo table)
    {
        log.Debug(StringResolver.LookupText(1482855666));

        string variableName = MakeUniqueName(StringResolver.LookupText(1482855657));
        string xmlData = table.ToXmlString(GetPackageInfo().CodePage);
        GetConnectionFactory().AddVariable(variableName, false, xmlData);

        IDTSComponentMetaData90 target = pipeline.GetMainPipe().ComponentMetaDataCollection.New();
        target.ComponentClassID = StringResolver.LookupText(1482855576);
        target.ValidateExternalMetadata = true;

        CManagedComponentWrapper wrapper = target.Instantiate();
        wrapper.SetComponentProperty(StringResolver.LookupText(1482855589), StringResolver.LookupText(1482856257));
        wrapper.ProvideComponentProperties();
        target.Name = MakeUniqueName(StringResolver.LookupText(1482856446));

        wrapper.SetComponentProperty("AccessMode", 2);
        wrapper.SetComponentProperty(StringResolver.LookupText(1482856431), StringResolver.LookupText(1482856321) + variableName);
        wrapper.SetComponentProperty(StringResolver.LookupText(1482856370), true);

        wrapper.AcquireConnections(null);
        wrapper.ReinitializeMetaData();
        wrapper.ReleaseConnections();

        IDTSOutput90 output = target.OutputCollection[0];
        // Non-key columns are numbered from 2 in collection order. For example, with columns A,
        // Key and B and table.Key "Key", the positions are A=2, Key=1 and B=3.
        int sortPosition = 2;

        foreach (IDTSExternalMetadataColumn90 externalColumn in output.ExternalMetadataColumnCollection)
        {
            IDTSOutputColumn90 outputColumn = GetOutputColumn(output, externalColumn.Name);
            outputColumn.SetDataTypeProperties(externalColumn.DataType, externalColumn.Length, externalColumn.Precision, externalColumn.Scale, externalColumn.CodePage);
            outputColumn.ExternalMetadataColumnID = externalColumn.ID;
            outputColumn.Name = externalColumn.Name;

            // Case-sensitive comparison. If no column equals Key, the output stays unsorted and
            // the positions start at 2.
            if (string.Compare(table.Key, outputColumn.Name) == 0)
            {
                outputColumn.SortKeyPosition = 1;
                output.IsSorted = true;
            }
            else
            {
                outputColumn.SortKeyPosition = sortPosition++;
            }
        }

        wrapper.ReleaseConnections();
        return target;
    }

    /// <summary>
    /// Collects settings in a PackageContext, then applies them to a new source component. In query
    /// mode, a non-empty Key is appended to the SQL after fixed text, unless the upper-cased
    /// command already contains a certain text. In table mode, the command text goes to a different
    /// property with AccessMode 3. A column equal to Key becomes sort position 1.
    /// </summary>
    internal IDTSComponentMetaData90 CreateCommandSource(PipelineComponentBuilder pipeline, CommandInfo command, bool tableMode)
    {
        log.Debug(StringResolver.LookupText(1482856356) + command.ToString());

        PackageContext context = new PackageContext();

        if (!tableMode)
        {
            string sql = !string.IsNullOrEmpty(command.Key)
                && !command.CommandText.ToUpper().Contains(StringResolver.LookupText(1482856006))
                ? command.CommandText + StringResolver.LookupText(1482856054) + command.Key
                : command.CommandText;

            // Only under an evaluation license, and only for SQL that starts with a given prefix
            // (ignoring case) and lacks a given text, is the statement rewritten.
            if (license.IsEvaluation()
                && sql.StartsWith(StringResolver.LookupText(1482856039), StringComparison.CurrentCultureIgnoreCase)
                && !sql.Contains(StringResolver.LookupText(1482855953)))
            {
                // Keeps everything after the first seven characters and puts fixed text in front
                // of it.
                context.SetProperty("TableName", StringResolver.LookupText(1482855967) + sql.Substring(7));
            }
            else
            {
                context.SetProperty("TableName", sql);
            }

            context.SetProperty("AccessMode", 2);
        }
        else
        {
            context.SetProperty(StringResolver.LookupText(1482855988), command.CommandText);
            context.SetProperty("AccessMode", 3);
        }

        context.SetConnectionManager(GetConnectionFactory().GetOrAddConnection(command.ConnectionString, "OLEDB"));

        IDTSComponentMetaData90 target = pipeline.GetMainPipe().ComponentMetaDataCollection.New();
        target.ComponentClassID = StringResolver.LookupText(1482855981);
        target.ValidateExternalMetadata = false;

        CManagedComponentWrapper wrapper = target.Instantiate();
        wrapper.ProvideComponentProperties();
        target.Name = MakeUniqueName(StringResolver.LookupText(1482856140));

        target.RuntimeConnectionCollection[0].ConnectionManagerID = context.GetConnectionManager().ID;
        target.RuntimeConnectionCollection[0].ConnectionManager =
            Microsoft.SqlServer.Dts.Runtime.DtsConvert.ToConnectionManager90(context.GetConnectionManager());

        // Applied after ProvideComponentProperties, which is what creates the properties being
        // set.
        context.ApplyProperties(wrapper);

        // A failed AcquireConnections is logged and rethrown. A failed ReinitializeMetaData also
        // releases the connections before rethrowing.
        try
        {
            wrapper.AcquireConnections(null);
        }
        catch
        {
            log.Debug(StringResolver.LookupText(1482856169));
            throw;
        }

        try
        {
            wrapper.ReinitializeMetaData();
        }
        catch
        {
            log.Debug(StringResolver.LookupText(1482856794) + command.CommandText);
            wrapper.ReleaseConnections();
            throw;
        }

        wrapper.ReleaseConnections();

        // Exact, case-sensitive match. A null or unmatched Key leaves the output unsorted.
        foreach (IDTSOutputColumn90 outputColumn in target.OutputCollection[0].OutputColumnCollection)
        {
            if (outputColumn.Name == command.Key)
            {
                target.OutputCollection[0].IsSorted = true;
                outputColumn.SortKeyPosition = 1;
            }
        }

        return target;
    }

    /// <summary>
    /// Formats the name with the current counter and then increments it, so the first call on an
    /// instance uses 1 and the next uses 2.
    /// </summary>
    internal string MakeUniqueName(string name)
    {
        return string.Format(StringResolver.LookupText(1482856721), name, componentCount++);
    }

    /// <summary>
    /// Adds a component after the upstream one. For each table member with a matching upstream
    /// column, it selects that column read-only and prefixes its name with the target name. It adds
    /// an output column named after the member, set to fail the component on error or truncation,
    /// and sets two custom properties: one flag to false and one to the input lineage ID. Members
    /// with no upstream column are skipped.
    /// </summary>
    internal virtual IDTSComponentMetaData90 CreateTableSource(PipelineComponentBuilder pipeline, TableInfo table, IDTSComponentMetaData90 component)
    {
        log.Debug(StringResolver.LookupText(1482856707) + table.Name);

        IDTSComponentMetaData90 target = pipeline.GetMainPipe().ComponentMetaDataCollection.New();
        target.ComponentClassID = StringResolver.LookupText(1482856767);

        CManagedComponentWrapper wrapper = target.Instantiate();
        wrapper.ProvideComponentProperties();
        target.Name = MakeUniqueName(StringResolver.LookupText(1482856924));

        ConnectComponents(pipeline, component, target);

        IDTSVirtualInput90 virtualInput = target.InputCollection[0].GetVirtualInput();

        foreach (DataMemberInfo dataMember in table.GetAllDataMembers())
        {
            IDTSVirtualInputColumn90 virtualColumn = FindVirtualInputColumn(virtualInput, dataMember.DataMember);
            if (virtualColumn == null)
            {
                continue;
            }

            IDTSInputColumn90 inputColumn = wrapper.SetUsageType(target.InputCollection[0].ID, virtualInput, virtualColumn.LineageID, DTSUsageType.UT_READONLY);
            inputColumn.Name = target.Name + StringResolver.LookupText(1482856909) + inputColumn.Name;

            IDTSOutputColumn90 outputColumn = target.OutputCollection[0].OutputColumnCollection.New();
            outputColumn.Name = dataMember.DataMember;
            outputColumn.ErrorOrTruncationOperation = StringResolver.LookupText(1482856924);
            outputColumn.ErrorRowDisposition = DTSRowDisposition.RD_FailComponent;
            outputColumn.TruncationRowDisposition = DTSRowDisposition.RD_FailComponent;

            AttributeInfo attr = dataMember.AsAttribute();
            // Only DT_STR columns take the package code page; every other type uses 0.
            int codePage = 0;
            if (attr.DTSDataType == RuntimeWrapper.DataType.DT_STR)
            {
                codePage = package.CodePage;
            }

            // Length is capped at 8000. For example, an attribute length of 10000 becomes 8000,
            // while 255 stays 255.
            outputColumn.SetDataTypeProperties(
                attr.DTSDataType,
                attr.Length > 8000 ? 8000 : attr.Length,
                attr.Precision,
                attr.Scale,
                codePage);

            IDTSCustomProperty90 lineageProperty = outputColumn.CustomPropertyCollection.New();
            lineageProperty.Name = StringResolver.LookupText(1482856953);

            IDTSCustomProperty90 flagProperty = outputColumn.CustomPropertyCollection.New();
            flagProperty.Name = StringResolver.LookupText(1482856862);

            wrapper.SetOutputColumnProperty(target.OutputCollection[0].ID, outputColumn.ID, flagProperty.Name, false);
            wrapper.SetOutputColumnProperty(target.OutputCollection[0].ID, outputColumn.ID, lineageProperty.Name, inputColumn.LineageID);
        }

        return target;
    }

    /// <summary>
    /// Adds a string variable, then runs the script found by a fixed name, with a placeholder
    /// replaced by the destination Analysis Services database name, in an Execute SQL task after
    /// previous. A single-row result is bound into a variable, and an Analysis Services DDL task
    /// then runs the DDL read from that variable. The DDL task is returned for further chaining. A
    /// missing script throws, because FindScript's result is used directly.
    /// </summary>
    internal Executable AddDeployTasks(SequenceNode sequence, Executable previous)
    {
        GetConnectionFactory().AddVariable(StringResolver.LookupText(1482856846), false, StringResolver.LookupText(1482856874));

        CommandInfo command = (CommandInfo)GetPackageInfo().FindScript(StringResolver.LookupText(1482856535)).Source.Source;

        Executable sqlTask = AddSqlTask(
            sequence,
            StringResolver.LookupText(1482856535),
            command.ConnectionString,
            command.CommandText.Replace(StringResolver.LookupText(1482856552), GetPackageInfo().DestSsasDatabaseName));

        AddSuccessConstraint(sequence, previous, sqlTask);

        IDTSExecuteSQL executeSql = ((TaskHost)sqlTask).InnerObject as IDTSExecuteSQL;
        // The single-row result is bound by result name into the variable that the DDL task reads
        // below.
        executeSql.ResultSetType = ResultSetType.ResultSetType_SingleRow;

        IDTSResultBinding binding = executeSql.ResultSetBindings.Add();
        binding.DtsVariableName = StringResolver.LookupText(1482856458);
        binding.ResultName = StringResolver.LookupText(1482856488);

        TaskHost deployTask = (TaskHost)sequence.GetSequence().Executables.Add(StringResolver.LookupText(1482856656));
        deployTask.Name = StringResolver.LookupText(1482857322);

        ASExecuteDDLTask ddlTask = deployTask.InnerObject as ASExecuteDDLTask;
        ddlTask.ConnectionName = GetConnectionFactory().GetOrAddConnection(
            GetPackageInfo().GetSsasConnectionString(GetPackageInfo().DestSsasDatabaseName),
            StringResolver.LookupText(1482857218)).Name;
        ddlTask.SourceType = DDLSourceType.Variable;
        // With a Variable source type, Source holds a variable name. It is the same lookup key as
        // the binding above, so the DDL that runs is the SQL query's result.
        ddlTask.Source = StringResolver.LookupText(1482856458);

        AddSuccessConstraint(sequence, sqlTask, deployTask);
        return deployTask;
    }

    /// <summary>
    /// Chains one Execute SQL task per script whose Phase equals phase: first the package-level
    /// scripts, then each transformation's scripts in order. Each task is linked on success to the
    /// one before it, starting from start. It returns the last task added, or start when no script
    /// matches. A fixed token in each command text is replaced by Environment.NewLine.
    /// </summary>
    protected Executable AddScriptTasks(string phase, SequenceNode sequence, Executable start)
    {
        Executable last = start;

        foreach (ScriptInfo script in GetPackageInfo().Scripts)
        {
            // Exact, case-sensitive phase comparison.
            if (script.Phase != phase)
            {
                continue;
            }

            // A script whose source is not a CommandInfo throws InvalidCastException here.
            CommandInfo command = (CommandInfo)script.Source.Source;
            Executable task = AddSqlTask(
                sequence,
                StringResolver.LookupText(1482857229) + script.Name,
                command.ConnectionString,
                command.CommandText.Replace(StringResolver.LookupText(1482857255), Environment.NewLine));

            AddSuccessConstraint(sequence, last, task);
            last = task;
        }

        foreach (TransformationInfo transformation in GetPackageInfo().Transformations)
        {
            foreach (ScriptInfo script in transformation.Scripts)
            {
                if (script.Phase != phase)
                {
                    continue;
                }

                CommandInfo command = (CommandInfo)script.Source.Source;
                Executable task = AddSqlTask(
                    sequence,
                    StringResolver.LookupText(1482857229) + script.Name,
                    command.ConnectionString,
                    command.CommandText.Replace(StringResolver.LookupText(1482857255), Environment.NewLine));

                AddSuccessConstraint(sequence, last, task);
                last = task;
            }
        }

        return last;
    }
}
