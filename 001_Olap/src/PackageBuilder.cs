using System.Data.Common;
using System.Globalization;
using Microsoft.SqlServer.Dts.Runtime;
using Welralix.Olap.Schema;

/// <summary>
/// Корневой объект пакета: сам пакет, его переменные и подключения.
/// </summary>
internal sealed class PackageBuilder : SequenceNode
{
    private readonly PackageInfo _packageInfo;

    internal PackageBuilder(PackageInfo packageInfo)
        : base(null, packageInfo.Name)
    {
        _packageInfo = packageInfo;
    }

    /// <summary>
    /// The root node's container is the package itself.
    /// </summary>
    internal override DtsContainer CreateContainer()
    {
        return new Package();
    }

    internal override PackageBuilder FindRootScope()
    {
        return this;
    }

    internal Package GetPackage()
    {
        return (Package)GetContainer();
    }

    internal Variable AddVariable(string name, bool readOnly, object value)
    {
        return GetPackage().Variables.Add(name, readOnly, "User", value);
    }

    /// <summary>
    /// Adds a connection of the given type; its name is the type and its number in the package.
    /// </summary>
    internal ConnectionManager AddConnection(string connectionString, string connectionType)
    {
        Connections connections = GetPackage().Connections;
        ConnectionManager connection = connections.Add(connectionType);
        connection.Name = connectionType + " " + connections.Count.ToString(CultureInfo.InvariantCulture);
        connection.ConnectionString = connectionString;
        return connection;
    }

    /// <summary>
    /// Reuses the package's connection with the same type and string, or adds one.
    /// </summary>
    internal ConnectionManager GetOrAddConnection(string connectionString, string connectionType)
    {
        foreach (ConnectionManager connection in GetPackage().Connections)
        {
            if (connection.ConnectionString == connectionString && connection.CreationName == connectionType)
            {
                return connection;
            }
        }
        return AddConnection(connectionString, connectionType);
    }

    /// <summary>
    /// Adds an Analysis Services connection to the analytical database on the server of the given
    /// database connection.
    /// </summary>
    internal ConnectionManager AddSsasConnection(string databaseConnectionString, string connectionType)
    {
        DbConnectionStringBuilder source = new DbConnectionStringBuilder();
        source.ConnectionString = databaseConnectionString;
        DbConnectionStringBuilder target = new DbConnectionStringBuilder();
        target["Provider"] = "MSOLAP";
        object server;
        if (source.TryGetValue("Data Source", out server))
        {
            target["Data Source"] = server;
        }
        target["Initial Catalog"] = _packageInfo.DestSsasDatabaseName;
        return AddConnection(target.ConnectionString, connectionType);
    }
}
