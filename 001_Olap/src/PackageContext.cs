using System.Collections.Generic;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;

/// <summary>
/// Свойства и подключение, которые затем применяются к компоненту потока данных.
/// </summary>
internal sealed class PackageContext
{
    private readonly List<KeyValuePair<string, object>> _properties = new List<KeyValuePair<string, object>>();
    private ConnectionManager _connectionManager;

    internal void SetProperty(string name, object value)
    {
        _properties.Add(new KeyValuePair<string, object>(name, value));
    }

    internal void SetConnectionManager(ConnectionManager connectionManager)
    {
        _connectionManager = connectionManager;
    }

    internal ConnectionManager GetConnectionManager()
    {
        return _connectionManager;
    }

    /// <summary>
    /// Sets the properties on the component in the order they were given.
    /// </summary>
    internal void ApplyProperties(CManagedComponentWrapper wrapper)
    {
        foreach (KeyValuePair<string, object> property in _properties)
        {
            wrapper.SetComponentProperty(property.Key, property.Value);
        }
    }
}
