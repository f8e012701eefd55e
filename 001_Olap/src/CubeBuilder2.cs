/*
 * Builds an Analysis Services database definition in memory from package metadata. The result
 * holds one data source, a data source view with a calendar table and a table for each OLAP table,
 * storage dimensions for keyed tables, fact dimensions gathered from cube dimension settings, a
 * calendar time dimension and a "cf2_dates" dimension. BuildDatabase fixes the order: DSV tables
 * come first, then the dimensions that bind to their columns, then the relations and name columns
 * that look up tables and attributes added earlier. Dimension attributes find DSV columns by table
 * and column name, so the column names made in CreateTable must match the names the attributes
 * use.
 */
using Microsoft.AnalysisServices;
using System;
using System.Collections.Generic;
using Welralix.Olap.Schema;
using System.Data;
using System.Data.OleDb;
using System.Collections;

/// <summary>
/// Holds only static methods and constants and keeps no state, so every call works only on the
/// Database and DataSourceView passed in.
/// </summary>
internal sealed class CubeBuilder2 {

    /// <summary>
    /// Создает объекты аналитической базы данных, DSV и измерения
    /// </summary>
    /// <param name="pkgInfo">Информация по пакету</param>
    /// <returns>Созданный объект базы данных</returns>
    internal static Database BuildDatabase(PackageInfo pkgInfo) {

        // The same string becomes the name and ID of the database and of its data source.
        // Dimension bindings later pass db.Name or ds.Name, which are both this string.
        string dbName = pkgInfo.DestSsasDatabaseName;

        //Для всех объектов устанавливается идентификатор ID равный идетнификатору Name
        Database db = new Database(dbName, dbName);

        //Создание источника данных по умолчанию
        DataSource ds = db.DataSources.Add(dbName, dbName);
        // The data source points at the package's destination, the database whose tables the DSV
        // describes.
        ds.ConnectionString = pkgInfo.GetDestConnectionString();

        //Создание представления источника данных
        DataSourceView dsv = CubeSchemaHelpers.CreateDataSourceView(db);

        // AddCalendarDimension builds its DataItems from the IN_TTAB table name and the column
        // names set here, so this table must exist with those columns.
        AddCalendarTable(dsv);

        // Runs after the DSV exists and before the calendar dimension; it adds the per-table DSV
        // tables, the storage and fact dimensions, and the relations between them.
        AddDataSourceViewTables(pkgInfo, db, dsv);

        //Создание измерения календаря
        AddCalendarDimension(db, ds.Name);

        // Adds a separate regular dimension keyed on "d_id". CreateTable leaves out its synthetic
        // id column for tables that already have a "d_id" attribute.
        CreateDates(db, dsv);

        return db;
    }

    /// <summary>
    /// Adds one DSV table per OLAP table. It holds a column for each OLAP attribute and a column
    /// for each dimension reference, and gets a synthetic int key when the table has no key. GUID
    /// keys are typed as byte, short or int by the table's KeyWidth rather than as Guid.
    /// </summary>
    private static void CreateTable(DataSourceView dsv, TableInfo tableInfo) {
        DataTable table = dsv.Schema.Tables.Add(tableInfo.Name);

        //Добавление колонок аттрибутов
        DataColumn column;
        // Attributes with UseInOlap false get no column, so nothing may bind to them by name
        // later.
        foreach (AttributeInfo attrInfo in tableInfo.Attributes) {
            if (attrInfo.UseInOlap) {
                column = CubeSchemaHelpers.CreateDataColumn(table, attrInfo);
                // Each primary-key attribute replaces PrimaryKey, so if several are flagged, the
                // last one in Attributes wins.
                if (attrInfo.IsPrimaryKey) {
                    table.PrimaryKey = new DataColumn[] { column };
                }
                // A GUID key column is retyped to the narrow integer from GetKeyType. For example,
                // KeyWidth 2 gives short.
                if (attrInfo.DbType == SqlDbType.UniqueIdentifier && attrInfo.IsPrimaryKey) {
                    column.DataType = GetKeyType(tableInfo);
                }
            }
        }

        //Добавление колонок ссылок на измерения
        DataColumn refColumn;
        // A reference column takes the referenced dimension's name mapping. Its type stays object
        // unless that dimension's key is a GUID; then it gets the same GetKeyType narrowing that
        // CreateTable gave the key column there. The referenced dimension must have a key
        // attribute.
        foreach (ReferenceInfo refInfo in tableInfo.Dimensions) {
            refColumn = table.Columns.Add(refInfo.Name);
            refColumn.DataType = typeof(object);
            if (refInfo.Dimension.GetKeyAttribute().DbType == SqlDbType.UniqueIdentifier) {
                refColumn.DataType = GetKeyType(refInfo.Dimension);
            }
        }

        //Добавление ключевой колонки, если ключ не задан
        if (tableInfo.GetKeyAttribute() == null && tableInfo.FindAttributeByName("d_id") == null) {
            DataColumn idColumn = table.Columns.Add(IN_ID);
            idColumn.DataType = typeof(int);
            table.PrimaryKey = new DataColumn[] { idColumn };
        }
    }

    /// <summary>
    /// Called only for tables that have a key attribute. The dimension is named exactly like the
    /// table, because AddDataSourceViewTables later fetches it with db.Dimensions[ti.Name].
    /// </summary>
    private static void CreateStorageDims(Database db, DataSourceView dsv, TableInfo tableInfo) {
        Dimension dim = db.Dimensions.Add(tableInfo.Name);
        //Установка типа измерения
        dim.Type = Microsoft.AnalysisServices.DimensionType.Regular;

        //Создание неизвестного члена
        dim.UnknownMember = UnknownMemberBehavior.Visible;

        //Установка имени члена, представляющего весь набор аттрибутов измерения
        dim.AttributeAllMemberName = "Итого";

        //Добавление источника данных, основанного на DSV
        dim.Source = new DataSourceViewBinding(db.Name);

        //Установка режима хранения MOLAP
        dim.StorageMode = DimensionStorageMode.Molap;

        dim.ErrorConfiguration = new ErrorConfiguration();
        // A KeyErrorLimit of -1 sets no limit on key errors. Together with the two IgnoreError
        // settings, this means missing or null keys do not stop processing.
        dim.ErrorConfiguration.KeyErrorLimit = -1;
        dim.ErrorConfiguration.KeyNotFound = ErrorOption.IgnoreError;
        dim.ErrorConfiguration.NullKeyNotAllowed = ErrorOption.IgnoreError;
        //language
        dim.Language = 1049;

        DimensionAttribute attr;

        //Создание атрибутов
        foreach (AttributeInfo attrInfo in tableInfo.Attributes) {
            // Name and primary-key attributes are skipped here because AddKeyAttribute uses them
            // as the key attribute's NameColumn and KeyColumns.
            if (!attrInfo.IsName && !attrInfo.IsPrimaryKey) {
                attr = AddAttribute(tableInfo, dsv, dim, attrInfo);
                attr.AttributeHierarchyVisible = attrInfo.Visible;
                attr.AttributeHierarchyEnabled = attrInfo.HierarchyEnabled;
                attr.AttributeHierarchyOptimizedState = attrInfo.HierarchyOptimized
                    ? OptimizationType.FullyOptimized
                    : OptimizationType.NotOptimized;
            }

        }

        //Создание Многомерных ссылок на основе других измерений
        DimensionAttribute manyToManyAttr;
        // Each reference becomes a hidden attribute keyed on this table's reference column, except
        // where DataMember equals the looked-up text. AddDataSourceViewTables later looks these
        // attributes up by ri.Name using the same exclusion, so the two conditions must stay
        // alike.
        foreach (ReferenceInfo dimensionInfo in tableInfo.Dimensions)
            if (dimensionInfo.DataMember != StringResolver.LookupText(1482857927)) {
                manyToManyAttr = dim.Attributes.Add(dimensionInfo.Name);
                manyToManyAttr.Usage = AttributeUsage.Key;
                manyToManyAttr.Type = AttributeType.Regular;
                manyToManyAttr.OrderBy = OrderBy.Name;
                manyToManyAttr.KeyColumns.Add(
                    CubeSchemaHelpers.CreateDataItem(dsv, tableInfo.Name, dimensionInfo.Name));
                manyToManyAttr.AttributeHierarchyVisible = false;
            }

        //Создание ключевого аттрибута измерения
        if (tableInfo.Attributes.Length > 0) {
            AddKeyAttribute(tableInfo, dsv, dim);
        }
    }

    /// <summary>
    /// Makes one dimension per fact table, named table name plus "MKX" (for table T, "TMKX"). It
    /// has a hidden key attribute and one attribute for each AttributeInfo in attrs. attrs maps
    /// fact column names to AttributeInfo values, as built in AddDataSourceViewTables.
    /// </summary>
    public static Dimension AddFactDimension(Database db, DataSourceView dsv, TableInfo tableInfo, SortedList attrs) {
        Dimension dim = db.Dimensions.Add(tableInfo.Name + CUBE_DIM_MKX_SUFF);
        //Установка типа измерения
        dim.Type = Microsoft.AnalysisServices.DimensionType.Regular;

        //Создание неизвестного члена
        dim.UnknownMember = UnknownMemberBehavior.Visible;

        //Установка имени члена, представляющего весь набор аттрибутов измерения
        dim.AttributeAllMemberName = "Итого";

        //Добавление источника данных, основанного на DSV
        dim.Source = new DataSourceViewBinding(db.Name);

        //Установка режима хранения MOLAP
        dim.StorageMode = DimensionStorageMode.Molap;

        //language
        dim.Language = 1049;

        //Установка key аттрибута
        Microsoft.AnalysisServices.DimensionAttribute attrKey = dim.Attributes.Add("Ключ");
        attrKey.Usage = AttributeUsage.Key;
        attrKey.Type = AttributeType.Regular;
        attrKey.AttributeHierarchyVisible = false;
        // When the table has no key attribute, the key binds to IN_ID, the synthetic column
        // CreateTable adds in that case.
        attrKey.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(dsv, tableInfo.Name, tableInfo.GetKeyAttribute() == null ? IN_ID : tableInfo.GetKeyAttribute().Name));

        //Добавление остальных аттрибутов
        foreach (DictionaryEntry de in attrs) {
            CubeBuilder2.AddAttribute(
                tableInfo, dsv, dim, (AttributeInfo)de.Value);
        }

        return dim;
    }


    //Создает виртуальное представление источника данных
    private static void AddDataSourceViewTables(PackageInfo pkgInfo, Database db, DataSourceView dsv) {
        //Добавление таблиц источника данных и создание измерений
        foreach (TableInfo tableInfo in pkgInfo.Tables)
            if (tableInfo.UseInOlap) {
                // Every OLAP table gets its DSV table in this first pass. Relations are made in a
                // later pass, so a reference may point to a table listed after it.
                CubeBuilder2.CreateTable(dsv, tableInfo);
                if (tableInfo.GetKeyAttribute() != null)
                    CubeBuilder2.CreateStorageDims(db, dsv, tableInfo);
            }

        // sList maps each fact table name to a SortedList of fact column name to AttributeInfo.
        // Only cube dimensions whose DimType equals the looked-up text count. For example, if two
        // cubes use column A of table T and one uses column B, T maps to {A, B} and a single
        // dimension "TMKX" is built.
        SortedList sList = new SortedList();
        TableInfo tiDim;
        foreach (CubeInfo cubeInfo in pkgInfo.Cubes)
            foreach (CubeDimensionInfo cdInfo in cubeInfo.Dimensions)
                if (cdInfo.DimType == StringResolver.LookupText(1482857859)) {
                    SortedList subList;
                    if (sList.ContainsKey(cdInfo.FactTable)) {
                        // The inner list already made for this fact table is reused, so all cubes
                        // add to one set of columns per table.
                        subList = (SortedList)sList.GetByIndex(sList.IndexOfKey(cdInfo.FactTable));
                    } else {
                        subList = new SortedList();
                        sList.Add(cdInfo.FactTable, subList);
                    }
                    // A column already collected for this table is skipped, so duplicates across
                    // cubes keep the first AttributeInfo.
                    if (!subList.ContainsKey(cdInfo.FactColumn)) {
                        // The fact table is resolved through FindDimensionByName, so it must be
                        // found there for FindAttributeByName to be called on it.
                        tiDim = pkgInfo.FindDimensionByName(cdInfo.FactTable);
                        subList.Add(cdInfo.FactColumn, tiDim.FindAttributeByName(cdInfo.FactColumn));
                    }
                }

        // Produces one fact dimension per distinct fact table, in ascending order of table name.
        foreach (DictionaryEntry de in sList) {
            CubeBuilder2.AddFactDimension(
                db, dsv,
                pkgInfo.FindDimensionByName((String)de.Key),
                (SortedList)de.Value);
        }


        //Создание связей измерений
        foreach (TableInfo ti in pkgInfo.Tables) {
            // Tables outside OLAP have no DSV table, so they get no relations or name columns.
            if (ti.UseInOlap) {
                DataTable table = dsv.Schema.Tables[ti.Name];

                //Создание родительских связей для таблиц фактов
                //Создание обычных связей между измерениями
                foreach (ReferenceInfo ri in ti.Dimensions) {
                    // Only references to OLAP dimensions get a relation; a non-OLAP dimension has
                    // no DSV table to look up. The parent side is the dimension's key column and
                    // the child side is this table's reference column.
                    if (ri.Dimension.UseInOlap) {
                        table.ParentRelations.Add(
                            dsv.Schema.Tables[ri.Dimension.Name].Columns[ri.Dimension.GetKeyAttribute().Name],
                            table.Columns[ri.Name]);
                    }
                }
                // Only tables with a key attribute got a storage dimension in CreateStorageDims,
                // so without one there is no dimension to fetch here.
                if (ti.GetKeyAttribute() != null) {
                    Dimension dim = db.Dimensions[ti.Name];
                    //Создание многомерных аттрибутов для измерений
                    foreach (ReferenceInfo ri in ti.Dimensions) {
                        // Self-references are skipped, and so are the references that
                        // CreateStorageDims left out; it created the attribute with this name.
                        if (ri.TypeName != ti.Name && ri.Dimension.UseInOlap && ri.DataMember != StringResolver.LookupText(1482857927)) {
                            DimensionAttribute attribute = dim.Attributes[ri.Name];
                            // Members of the reference attribute keep this table's reference
                            // column as their key. They take their names from the _INAME column of
                            // the referenced dimension's table.
                            attribute.NameColumn = CubeSchemaHelpers.CreateDataItem(dsv, ri.Dimension.Name, CUBE_INAME_PREFULL);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Определение типа ключа по ширине ключа таблицы
    /// </summary>
    internal static Type GetKeyType(TableInfo tableInfo) {
        // Maps KeyWidth 1 to byte and 2 to short. Any other value, including 0 or 4, gives int.
        if (tableInfo.KeyWidth == 1) {
            return typeof(byte);
        }
        if (tableInfo.KeyWidth == 2) {
            return typeof(short);
        }
        return typeof(int);
    }

    /// <summary>
    /// Adds one attribute named attrInfo.Name. Its type comes from an exact, case-sensitive
    /// comparison of AttributeType with four looked-up texts, falling back to Regular. Both
    /// CreateStorageDims and AddFactDimension use it, so it binds to the given table's columns.
    /// </summary>
    internal static DimensionAttribute AddAttribute(TableInfo tableInfo, DataSourceView dsv, Dimension dim, AttributeInfo attrInfo) {
        DimensionAttribute attr = dim.Attributes.Add(attrInfo.Name);

        //Установка типа аттрибута
        if (attrInfo.AttributeType == StringResolver.LookupText(1482857897)) {
            attr.Type = AttributeType.AccountType;
        } else if (attrInfo.AttributeType == StringResolver.LookupText(1482857567)) {
            attr.Type = AttributeType.Account;
        } else if (attrInfo.AttributeType == StringResolver.LookupText(1482857545)) {
            attr.Type = AttributeType.AccountName;
        } else if (attrInfo.AttributeType == StringResolver.LookupText(1482857599)) {
            attr.Type = AttributeType.AccountNumber;
        } else {
            attr.Type = AttributeType.Regular;
        }

        attr.OrderBy = OrderBy.Name;
        // KeyColumn lets the attribute bind to a column with another name. With KeyColumn null, an
        // attribute named "Region" binds to column "Region".
        attr.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(dsv, tableInfo.Name, attrInfo.KeyColumn != null ? attrInfo.KeyColumn : attrInfo.Name));
        attr.AttributeHierarchyVisible = attrInfo.Visible;
        attr.AttributeHierarchyEnabled = attrInfo.HierarchyEnabled;
        attr.AttributeHierarchyOptimizedState = attrInfo.HierarchyOptimized
            ? OptimizationType.FullyOptimized
            : OptimizationType.NotOptimized;

        // The value column is optional and is only bound when ValueColumn is set.
        if (attrInfo.ValueColumn != null) {
            DataItem valueItem = CubeSchemaHelpers.CreateDataItem(dsv, tableInfo.Name, attrInfo.ValueColumn);
            attr.ValueColumn = valueItem;
        }

        return attr;
    }

    /// <summary>
    /// Needs a key attribute on tableInfo, since its name is read unchecked for KeyColumns below.
    /// When a parent attribute exists, the key attribute's name gets the looked-up suffix. This
    /// frees the plain table name for the parent attribute: for table "Dept", the key becomes
    /// "Dept" plus the suffix and the parent attribute becomes "Dept".
    /// </summary>
    internal static DimensionAttribute AddKeyAttribute(TableInfo tableInfo, DataSourceView dsv, Dimension dim) {
        DimensionAttribute keyAttr;
        string suffix = tableInfo.GetParentAttribute() != null ? StringResolver.LookupText(1482857491) : string.Empty;
        keyAttr = dim.Attributes.Add(tableInfo.Name + suffix);
        keyAttr.Usage = AttributeUsage.Key;
        keyAttr.Type = AttributeType.Regular;
        if (tableInfo.GetNameAttribute() != null) {
            keyAttr.NameColumn = CubeSchemaHelpers.CreateDataItem(dsv, tableInfo.Name, tableInfo.GetNameAttribute().Name);
        }
        keyAttr.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(dsv, tableInfo.Name, tableInfo.GetKeyAttribute().Name));
        // MemberNamesUnique on both key and parent attributes comes from the table's UniqueName
        // flag.
        keyAttr.MemberNamesUnique = tableInfo.UniqueName;

        //Создание родительского аттрибута иерархии родитель-потомок
        if (tableInfo.GetParentAttribute() != null) {
            // In a parent-child dimension, the key attribute's own hierarchy is shown only when
            // the parent attribute's HierarchyEnabled is set.
            keyAttr.AttributeHierarchyVisible = tableInfo.GetParentAttribute().AsAttribute().HierarchyEnabled;
            DataItem parentItem = CubeSchemaHelpers.CreateDataItem(dsv, tableInfo.Name, tableInfo.GetParentAttribute().Name);
            DimensionAttribute parentAttr = dim.Attributes.Add(tableInfo.Name);
            // The parent attribute's key is the table's parent column, which points at the key
            // column of the same table and so builds the parent-child hierarchy.
            parentAttr.Usage = AttributeUsage.Parent;
            parentAttr.KeyColumns.Add(parentItem);
            // NonLeafDataHidden keeps data rows that belong to non-leaf members out of view in the
            // hierarchy.
            parentAttr.MembersWithData = MembersWithData.NonLeafDataHidden;
            parentAttr.NamingTemplate = tableInfo.Name + StringResolver.LookupText(1482857476);
            parentAttr.MemberNamesUnique = tableInfo.UniqueName;
            // CreateStorageDims sets the dimension type to Regular before calling here, so in that
            // path this Account branch is not taken.
            if (dim.Type == Microsoft.AnalysisServices.DimensionType.Accounts) {
                parentAttr.Type = AttributeType.Account;
            }

            AttributeInfo attrInfo = tableInfo.GetCustomRollupAttribute();
            if (attrInfo != null) {
                parentAttr.CustomRollupColumn = CubeSchemaHelpers.CreateDataItem(dsv, tableInfo.Name, attrInfo.Name);
                // The rollup column's DataSize comes from the attribute's declared Length.
                parentAttr.CustomRollupColumn.DataSize = attrInfo.Length;
            }

            // attrInfo is reused for a second, independent optional column.
            attrInfo = tableInfo.GetUnaryOperatorAttribute();
            if (attrInfo != null) {
                parentAttr.UnaryOperatorColumn = CubeSchemaHelpers.CreateDataItem(dsv, tableInfo.Name, attrInfo.Name);
            }
        }

        return keyAttr;
    }

    #region Внутренние методы

    /// <summary>
    /// Name of the column on a referenced dimension's table that supplies member names for
    /// reference attributes.
    /// </summary>
    internal const string CUBE_INAME_PREFULL = "_INAME";
    /// <summary>
    /// Appended to a fact table's name to form its fact dimension's name.
    /// </summary>
    internal const string CUBE_DIM_MKX_SUFF = "MKX";

    /// <summary>
    /// Calendar table name; every calendar DataItem in AddCalendarDimension names this table
    /// directly.
    /// </summary>
    internal const string IN_TTAB = "ttab";
    /// <summary>
    /// Name of the synthetic int key column from CreateTable, and the fallback key column in
    /// AddFactDimension.
    /// </summary>
    internal const string IN_ID = "id";

    /// <summary>
    /// Adds the 14-column calendar table. AddCalendarDimension reuses the same looked-up names for
    /// its key columns. Their types here match its DataItems: the year column is short for
    /// SmallInt, quarter, month and decade are byte for UnsignedTinyInt, and the date and week
    /// columns are DateTime for Date.
    /// </summary>
    internal static void AddCalendarTable(DataSourceView dsv) {
        //Создание таблицы календаря
        DataTable dt = dsv.Schema.Tables.Add(IN_TTAB);

        DataColumn column = dt.Columns.Add(StringResolver.LookupText(1482857529));
        column.DataType = typeof(int);

        column = dt.Columns.Add(StringResolver.LookupText(1482857515));
        column.DataType = typeof(System.DateTime);

        column = dt.Columns.Add(StringResolver.LookupText(1482857686));
        column.DataType = typeof(string);

        column = dt.Columns.Add(StringResolver.LookupText(1482857665));
        column.DataType = typeof(short);

        column = dt.Columns.Add(StringResolver.LookupText(1482857676));
        column.DataType = typeof(byte);

        column = dt.Columns.Add(StringResolver.LookupText(1482857720));
        column.DataType = typeof(string);

        column = dt.Columns.Add(StringResolver.LookupText(1482857704));
        column.DataType = typeof(byte);

        column = dt.Columns.Add(StringResolver.LookupText(1482857626));
        column.DataType = typeof(string);

        column = dt.Columns.Add(StringResolver.LookupText(1482857608));
        column.DataType = typeof(System.DateTime);

        column = dt.Columns.Add(StringResolver.LookupText(1482857656));
        column.DataType = typeof(string);

        column = dt.Columns.Add(StringResolver.LookupText(1482857644));
        column.DataType = typeof(byte);

        column = dt.Columns.Add(StringResolver.LookupText(1482858307));
        column.DataType = typeof(string);

        column = dt.Columns.Add(StringResolver.LookupText(1482858362));
        column.DataType = typeof(string);

        column = dt.Columns.Add(StringResolver.LookupText(1482858347), typeof(string));
        // The last column carries one extended property whose key and value are both looked-up
        // texts.
        column.ExtendedProperties[StringResolver.LookupText(1482858267)] = StringResolver.LookupText(1482858298);
    }

    /// <summary>
    /// If a dimension with the same name already exists, it is returned unchanged, so repeated
    /// calls never add a second calendar dimension. A new one is a Time dimension with a hidden
    /// unknown member, unlike the visible one on the storage dimensions.
    /// </summary>
    internal static Dimension AddCalendarDimension(Database db, string dsName) {
        string dimName = Utils.GetSyntacticallyValidName(StringResolver.LookupText(1482858460), typeof(string));

        Dimension dim = db.Dimensions.FindByName(dimName);
        if (dim != null) return dim;

        dim = db.Dimensions.Add(dimName);

        dim.Type = Microsoft.AnalysisServices.DimensionType.Time;

        //Создание неизвестного члена
        dim.UnknownMember = UnknownMemberBehavior.Hidden;

        dim.AttributeAllMemberName = "Итого";

        // BuildDatabase passes ds.Name here, which equals the database name used by the other
        // dimensions' bindings.
        dim.Source = new DataSourceViewBinding(dsName);

        //Установка режима хранения MOLAP
        dim.StorageMode = DimensionStorageMode.Molap;

        dim.ErrorConfiguration = new ErrorConfiguration();
        dim.ErrorConfiguration.KeyErrorLimit = -1;
        dim.ErrorConfiguration.KeyNotFound = ErrorOption.IgnoreError;
        dim.ErrorConfiguration.NullKeyNotAllowed = ErrorOption.IgnoreError;

        string yearAttr = StringResolver.LookupText(1482858445);
        string quarterAttr = StringResolver.LookupText(1482858494);
        string monthAttr = StringResolver.LookupText(1482858387);
        string decadeAttr = StringResolver.LookupText(1482858368);
        string dateAttr = StringResolver.LookupText(1482858423);
        string weekAttr = StringResolver.LookupText(1482858406);
        string dateLevel = StringResolver.LookupText(1482858104);

        string yearColumn = StringResolver.LookupText(1482857665);
        string quarterColumn = StringResolver.LookupText(1482857704);
        string monthColumn = StringResolver.LookupText(1482857676);
        string decadeColumn = StringResolver.LookupText(1482857644);

        //Создание атрибута год
        DimensionAttribute attr = dim.Attributes.Add(yearAttr);
        attr.Usage = AttributeUsage.Regular;
        attr.Type = AttributeType.Years;
        attr.OrderBy = OrderBy.Key;
        // Years are keyed by the year column alone, so each distinct year value is one member.
        attr.KeyColumns.Add(new DataItem(IN_TTAB, yearColumn, OleDbType.SmallInt));
        attr.NameColumn = new DataItem(IN_TTAB, yearColumn);
        attr.AttributeHierarchyVisible = true;

        //Создание атрибута квартал
        attr = dim.Attributes.Add(quarterAttr);
        attr.Usage = AttributeUsage.Regular;
        attr.Type = AttributeType.Quarters;
        attr.OrderBy = OrderBy.Key;
        // Quarters are keyed by year and quarter together, so quarter 1 of two different years
        // gives the keys (y1, 1) and (y2, 1), which are distinct members.
        attr.KeyColumns.Add(new DataItem(IN_TTAB, yearColumn, OleDbType.SmallInt));
        attr.KeyColumns.Add(new DataItem(IN_TTAB, quarterColumn, OleDbType.UnsignedTinyInt));
        attr.NameColumn = new DataItem(IN_TTAB, StringResolver.LookupText(1482857626));
        attr.AttributeHierarchyVisible = true;
        // Each attribute links to the next coarser one (quarter to year, month to quarter, decade
        // to month, date to decade), and this chain backs the levels of the hierarchies below.
        attr.AttributeRelationships.Add(yearAttr);
        attr.AttributeRelationships[yearAttr].RelationshipType = RelationshipType.Flexible;

        //Создание атрибута месяц
        attr = dim.Attributes.Add(monthAttr);
        attr.Usage = AttributeUsage.Regular;
        attr.Type = AttributeType.Months;
        attr.OrderBy = OrderBy.Key;
        // The month key is year plus month, without quarter, which is enough to make each month
        // unique across years.
        attr.KeyColumns.Add(new DataItem(IN_TTAB, yearColumn, OleDbType.SmallInt));
        attr.KeyColumns.Add(new DataItem(IN_TTAB, monthColumn, OleDbType.UnsignedTinyInt));
        attr.NameColumn = new DataItem(IN_TTAB, StringResolver.LookupText(1482857720));
        attr.AttributeHierarchyVisible = true;
        attr.AttributeRelationships.Add(quarterAttr);
        attr.AttributeRelationships[quarterAttr].RelationshipType = RelationshipType.Flexible;

        //Создание атрибута декада
        attr = dim.Attributes.Add(decadeAttr);
        attr.Usage = AttributeUsage.Regular;
        attr.Type = AttributeType.TenDays;
        attr.OrderBy = OrderBy.Key;
        // The decade key needs year, month and decade, since the decade value alone repeats in
        // every month.
        attr.KeyColumns.Add(new DataItem(IN_TTAB, yearColumn, OleDbType.SmallInt));
        attr.KeyColumns.Add(new DataItem(IN_TTAB, monthColumn, OleDbType.UnsignedTinyInt));
        attr.KeyColumns.Add(new DataItem(IN_TTAB, decadeColumn, OleDbType.UnsignedTinyInt));
        attr.NameColumn = new DataItem(IN_TTAB, StringResolver.LookupText(1482858307));
        attr.AttributeHierarchyVisible = true;
        attr.AttributeRelationships.Add(monthAttr);
        attr.AttributeRelationships[monthAttr].RelationshipType = RelationshipType.Flexible;

        // атрибут даты (ключ)
        attr = dim.Attributes.Add(dateAttr);
        // The date is the key attribute, keyed by the DateTime column. It relates both to decade
        // and to week, so both the calendar chain and the week hierarchy reach it.
        attr.Usage = AttributeUsage.Key;
        attr.Type = AttributeType.Date;
        attr.OrderBy = OrderBy.Name;
        attr.KeyColumns.Add(new DataItem(IN_TTAB, StringResolver.LookupText(1482857515), OleDbType.Date));
        attr.NameColumn = new DataItem(IN_TTAB, StringResolver.LookupText(1482858347));
        attr.ValueColumn = new DataItem(IN_TTAB, StringResolver.LookupText(1482858362));
        attr.OrderBy = OrderBy.Key;
        attr.AttributeHierarchyVisible = true;
        attr.AttributeRelationships.Add(decadeAttr);
        attr.AttributeRelationships[decadeAttr].RelationshipType = RelationshipType.Flexible;
        attr.AttributeRelationships.Add(weekAttr);
        attr.AttributeRelationships[weekAttr].RelationshipType = RelationshipType.Flexible;

        //Создание атрибута неделя
        attr = dim.Attributes.Add(weekAttr);
        attr.Usage = AttributeUsage.Regular;
        attr.Type = AttributeType.Weeks;
        attr.OrderBy = OrderBy.Key;
        // Weeks are keyed by a DateTime column of the calendar table, so each distinct value of
        // that column is one week member.
        attr.KeyColumns.Add(new DataItem(IN_TTAB, StringResolver.LookupText(1482857608), OleDbType.Date));
        attr.NameColumn = new DataItem(IN_TTAB, StringResolver.LookupText(1482857656));
        attr.AttributeHierarchyVisible = true;

        // First hierarchy: year, quarter, month, decade, date. Second: year, quarter, month.
        // Third: week, date. The date level has its own name but takes dateAttr as its source.
        Hierarchy hierarchy = dim.Hierarchies.Add(StringResolver.LookupText(1482858069));
        hierarchy.AllMemberName = "Итого";
        hierarchy.Levels.Add(yearAttr).SourceAttributeID = yearAttr;
        hierarchy.Levels.Add(quarterAttr).SourceAttributeID = quarterAttr;
        hierarchy.Levels.Add(monthAttr).SourceAttributeID = monthAttr;
        hierarchy.Levels.Add(decadeAttr).SourceAttributeID = decadeAttr;
        hierarchy.Levels.Add(dateLevel).SourceAttributeID = dateAttr;

        hierarchy = dim.Hierarchies.Add(StringResolver.LookupText(1482858091));
        hierarchy.AllMemberName = "Итого";
        hierarchy.Levels.Add(yearAttr).SourceAttributeID = yearAttr;
        hierarchy.Levels.Add(quarterAttr).SourceAttributeID = quarterAttr;
        hierarchy.Levels.Add(monthAttr).SourceAttributeID = monthAttr;

        hierarchy = dim.Hierarchies.Add(StringResolver.LookupText(1482858032));
        hierarchy.AllMemberName = "Итого";
        hierarchy.Levels.Add(weekAttr).SourceAttributeID = weekAttr;
        hierarchy.Levels.Add(dateLevel).SourceAttributeID = dateAttr;

        return dim;
    }

    /// <summary>
    /// Adds a regular dimension named "cf2_dates" with a single key attribute on "d_id". Its names
    /// come from a looked-up column. It is bound to dsv.Name, while the other dimensions use the
    /// database name. The dimension is not returned; it stays reachable through db.Dimensions.
    /// </summary>
    private static void CreateDates(Database db, DataSourceView dsv) {
        Dimension dateDim = db.Dimensions.Add("cf2_dates");
        dateDim.Type = Microsoft.AnalysisServices.DimensionType.Regular;
        dateDim.UnknownMember = UnknownMemberBehavior.Visible;
        dateDim.AttributeAllMemberName = "Итого";

        dateDim.Source = new DataSourceViewBinding(dsv.Name);

        dateDim.StorageMode = DimensionStorageMode.Molap;

        dateDim.ErrorConfiguration = new ErrorConfiguration();
        dateDim.ErrorConfiguration.KeyErrorLimit = -1;
        dateDim.ErrorConfiguration.KeyNotFound = ErrorOption.IgnoreError;
        dateDim.ErrorConfiguration.NullKeyNotAllowed = ErrorOption.IgnoreError;

        DimensionAttribute attr = dateDim.Attributes.Add("cf2_dates");
        attr.Usage = AttributeUsage.Key;
        attr.Type = AttributeType.Regular;
        attr.OrderBy = OrderBy.Name;
        // The key, name and unary-operator columns are all taken from the "cf2_dates" table of the
        // DSV by name.
        attr.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(dsv, "cf2_dates", "d_id"));
        attr.NameColumn = CubeSchemaHelpers.CreateDataItem(dsv, "cf2_dates", StringResolver.LookupText(1482858190));
        attr.AttributeHierarchyOptimizedState = OptimizationType.FullyOptimized;
        attr.AttributeHierarchyOrdered = true;
        attr.MemberNamesUnique = true;
        attr.UnaryOperatorColumn = CubeSchemaHelpers.CreateDataItem(dsv, "cf2_dates", "d_end_str");
    }
    #endregion
}
