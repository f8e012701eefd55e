/*
 * Generates SSIS control flow and data flows that load fact and dimension tables described by the
 * package metadata. BuildDataFlowPipeline makes a sequence container for each transformation and
 * fills it with either one table-load data flow or a series of SQL tasks. A second pass links the
 * containers with success constraints taken from each transformation's inputs. The protected
 * helpers build a data flow through PipelineComponentBuilder, CreateSourceComponent and
 * CreateTableFlow, or add single pipeline components that are chained onto an upstream component.
 * All of them read the shared PackageInfo and connection factory kept by the DataFlowBuilder base.
 */
using System;
using System.Collections;
using System.Data;

using log4net;

using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using DataType = Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType;

using Welralix.Olap.Schema;
using Welralix.Olap.Licensing;
#pragma warning disable CS0436

    /// <summary>
    /// Derives from DataFlowBuilder, which supplies the package info, the connection factory and
    /// the shared component-wiring helpers used below.
    /// </summary>
    internal class FactPackageBuilder : DataFlowBuilder
    {
        /// <summary>
        /// Passes the package description and the license straight to the base, which holds them
        /// for the build.
        /// </summary>
        internal FactPackageBuilder(PackageInfo pi, GeneratorLicense license) : base(pi, license) {}

        static readonly ILog logger = LogManager.GetLogger(typeof(FactPackageBuilder));

        /// <summary>
        /// Works in two passes so that every container exists before any constraint refers to it. A
        /// transformation can then name an input that appears later in the Transformations array.
        /// </summary>
        internal override void BuildDataFlowPipeline()
        {
            logger.Debug("Begin body generation");

            SequenceNode scMain = new SequenceNode(GetConnectionFactory(), "Fact and dimensions");
            logger.Debug(StringResolver.LookupText(1482873817));

            SequenceNode scFlowTasks = new SequenceNode(GetConnectionFactory(), "Flow Tasks");
            logger.Debug(StringResolver.LookupText(1482873444));

            // Maps each transformation name to its container's Sequence. SortedList.Add throws
            // ArgumentException when two transformations share a name.
            SortedList flowTasks = new SortedList();

            foreach (TransformationInfo transformation in GetPackageInfo().Transformations)
            {
                // Each container is nested in the "Flow Tasks" sequence, so precedence constraints
                // between containers are added to that sequence.
                SequenceNode scTaskContainer = new SequenceNode(scFlowTasks, transformation.Name);

                flowTasks.Add(transformation.Name, scTaskContainer.GetSequence());

                // A materialized transformation of any type except the one compared here gets a
                // single basic load into its output table. That compared type gets SQL tasks
                // instead. A transformation that matches neither case keeps an empty container,
                // which still takes part in the constraints.
                if (transformation.Materialization && transformation.Type != StringResolver.LookupText(1482873547))
                {
                    TableInfo tb = GetPackageInfo().FindDimensionByName(transformation.OutputMaterializationName);
                    CreateBasicLoadTask(scTaskContainer, tb);
                }
                else if (transformation.Type == StringResolver.LookupText(1482873547))
                {
                    //Dimension subprocess
                    //Processing steps sequence.
                    foreach (ScriptInfo scriptInfo in transformation.Scripts)
                    {
                        // Only scripts whose Phase matches become tasks. They are added in array
                        // order, and no constraint is set between them inside the container.
                        if (scriptInfo.Phase == StringResolver.LookupText(1482873582))
                        {
                            CommandInfo scriptInfoSource = (CommandInfo)scriptInfo.Source.Source;
                            // The task name is a fixed prefix plus the script name. Every
                            // occurrence of a looked-up token in the command text is replaced with
                            // Environment.NewLine before it is stored.
                            AddSqlTask(scTaskContainer, StringResolver.LookupText(1482857229) + scriptInfo.Name,
                                scriptInfoSource.ConnectionString,
                                scriptInfoSource.CommandText.Replace(StringResolver.LookupText(1482857255), Environment.NewLine));
                        }
                    }
                }
            }

            foreach (TransformationInfo transformation in GetPackageInfo().Transformations)
            {
                Executable scInput;
                // If the name were missing, IndexOfKey would return -1 and GetByIndex(-1) would
                // throw ArgumentOutOfRangeException. Because every transformation was added in the
                // first pass, the name is found here.
                Executable scOutput = (Executable)flowTasks.GetByIndex(flowTasks.IndexOfKey(transformation.Name));

                foreach (InputInfo inputInfo in transformation.Inputs)
                {
                    // Only inputs of this type produce a constraint, and their Name must match a
                    // transformation name or the lookup throws.
                    if (inputInfo.Type == StringResolver.LookupText(1482873496))
                    {
                        scInput = (Executable)flowTasks.GetByIndex(flowTasks.IndexOfKey(inputInfo.Name));

                        // The container that produces the input must succeed before this
                        // transformation's container runs.
                        AddSuccessConstraint(scFlowTasks, scInput, scOutput);

                    }
                }
            }
        }

        /// <summary>
        /// Loads tiDest from its own source. When fullRefresh is true it uses LoadMode.Replace,
        /// otherwise LoadMode.Append. It returns the data flow's task host so the caller can attach
        /// constraints.
        /// </summary>
        protected Executable CreateConditionalLoadTask(SequenceNode scOk, TableInfo tiDest, bool fullRefresh)
        {
            logger.Debug(StringResolver.LookupText(1482873485) + tiDest.Name);

            PipelineComponentBuilder df = new PipelineComponentBuilder(scOk, tiDest.Name);

            IDTSComponentMetaData90 component
                = CreateSourceComponent(df, tiDest.Source.Source);

            CreateTableFlow(df, tiDest, component, fullRefresh ? LoadMode.Replace : LoadMode.Append);

            return df.GetTaskHost();
        }

        /// <summary>
        /// Same steps as CreateConditionalLoadTask but with LoadMode.Default. BuildDataFlowPipeline
        /// calls it for materialized transformations.
        /// </summary>
        protected Executable CreateBasicLoadTask(SequenceNode scOk, TableInfo tiDest)
        {
            logger.Debug(StringResolver.LookupText(1482874204) + tiDest.Name);

            PipelineComponentBuilder df = new PipelineComponentBuilder(scOk, tiDest.Name);

            IDTSComponentMetaData90 component
                = CreateSourceComponent(df, tiDest.Source.Source);

            CreateTableFlow(df, tiDest, component, LoadMode.Default);

            return df.GetTaskHost();
        }

        /// <summary>
        /// Builds a one-column TableInfo in memory that describes the result of query, then appends
        /// it through a normal table flow. It needs pi.Tables to have at least one entry whose
        /// Source.Source is a CommandInfo, because that connection string is reused for the query.
        /// </summary>
        protected Executable CreateGuidLookupTask(SequenceNode scOk, PackageInfo pi, string query)
        {
            logger.Debug("create DefaultMemberDim");
            TableInfo tableDefaultMemberDim = new TableInfo();
            tableDefaultMemberDim.Name = StringResolver.LookupText(1482874358);

            CommandInfo cmdDefaultMemberDimSource = new CommandInfo();
            cmdDefaultMemberDimSource.CommandText = query;
            cmdDefaultMemberDimSource.ConnectionString =
                ((CommandInfo)pi.Tables[0].Source.Source).ConnectionString;

            tableDefaultMemberDim.Source = new SourceInfo();
            tableDefaultMemberDim.Source.Source = cmdDefaultMemberDimSource;

            tableDefaultMemberDim.Attributes = new AttributeInfo[1];
            AttributeInfo keyAttr = new AttributeInfo();

            // Name is the column name inside the data flow, and DataMember is the column read from
            // the query result.
            keyAttr.Name = "Member";//DataFlowName
            keyAttr.DataMember = "Default_Member";
            // The single attribute is a uniqueidentifier, so the query must return a GUID column
            // with the DataMember name.
            keyAttr.DbType = SqlDbType.UniqueIdentifier;

            tableDefaultMemberDim.Attributes[0] = keyAttr;

            //Etl task
            PipelineComponentBuilder df = new PipelineComponentBuilder(scOk, StringResolver.LookupText(1482874258));

            IDTSComponentMetaData90 component
                = CreateSourceComponent(df, tableDefaultMemberDim.Source.Source);

            CreateTableFlow(df, tableDefaultMemberDim, component, LoadMode.Append);

            return df.GetTaskHost();
        }

        /// <summary>
        /// CastorKeyGenerator
        /// </summary>
        /// <param name="df"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        protected IDTSComponentMetaData90 AddLookupComponent(PipelineComponentBuilder df,
            IDTSComponentMetaData90 source)
        {
            // Adds a component with the class ID set below and connects source to it. Exactly one
            // upstream column, the one whose name matches, is marked read-only and mapped to "Id",
            // and a 50-character string output column "key" is created for it. Every other column
            // is ignored. The output ignores row errors.
            IDTSComponentMetaData90 component = df.GetMainPipe().ComponentMetaDataCollection.New();

            component.ValidateExternalMetadata = true;
            component.ComponentClassID = "SSDT.CastorKeyGenerator";

            // ProvideComponentProperties creates the component's default inputs, outputs and
            // properties, so it must run before ConnectComponents and before the
            // InputCollection[0] and OutputCollection[0] lookups.
            CManagedComponentWrapper instance = component.Instantiate();
            instance.ProvideComponentProperties();


            DataFlowBuilder.ConnectComponents(df, source, component);

            // The virtual input lists upstream columns only after the path is attached, which is
            // why it is read after ConnectComponents.
            IDTSVirtualInput90 vInput = component.InputCollection[0].GetVirtualInput();

            component.OutputCollection[0].ErrorRowDisposition = DTSRowDisposition.RD_IgnoreFailure;

            // Iterate through the virtual input column collection.
            foreach (IDTSVirtualInputColumn90 vColumn in vInput.VirtualInputColumnCollection)
            {
                if (vColumn.Name == StringResolver.LookupText(1482874265))
                {
                    // SetUsageType returns the new input column, whose ID is then used to set the
                    // column property that maps it to "Id".
                    IDTSInputColumn90 inputColumn = instance.SetUsageType(component.InputCollection[0].ID, vInput, vColumn.LineageID, DTSUsageType.UT_READONLY);

                    instance.SetInputColumnProperty(component.InputCollection[0].ID,
                        inputColumn.ID, "OutputColumn", "Id");
                    IDTSOutputColumn90 outputColumn
                        = component.OutputCollection[0].OutputColumnCollection.New();

                    outputColumn.Name = "key";

                    IDTSCustomProperty90 customProperty = outputColumn.CustomPropertyCollection.New();

                    customProperty.Name = StringResolver.LookupText(1482854949);
                    customProperty.Value = StringResolver.LookupText(1482858190);

                    // DT_STR with length 50, precision and scale 0, and the package's code page.
                    // Longer values are truncated without failing, because of the truncation
                    // setting below.
                    outputColumn.SetDataTypeProperties(DataType.DT_STR, 50, 0, 0, GetPackageInfo().CodePage);

                    outputColumn.TruncationRowDisposition = DTSRowDisposition.RD_IgnoreFailure;
                }
                else
                {
                    instance.SetUsageType(component.InputCollection[0].ID, vInput,
                        vColumn.LineageID, DTSUsageType.UT_IGNORED);
                }
            }


            return component;
        }

        protected IDTSComponentMetaData90 AddDerivedColumnComponent(PipelineComponentBuilder df,
            IDTSComponentMetaData90 source)
        {            // create component and metadata

            // Adds a derived-column style component after source. It exposes "key" and one other
            // named column as read-only inputs and adds one computed 113-character string output.
            // The output's own row dispositions are unused, and the new column fails the component
            // on error or truncation.
            IDTSComponentMetaData90 component
                = df.GetMainPipe().ComponentMetaDataCollection.New();

            component.ValidateExternalMetadata = true;
            component.ComponentClassID = StringResolver.LookupText(1482874295);
            // Create native instance to add pipeline details
            CManagedComponentWrapper instance = component.Instantiate();
            instance.ProvideComponentProperties();

            DataFlowBuilder.ConnectComponents(df, source, component);


            // Turning off the input's external metadata keeps the component from validating its
            // input against an external column list.
            component.InputCollection[0].ExternalMetadataColumnCollection.IsUsed = false;
            IDTSVirtualInput90 vInput = component.InputCollection[0].GetVirtualInput();
            foreach (IDTSVirtualInputColumn90 vColumn in vInput.VirtualInputColumnCollection)
            {
                // Only these two columns become usable inputs. "key" is the column produced by
                // AddLookupComponent, so that component must sit upstream.
                if (vColumn.Name == "key" ||
                    vColumn.Name == StringResolver.LookupText(1482873946))
                {
                    instance.SetUsageType(component.InputCollection[0].ID, vInput, vColumn.LineageID, DTSUsageType.UT_READONLY);
                }
            }

            component.OutputCollection[0].TruncationRowDisposition = DTSRowDisposition.RD_NotUsed;
            component.OutputCollection[0].ErrorRowDisposition = DTSRowDisposition.RD_NotUsed;

            //add output columns
            {
                IDTSOutputColumn90 outputColumn
                    = component.OutputCollection[0].OutputColumnCollection.New();
                outputColumn.Name = StringResolver.LookupText(1482873927);

                // DT_STR length 113 with the package code page. AddDestinationComponent later
                // copies these properties into its external column.
                outputColumn.SetDataTypeProperties(DataType.DT_STR, 113, 0, 0, GetPackageInfo().CodePage);


                // An ID of 0 leaves the new column unlinked to any external metadata column.
                outputColumn.ExternalMetadataColumnID = 0;
                outputColumn.ErrorRowDisposition = DTSRowDisposition.RD_FailComponent;
                outputColumn.TruncationRowDisposition = DTSRowDisposition.RD_FailComponent;

                // Two custom properties whose names and values come from the string table
                // configure how the column is computed.
                IDTSCustomProperty90 customProperty = outputColumn.CustomPropertyCollection.New();
                customProperty.Name = StringResolver.LookupText(1482854829);
                customProperty.Value = StringResolver.LookupText(1482873970);

                customProperty = outputColumn.CustomPropertyCollection.New();
                customProperty.Name = StringResolver.LookupText(1482854518);
                customProperty.Value = StringResolver.LookupText(1482873960);
            }
            return component;
        }

        protected IDTSComponentMetaData90 AddDestinationComponent(PipelineComponentBuilder df,
            IDTSComponentMetaData90 source)
        {
            // Adds the destination component with its connection from CreateDestinationConnection
            // and wires it to source. It does this with its own path rather than
            // ConnectComponents. External columns are created only for the derived column and
            // "Member", each copying that column's type, length and code page.
            IDTSComponentMetaData90 component
                = df.GetMainPipe().ComponentMetaDataCollection.New();

            component.ComponentClassID = StringResolver.LookupText(1482873856);

            // Create native instance to add pipeline details
            CManagedComponentWrapper instance = component.Instantiate();
            instance.ProvideComponentProperties();

            ConnectionManager cm = CreateDestinationConnection();

            // The runtime connection needs both the manager's ID and its ConnectionManager90
            // wrapper from DtsConvert.
            component.RuntimeConnectionCollection[0].ConnectionManagerID = cm.ID;
            component.RuntimeConnectionCollection[0].ConnectionManager
                = DtsConvert.ToConnectionManager90(cm);

            // Three component properties are set from the string table: one formatted literal, the
            // integer 3 and false.
            instance.SetComponentProperty(StringResolver.LookupText(1482854708),
                ScriptBuilder.FormatLiteral(StringResolver.LookupText(1482873892)));
            instance.SetComponentProperty(StringResolver.LookupText(1482854693), 3);
            instance.SetComponentProperty(StringResolver.LookupText(1482854874), false);

            IDTSPath90 path = df.GetMainPipe().PathCollection.New();

            // Attaching the path also propagates metadata to the input, so the virtual input read
            // next lists the upstream columns.
            path.AttachPathAndPropagateNotifications(source.OutputCollection[0], component.InputCollection[0]);

            IDTSInput90 input = component.InputCollection[0];
            IDTSVirtualInput90 vInput = input.GetVirtualInput();

            foreach (IDTSVirtualInputColumn90 vColumn in vInput.VirtualInputColumnCollection)
            {
                if (vColumn.Name == StringResolver.LookupText(1482873927) ||
                    vColumn.Name == "Member")
                {
                    instance.SetUsageType(input.ID, vInput, vColumn.LineageID, DTSUsageType.UT_READONLY);

                    IDTSExternalMetadataColumn90 externalColumn
                        = component.InputCollection[0].ExternalMetadataColumnCollection.New();
                    externalColumn.Name = vColumn.Name;
                    externalColumn.DataType = vColumn.DataType;
                    externalColumn.Precision = vColumn.Precision;
                    externalColumn.Scale = vColumn.Scale;
                    externalColumn.Length = vColumn.Length;
                    externalColumn.CodePage = vColumn.CodePage;

                    // FindInputColumn fetches the input column that SetUsageType just created, so
                    // it can be linked to the matching external column.
                    IDTSInputColumn90 inputColumn
                        = DataFlowBuilder.FindInputColumn(component.InputCollection[0], vColumn.Name);
                    inputColumn.ExternalMetadataColumnID = externalColumn.ID;
                }
                else
                {
                    instance.SetUsageType(input.ID, vInput, vColumn.LineageID, DTSUsageType.UT_IGNORED);
                }
            }

            {
                // An extra DT_I4 external column is added. No input column is mapped to it.
                IDTSExternalMetadataColumn90 keyColumn
                    = component.InputCollection[0].ExternalMetadataColumnCollection.New();
                keyColumn.Name = StringResolver.LookupText(1482854975);
                keyColumn.DataType = DataType.DT_I4;
            }
            return component;
        }

    }
