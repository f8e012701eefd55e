/*
 * Adds a data-flow (pipeline) task to a sequence container and builds pipeline components inside
 * it. Both constructors create and name the task, postpone its validation, and keep its task host
 * and inner MainPipe, so every later component call builds into that one pipe. CreateComponent
 * does the work for each component: it instantiates a component by class id, binds its first
 * runtime connection, sets properties, can link an upstream component, and then refreshes metadata
 * while connections are held. AddComponent and AddConnectedComponent are fixed-class shortcuts for
 * an OLE DB source and an OLE DB destination.
 */
using System.Collections.Generic;
using Welralix.Olap.Schema;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;


sealed class PipelineComponentBuilder
{
    readonly TaskHost _host;
    readonly MainPipe _pipe;

    /// <summary>
    /// Takes the container from the node's GetSequence; otherwise the same as the constructor that
    /// takes an IDTSSequence directly.
    /// </summary>
    internal PipelineComponentBuilder(SequenceNode sequenceNode, string name)
    {
        _host = (TaskHost)sequenceNode.GetSequence().Executables.Add("STOCK:PipelineTask");
        _host.Name = name;
        // Validation of the task is put off until it executes rather than done when the package
        // loads.
        _host.DelayValidation = true;
        // The inner object of a pipeline task host is its MainPipe, and the cast fails with
        // InvalidCastException for any other kind of task.
        _pipe = (MainPipe)GetTaskHost().InnerObject;
    }

    internal PipelineComponentBuilder(IDTSSequence sequence, string name)
    {
        _host = (TaskHost)sequence.Executables.Add("STOCK:PipelineTask");
        _host.Name = name;
        _host.DelayValidation = true;
        _pipe = (MainPipe)GetTaskHost().InnerObject;
    }

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PipelineComponentBuilder));

    internal TaskHost GetTaskHost()
    {
        return _host;
    }

    internal MainPipe GetMainPipe()
    {
        return _pipe;
    }

    /// <summary>
    /// Creates an OLE DB source with no upstream path and no configurator callback.
    /// </summary>
    internal IDTSComponentMetaData90 AddComponent(ConnectionManager connection, IDictionary<string, object> properties)
    {
        return CreateComponent("DTSAdapter.OleDbSource", connection, properties, null, null);
    }


    /// <summary>
    /// Creates an OLE DB destination and wires the first output of source to its first input;
    /// configurator runs after the metadata refresh.
    /// </summary>
    internal IDTSComponentMetaData90 AddConnectedComponent(ConnectionManager connection, IDictionary<string, object> properties, IDTSComponentMetaData90 source, ComponentInitializer configurator)
    {
        return CreateComponent("DTSAdapter.OleDbDestination", connection, properties, source, configurator);
    }

    /// <summary>
    /// The order matters here: properties and connections can only be set after
    /// ProvideComponentProperties, and the path has to exist before ReinitializeMetaData. The
    /// display name is the class id with dots turned into spaces, so "DTSAdapter.OleDbSource"
    /// becomes "DTSAdapter OleDbSource".
    /// </summary>
    internal IDTSComponentMetaData90 CreateComponent(string componentClassId, ConnectionManager connection, IDictionary<string, object> properties, IDTSComponentMetaData90 source, ComponentInitializer configurator)
    {
        IDTSComponentMetaData90 component = _pipe.ComponentMetaDataCollection.New();

        component.ComponentClassID = componentClassId;
        component.Name = componentClassId.Replace('.', ' ');
        component.ValidateExternalMetadata = false;

        CManagedComponentWrapper mcw = component.Instantiate();
        // Creates the component's default custom properties, inputs, outputs and runtime
        // connection slots.
        mcw.ProvideComponentProperties();

        // Assumes the component has at least one runtime connection and binds only the first.
        component.RuntimeConnectionCollection[0].ConnectionManagerID = connection.ID;
        component.RuntimeConnectionCollection[0].ConnectionManager = DtsConvert.ToConnectionManager90(connection);

        // A null dictionary skips this step; each key is set in the dictionary's enumeration
        // order.
        if (properties != null)
        {
            foreach (string key in properties.Keys)
                mcw.SetComponentProperty(key, properties[key]);
        }

        if (source != null)
        {
            // The upstream path is attached before metadata is reinitialized, so the input can see
            // the source's columns.
            _pipe.PathCollection.New().AttachPathAndPropagateNotifications(source.OutputCollection[0], component.InputCollection[0]);
        }

        // The finally block releases connections even if ReinitializeMetaData or the configurator
        // throws.
        mcw.AcquireConnections(null);
        try
        {
            mcw.ReinitializeMetaData();

            if (configurator != null)
            {
                configurator(component, mcw);
            }
        }
        finally
        {
            mcw.ReleaseConnections();
        }

        return component;
    }

    /// <summary>
    /// Adds a new external metadata column that copies the type, precision, scale, length and code
    /// page of the given output column, and then links the output column to it by id.
    /// </summary>
    internal void CopyColumnExternalMetadata(IDTSOutput90 output, int outputColumnId)
    {
        IDTSOutputColumn90 oColumn = output.OutputColumnCollection.GetObjectByID(outputColumnId);
        IDTSExternalMetadataColumn90 emColumn = output.ExternalMetadataColumnCollection.New();
        emColumn.DataType = oColumn.DataType;
        emColumn.Precision = oColumn.Precision;
        emColumn.Scale = oColumn.Scale;
        emColumn.Length = oColumn.Length;
        emColumn.CodePage = oColumn.CodePage;

        oColumn.ExternalMetadataColumnID = emColumn.ID;
    }

    /// <summary>
    /// Called with the component and its wrapper after ReinitializeMetaData and before the
    /// connections are released.
    /// </summary>
    internal delegate void ComponentInitializer(IDTSComponentMetaData90 component, CManagedComponentWrapper mcw);
}
