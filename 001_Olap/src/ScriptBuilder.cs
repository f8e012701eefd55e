/*
 * Builds T-SQL script text for a package from its table, attribute and dimension metadata. Almost
 * every fragment comes from a StringResolver.LookupText template filled in by string.Format, so
 * this class decides which fragments to use, in what order, with which separators and arguments.
 * BuildScript writes a definition for each non-view table through AppendTableDefinition (merged
 * kind when the table has a key or identity, fact kind otherwise), adds increment objects through
 * CreateIncComponents when the package asks for them, and then writes view text. Separate entry
 * points build a UNION list of source queries, a database configuration script and a relationship
 * script.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Welralix.Olap.Schema;
using System.Data;
using System.IO;
using Microsoft.AnalysisServices;


static class ScriptBuilder
{
    static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ScriptBuilder)); 


    /// <summary>
    /// Makes two passes over the tables, so every table definition comes before any view text.
    /// </summary>
    internal static string BuildScript(PackageInfo package)
    {
        StringBuilder sqlScript = new StringBuilder();

        foreach (TableInfo tab in package.Tables)
        {
            if (tab.IsView)
                continue;

            // A key or identity decides the table kind; the last argument to CreateIncComponents
            // carries the same choice, so only keyed tables get the extra dimension objects.
            if (tab.GetKeyOrIdentity() != null)
            {
                AppendTableDefinition(sqlScript, tab, TableKind.Merged, false);
                if (package.CreateIncPackage && tab.IncrementInfo != null)
                    CreateIncComponents(package, sqlScript, tab, true);
            }
            else
            {
                AppendTableDefinition(sqlScript, tab, TableKind.Fact, true);
                if (package.CreateIncPackage && tab.IncrementInfo != null)
                    CreateIncComponents(package, sqlScript, tab, false);
            }
        }

        foreach (TableInfo tab in package.Tables)
        {
            // Views tied to a transformation are left out; the cast requires a view's source to be
            // a CommandInfo, or InvalidCastException is thrown.
            if (tab.IsView && !package.ViewAssociatedWithTransformation(tab.Name))
            {
                // GO puts each view's command text in its own batch.
                sqlScript.AppendLine("GO");
                sqlScript.AppendLine(((CommandInfo) tab.Source.Source).CommandText);
            }
        }

        return sqlScript.ToString();
    }

    /// <summary>
    /// Writes one statement for every CommandInfo leaf in the source tree of each keyed table,
    /// numbered by a running index that carries on across tables. For example, table A with a
    /// command source and table B with a join of two commands give the indexes 0, 1 and 2.
    /// </summary>
    internal static string BuildSourceList(PackageInfo package)
    {
        StringBuilder sqlScript = new StringBuilder();

        int index = 0;
        foreach (TableInfo tab in package.Tables)
        {
            AttributeInfo key = tab.GetKeyOrIdentity();
            if (key != null)
            {
                string keyMember = key.DataMember;

                SourceElementInfo source = tab.Source.Source;
                index = CreateSqlStatement(index, keyMember, sqlScript, source);
            }
        }
        string text = sqlScript.ToString();
        
        // Each statement written by WriteView ends with " UNION " (seven characters), so the last
        // one is cut off here. If no table has a key or identity the text is empty and stays so.
        return text.Length == 0 ? text : text.Substring(0, text.Length - 7);
    }
    
    /// <summary>
    /// Walks the source tree depth first, left before right, and returns the next unused index. A
    /// source that is neither a CommandInfo nor a JoinInfo writes nothing and leaves the index as
    /// it was.
    /// </summary>
    static int CreateSqlStatement(
        int index, 
        string keyMember, 
        StringBuilder sqlScript,
        SourceElementInfo source)
    {
        if (source is CommandInfo)
        {
            string commandText = ((CommandInfo)source).CommandText;
            WriteView(index, commandText, keyMember, sqlScript);

            index++;
        }
        else if (source is JoinInfo)
        {
            index = CreateSqlStatement(index, keyMember, sqlScript, ((JoinInfo)source).Left.Source);
            index = CreateSqlStatement(index, keyMember, sqlScript, ((JoinInfo)source).Right.Source);
        }

        return index;
    }

    /// <summary>
    /// The template gets the key member as {0}, the command text as {1} and the index as {2}.
    /// </summary>
    static void WriteView(int index, string commandText, string keyMember, StringBuilder stringBuilder)
    {
        stringBuilder.AppendFormat(StringResolver.LookupText(1482858790), keyMember, commandText, index);
        stringBuilder.Append(" UNION ");
    }

    /// <summary>
    /// Writes eight template lines in a fixed order, with the database name always as {0}.
    /// </summary>
    internal static string BuildConfigurationScript(string databaseName, int databaseSize)
    {
        StringWriter script = new StringWriter();

        script.WriteLine(StringResolver.LookupText(1482859002), databaseName);
        script.WriteLine(StringResolver.LookupText(1482858943));
        script.WriteLine(StringResolver.LookupText(1482858921), databaseName);
        script.WriteLine(StringResolver.LookupText(1482858565));
        script.WriteLine(StringResolver.LookupText(1482858609), databaseName);
        script.WriteLine(StringResolver.LookupText(1482858509), databaseName, databaseSize);
        // The second setting gets a fifth of the size, using integer division. For example, 100
        // gives 20, and anything under 5 gives 0.
        script.WriteLine(StringResolver.LookupText(1482858731), databaseName, databaseSize/5);
        script.WriteLine(StringResolver.LookupText(1482859333), databaseName);

        return script.ToString();
    }

    /// <summary>
    /// Writes one line per dimension reference; the second argument joins the table and reference
    /// names with an underscore, so "Sales" and "Region" give "Sales_Region".
    /// </summary>
    internal static void AppendDimensionLines(StringBuilder sqlScript, TableInfo tab)
    {
        foreach (ReferenceInfo referencedTab in tab.Dimensions)
        {
            sqlScript.AppendFormat(StringResolver.LookupText(1482859285),
                                   tab.Name,
                                   tab.Name + "_" + referencedTab.Name,
                                   Utils.GetSyntacticallyValidName(referencedTab.Name, typeof(string)),
                                   referencedTab.Dimension.Name);
            sqlScript.Append(Environment.NewLine);
        }
    }

    /// <summary>
    /// Fills three lists in step: the column list of the create statement goes straight into
    /// tableStatement, while matching insert and select column lists build up in local builders
    /// that only the global-key block further down uses. comma starts empty and becomes the
    /// separator text once the first item is written, so each later fragment receives the
    /// separator.
    /// </summary>
    internal static void AppendTableDefinition(StringBuilder tableStatement, TableInfo tab, TableKind type, bool isFact)
    {
        string comma = string.Empty;
        StringBuilder insertStatement = new StringBuilder();
        StringBuilder selectStatement = new StringBuilder();        
        string tableName = tab.Name;

        // Only the Increment kind adds a suffix to the table name.
        if (type == TableKind.Increment)
            tableName += StringResolver.LookupText(1482859489);

        tableStatement.AppendFormat(StringResolver.LookupText(1482859411), tableName);
        foreach (ReferenceInfo reference in tab.Dimensions)
        {
            tableStatement.AppendFormat(StringResolver.LookupText(1482859440), 
                        Utils.GetSyntacticallyValidName(reference.Name, typeof(string)), 
                        GetKeyType(reference.Dimension),
                        comma);
            insertStatement.AppendFormat(StringResolver.LookupText(1482859433),
                        Utils.GetSyntacticallyValidName(reference.Name, typeof(string)),
                        comma);
            selectStatement.AppendFormat(StringResolver.LookupText(1482859103),
                        Utils.GetSyntacticallyValidName(reference.Name, typeof(string)),
                        comma);

            comma = StringResolver.LookupText(1482850519);


            // Merged tables get a second column for each dimension reference, typed with the same
            // lookup that GetSqlTypeName returns for UniqueIdentifier when orAttribute is false.
            if (type == TableKind.Merged)
            {
                
                tableStatement.AppendFormat(StringResolver.LookupText(1482859087), 
                            Utils.GetSyntacticallyValidName(reference.Name, typeof(string)),
                            StringResolver.LookupText(1482859113),
                            comma);
                insertStatement.AppendFormat(StringResolver.LookupText(1482859008),
                            Utils.GetSyntacticallyValidName(reference.Name, typeof(string)),
                            comma);
                selectStatement.AppendFormat(StringResolver.LookupText(1482859067),
                            Utils.GetSyntacticallyValidName(reference.Name, typeof(string)),
                            comma);
            }  
        }

        // dimKey is null for fact tables, so the key-only fragment below is never written for
        // them.
        AttributeInfo dimKey = tab.GetKeyOrIdentity();
        foreach (AttributeInfo col in tab.Attributes)
        {
            string columnType;
            // A primary key column is typed by the table's key width through GetKeyType, not by
            // its own DbType.
            if (col.IsPrimaryKey)
            {
                columnType = GetKeyType(tab);
            }
            else
            {
                columnType = GetSqlTypeName(col, true);
            }
            tableStatement.AppendFormat(StringResolver.LookupText(1482859052), col.Name, columnType, comma);
            // The key column gets one fragment; a non-global identity gets another; each other
            // column gets a third unless it is a non-global identity. For example, a local-key
            // identity that is also dimKey gets the first two fragments only.
            if (col == dimKey)
            {
                tableStatement.Append(StringResolver.LookupText(1482859201));
            }
            if (col.IsIdentity && !tab.KeyIsGlobal)
            {
                tableStatement.Append(StringResolver.LookupText(1482859252));
            }
            if (col != dimKey)
            {
                if (!col.IsIdentity || tab.KeyIsGlobal)
                    tableStatement.Append(StringResolver.LookupText(1482859241));
            }

            selectStatement.AppendFormat(StringResolver.LookupText(1482859103),
                        col.Name,
                        comma); 
            // With a global key, the identity column's place in the insert list takes a fixed
            // fragment instead of the column name.
            if (col.IsIdentity && tab.KeyIsGlobal)
                insertStatement.AppendFormat(StringResolver.LookupText(1482859157),
                            comma);
            else
                insertStatement.AppendFormat(StringResolver.LookupText(1482859433),
                            col.Name,
                            comma);
            comma = StringResolver.LookupText(1482850519);
            

            // In merged tables a uniqueidentifier column gets a companion column in all three
            // lists, handled the same way as dimension references.
            if (col.DbType == SqlDbType.UniqueIdentifier && type == TableKind.Merged)
            {
                tableStatement.AppendFormat(StringResolver.LookupText(1482859150), col.Name, comma);
                insertStatement.AppendFormat(StringResolver.LookupText(1482859008), 
                            col.Name,
                            comma);
                selectStatement.AppendFormat(StringResolver.LookupText(1482859067), 
                            col.Name,
                            comma);
            }
        }
        // A fact table gets an extra fragment unless it already has an MSUR_DATE attribute.
        if (isFact && tab.FindAttribute("MSUR_DATE") == null)
            tableStatement.Append(StringResolver.LookupText(1482859867));
        tableStatement.Append(StringResolver.LookupText(1482859873));
        // Only merged tables with a key get the block that follows. The key name is joined into
        // the format text, and the table name fills {0}.
        if (type == TableKind.Merged && dimKey != null)
        {
            string identity = dimKey.Name;
            tableStatement.Append(Environment.NewLine);
            tableStatement.AppendFormat(
                StringResolver.LookupText(1482859881) + identity +
                StringResolver.LookupText(1482859834) + identity +
                StringResolver.LookupText(1482859989) + identity +
                StringResolver.LookupText(1482859977),
                tab.Name);
            tableStatement.Append(Environment.NewLine);
            tableStatement.AppendLine("GO");
            tableStatement.Append(Environment.NewLine);
            // The global-key block uses the collected select and insert lists together with the
            // key name; the other block uses only the key name. Both end with GO.
            if (tab.KeyIsGlobal)
            {
                tableStatement.AppendLine(StringResolver.LookupText(1482860026));
                tableStatement.AppendFormat(StringResolver.LookupText(1482859721) + Environment.NewLine,
                                            tab.Name);
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482859707));
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482859687));
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482860382));
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482860443));
                tableStatement.AppendLine(StringResolver.LookupText(1482860274));
                tableStatement.AppendLine(StringResolver.LookupText(1482860193));
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482861050) + identity +
                    StringResolver.LookupText(1482861033));
                tableStatement.AppendFormat(StringResolver.LookupText(1482860939) +
                                            selectStatement.ToString() +
                                            StringResolver.LookupText(1482859873) + Environment.NewLine, tab.Name);
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482860970) + insertStatement.ToString());
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482860634));
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482860613));
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482860671) + identity +
                    StringResolver.LookupText(1482860552));
                tableStatement.AppendLine(StringResolver.LookupText(1482860763));
                tableStatement.AppendLine("GO");
            }
            else
            {
                tableStatement.AppendFormat(StringResolver.LookupText(1482860737) + Environment.NewLine,
                                            tab.Name);
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482860686));
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482859687));
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482860731) + identity +
                    StringResolver.LookupText(1482861406));
                tableStatement.AppendLine(
                    StringResolver.LookupText(1482861385) +
                    identity + StringResolver.LookupText(1482861438) +
                    identity +
                    StringResolver.LookupText(1482861412));
                tableStatement.AppendLine(StringResolver.LookupText(1482860763));
                tableStatement.AppendLine("GO");
            }
        }
        tableStatement.Append(Environment.NewLine);
    }

    /// <summary>
    /// Writes the increment table, made of the IncrementInfo attributes, and a second statement. It
    /// then appends a copy of that text with two suffix substitutions, then a command template
    /// taken from another table in the package, and, for dimension tables, one more statement and a
    /// table definition.
    /// </summary>
    static void CreateIncComponents(PackageInfo package, StringBuilder sqlScript, TableInfo tab, bool dimTable)
    {
        string comma = string.Empty;
        // Marks where this call's text starts, so that only its own output is copied below.
        int prevLength = sqlScript.Length;
        string tabName = tab.Name + StringResolver.LookupText(1482859489);
        sqlScript.AppendFormat(StringResolver.LookupText(1482859411), tabName);
        foreach (AttributeInfo attr in tab.IncrementInfo.Attributes)
        {
            // With orAttribute false, UniqueIdentifier maps to its own type text instead of the
            // Int one.
            string type = GetSqlTypeName(attr, false);
            sqlScript.AppendFormat(StringResolver.LookupText(1482859052),
                attr.Name + (attr.DbType == SqlDbType.UniqueIdentifier ? StringResolver.LookupText(1482855111) : string.Empty),
                type, 
                comma);
            comma = StringResolver.LookupText(1482850519);
        }
        sqlScript.Append(StringResolver.LookupText(1482859873));
        sqlScript.Append(Environment.NewLine);
        sqlScript.AppendFormat(StringResolver.LookupText(1482861312), tab.Name + StringResolver.LookupText(1482861483));

        sqlScript.Append(Environment.NewLine);

        sqlScript.AppendLine("GO");
            
        // Copies everything from prevLength through the GO and swaps the two suffixes; Replace
        // changes every occurrence, including any inside column names.
        sqlScript.Append(
                sqlScript.ToString(prevLength, sqlScript.Length - prevLength)
                .Replace(StringResolver.LookupText(1482859489), StringResolver.LookupText(1482861141))
                .Replace(StringResolver.LookupText(1482861483), StringResolver.LookupText(1482861124))
            );

        
        sqlScript.AppendLine("GO");
        // Which table supplies the template depends on whether this table has a key or identity;
        // that table's source must be a CommandInfo.
        string factStatement = ((CommandInfo) package.FindTable(tab.GetKeyOrIdentity() != null ? StringResolver.LookupText(1482861278) : StringResolver.LookupText(1482861175))
                        .Source.Source).CommandText;

        factStatement = factStatement.Replace(StringResolver.LookupText(1482861223),
                        tab.Name);

        // The command text is used as a format string with the table name as {0}, so any literal
        // brace in it must be doubled, or a FormatException is thrown.
        sqlScript.AppendFormat(factStatement, tab.Name);
        sqlScript.Append(Environment.NewLine + "GO" + Environment.NewLine);

        if (dimTable)
        {
            sqlScript.Append(Environment.NewLine);
            sqlScript.AppendFormat(StringResolver.LookupText(1482861229),
                                   tab.Name + StringResolver.LookupText(1482862032));
            sqlScript.Append(Environment.NewLine);
            sqlScript.AppendLine("GO");
            
            // The clone gets a suffixed name and is written as fact kind with isFact false, which
            // skips the MSUR_DATE check.
            TableInfo tabclone = tab.Clone();
            tabclone.Name += StringResolver.LookupText(1482862019);
            AppendTableDefinition(sqlScript, tabclone, TableKind.Fact, false);
            
        }
    }

    /// <summary>
    /// Maps an attribute's DbType to a SQL type text. Decimal uses precision and scale, and
    /// NVarChar always uses the length. VarChar uses the length up to 8000 and a fixed text above
    /// that, so 8000 is formatted while 9000 is not. Any type not listed throws an Exception that
    /// names the type.
    /// </summary>
    internal static string GetSqlTypeName(AttributeInfo col, bool orAttribute)
    {
        switch (col.DbType)
        {
            case SqlDbType.BigInt:
                return StringResolver.LookupText(1482862066);
            case SqlDbType.DateTime:
                return StringResolver.LookupText(1482862079);
            case SqlDbType.Decimal:
                return string.Format(StringResolver.LookupText(1482862062), col.Precision, col.Scale);
            case SqlDbType.Float:
                return StringResolver.LookupText(1482861953);
            case SqlDbType.Int:
                return StringResolver.LookupText(1482861965);
            case SqlDbType.VarChar:
                if (col.Length > 8000)
                    return StringResolver.LookupText(1482862011);
                return string.Format(StringResolver.LookupText(1482861998), col.Length);
            case SqlDbType.NVarChar:
                return string.Format(StringResolver.LookupText(1482861661), col.Length);
            case SqlDbType.UniqueIdentifier:
                // orAttribute true gives the same text as Int.
                if (!orAttribute)
                    return StringResolver.LookupText(1482859113);
                else
                    return StringResolver.LookupText(1482861965);
            case SqlDbType.Bit:
                return StringResolver.LookupText(1482861681);
            case SqlDbType.Money:
                return StringResolver.LookupText(1482861695);
            default:
                throw new Exception(string.Format(StringResolver.LookupText(1482861675), col.DbType));
                
        }
    }

    /// <summary>
    /// Key widths 1 and 2 have their own type texts; any other width, including 0, gives the Int
    /// text.
    /// </summary>
    internal static string GetKeyType(TableInfo info)
    {
        switch (info.KeyWidth)
        {
            case 1:
                return StringResolver.LookupText(1482861770);
            case 2:
                return StringResolver.LookupText(1482861812);
            default:
                return StringResolver.LookupText(1482861965);
        }
    }

    /// <summary>
    /// Puts the value, unchanged, into a single-argument template.
    /// </summary>
    internal static string FormatLiteral(string value)
    {
        return string.Format(StringResolver.LookupText(1482861799), value);
    }

    /// <summary>
    /// Writes two header lines and GO, then, for each keyed non-view table, one statement per
    /// dimension reference and one per non-key uniqueidentifier attribute.
    /// </summary>
    internal static string BuildRelationshipScript(PackageInfo package)
    {
        StringBuilder sqlScript = new StringBuilder();

        sqlScript.AppendLine(
                StringResolver.LookupText(1482861717));
        sqlScript.AppendLine(
                StringResolver.LookupText(1482861698));
        sqlScript.AppendLine("GO");
        foreach (TableInfo tab in package.Tables)
        {
            if (tab.GetKeyOrIdentity() != null && !tab.IsView)
            {
                foreach (ReferenceInfo reference in tab.Dimensions)
                {
                    // The referenced dimension's key name is joined into the format text; the
                    // three arguments are the table name, the reference name and the name of the
                    // dimension found by the reference's TypeName.
                    string key = reference.Dimension.GetKeyOrIdentity().Name;
                    sqlScript.AppendFormat(
                            StringResolver.LookupText(1482862359) + key + StringResolver.LookupText(1482862396) 
                             + key + StringResolver.LookupText(1482855111),
                            Utils.GetSyntacticallyValidName(tab.Name, typeof (string)),
                            Utils.GetSyntacticallyValidName(reference.Name, typeof (string)),
                            Utils.GetSyntacticallyValidName(package.FindDimension(reference.TypeName).Name, typeof (string))
                            );
                    sqlScript.AppendLine();
                }
                foreach (AttributeInfo attribute in tab.Attributes)
                {
                    // Uniqueidentifier primary keys are skipped; the only other uniqueidentifier
                    // columns are the companion columns written for merged tables.
                    if (attribute.DbType == SqlDbType.UniqueIdentifier && !attribute.IsPrimaryKey)
                    {
                        sqlScript.AppendFormat(
                                StringResolver.LookupText(1482862573),
                                Utils.GetSyntacticallyValidName(tab.Name, typeof (string)),
                                Utils.GetSyntacticallyValidName(attribute.Name, typeof (string))
                                );
                        sqlScript.AppendLine();
                    }
                }
            }
        }
        return sqlScript.ToString();
    }
}
