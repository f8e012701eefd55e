using System.IO;
using System.Xml;
using Microsoft.AnalysisServices;
using Welralix.Olap.Schema;

/// <summary>
/// XMLA commands for the analytical database: delete it, create it from the schema, process it.
/// </summary>
internal static class ScriptHelper
{
    private const string Engine = "http://schemas.microsoft.com/analysisservices/2003/engine";

    internal static string ScriptDeleteDatabase(PackageInfo package)
    {
        return WriteCommand("Delete", package.DestSsasDatabaseName, null);
    }

    /// <summary>
    /// Builds the database (CubeBuilder2) and each cube on its source view (CubeBuilder), hands the
    /// database back through target, and returns its Create command. A destination ID, when given,
    /// replaces the database ID.
    /// </summary>
    internal static string BuildDatabaseScript(PackageInfo package, ref Database target, string destinationDatabaseId)
    {
        Database database = CubeBuilder2.BuildDatabase(package);
        if (!string.IsNullOrEmpty(destinationDatabaseId))
        {
            database.ID = destinationDatabaseId;
        }
        DataSourceView view = database.DataSourceViews[0];
        foreach (CubeInfo cube in package.Cubes)
        {
            new CubeBuilder(cube, view, package);
        }
        target = database;

        StringWriter text = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
        {
            new Scripter().ScriptCreate(new MajorObject[] { database }, writer, true);
        }
        return text.ToString();
    }

    /// <summary>
    /// A batch that fully processes the analytical database.
    /// </summary>
    internal static string ScriptProcessBatch(PackageInfo package)
    {
        return WriteCommand("Batch", package.DestSsasDatabaseName, "ProcessFull");
    }

    private static string WriteCommand(string command, string databaseId, string processType)
    {
        StringWriter text = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
        {
            writer.WriteStartElement(command, Engine);
            if (processType != null)
            {
                writer.WriteStartElement("Process", Engine);
                writer.WriteElementString("Type", Engine, processType);
            }
            writer.WriteStartElement("Object", Engine);
            writer.WriteElementString("DatabaseID", Engine, databaseId);
            writer.WriteEndElement();
            writer.WriteEndElement();
            if (processType != null)
            {
                writer.WriteEndElement();
            }
        }
        return text.ToString();
    }
}
