/*
 * Builds an Analysis Services cube object model, driven by the CubeInfo configuration, inside the
 * database that owns an existing data source view. The constructor runs every step in a fixed
 * order. It extends the view's DataSet schema with measure-group tables and relations, then
 * creates the cube and binds its dimensions. For each measure group it builds the measures,
 * dimension links and partition, then adds a drill-through action. Last, it writes the MDX
 * calculation script. _sbCalculationScript is the shared state: CreateCube and CreateMeasureGroup
 * append to it, and AddMdxScript turns it into the script command, so AddMdxScript must run last.
 */
using System;
using System.Text;
using System.Data;
using Microsoft.AnalysisServices;
using Welralix.Olap.Schema;

internal sealed class CubeBuilder
{
    /// <summary>
    /// Конструктор
    /// </summary>
    internal CubeBuilder(CubeInfo pCubeInfo, DataSourceView pDataSourceView, PackageInfo pPackageInfo)
    {
        // The fields are set before any helper runs because every helper reads them; Database
        // comes from the view's parent, so the cube is created in the same database as the view.
        CubeSchema = pCubeInfo;
        SourceView = pDataSourceView;
        PackageSchema = pPackageInfo;
        Database = pDataSourceView.Parent;

        // add measure group tables to the schema
        CreateMeasureTables(false, String.Empty);

        // create cube
        CreateCube();

        // add all dimension into cube
        AddCubeDimensions(true);

        // add all configured Measure Groups
        MeasureGroup mg;
        foreach (MgInfo mgInfo in CubeSchema.MeasureGroups)
        {
            // Every group gets Sum as the base aggregation, an empty suffix, no image key and
            // visible measures; only the edition flag comes from the package.
            mg = CreateMeasureGroup( mgInfo,
                AggregationFunction.Sum, // default aggregation function
                false, 
                String.Empty, // dummy suffix
                false, 
                true, // default visible 
                pPackageInfo.IsStandardEdition);

            // The action is built after its group so that it can read the group's dimensions and
            // find the group's measures in Cube.AllMeasures.
            AddDrillThroughAction( mg );
        }

        // This runs after all groups because it copies the calculation text collected by
        // CreateCube and by every CreateMeasureGroup call.
        AddMdxScript();
    }

	// The cube object with the analysis cube parameters
	internal Cube Cube;

	// The database where the cube is maintained
	internal Database Database;

    // The datasetView where the analysis objects are maintained
    internal DataSourceView SourceView;

	// The internal cubeInfo object that contains the configuration of the targeted analysis cube
	internal CubeInfo CubeSchema;

    // A packageInfo object that encapsulates the solution description
    internal PackageInfo PackageSchema;

    // The text of the cube calculation script
    private StringBuilder _sbCalculationScript = new StringBuilder();

	/// <summary>
	/// Возвращает синтаксически корректное имя объекта
	/// </summary>
	internal string GetObjectName(object pObject)
	{
		string name;
		// Dispatches on runtime type: a package yields its destination database name, a cube or
		// NamedElementInfo its Name, a string itself, and every result is passed through
		// GetSyntacticallyValidName.
		if (pObject is PackageInfo)
		{
			name = ((PackageInfo)pObject).DestDatabaseName;
		}
		else if (pObject is Cube)
		{
			name = ((Cube)pObject).Name;
		}
		else if (pObject is NamedElementInfo)
		{
			name = ((NamedElementInfo)pObject).Name;
		}
		else if (pObject is string)
		{
			name = (string)pObject;
		}
		else
		{
			// Any other type ends here, and so does null, since every is test fails for a null
			// reference.
			throw new Exception(StringResolver.LookupText(1482858217));
		}
		return Utils.GetSyntacticallyValidName(name, typeof(string));
	}

	/// <summary>
	/// Method that adds the schema information 
	/// </summary>
	internal void CreateMeasureTables(bool pIsParent, string pSuffix)
	{
		string tableName;
		DataTable dataTable;
		string dimColumnName;
		DataColumn dimColumn;

		foreach (MgInfo mgInfo in CubeSchema.MeasureGroups)
		{
			// The table is looked up by the cleaned group name plus pSuffix and reused if present,
			// so repeated calls only add what is missing.
			tableName = GetObjectName(mgInfo) + pSuffix;
				
			if (SourceView.Schema.Tables.Contains(tableName))
			{
				dataTable = SourceView.Schema.Tables[tableName];
			}
			else
			{
				dataTable = SourceView.Schema.Tables.Add(tableName);
			}

			// Each measure column is added once and typed Decimal; a column that already exists
			// keeps its current type.
			foreach (MgMeasureInfo  mgMeasureInfo in mgInfo.Measures)
			{
				if (!dataTable.Columns.Contains(mgMeasureInfo.Column))
				{
					DataColumn column = dataTable.Columns.Add(mgMeasureInfo.Column);
					column.DataType = typeof(Decimal);
				}
			}

			foreach (ReferenceInfo referenceInfo in CubeSchema.Dimensions)
			{
				// Only references with a non-empty DataMember get a key column and a relation; a
				// new column's type follows the referenced dimension's key as returned by
				// CubeBuilder2.GetKeyType.
				if (!string.IsNullOrEmpty(referenceInfo.DataMember))
				{
					dimColumnName = Utils.GetSyntacticallyValidName(GetObjectName(referenceInfo), typeof(string));
					if (!dataTable.Columns.Contains(dimColumnName))
					{
						dimColumn = dataTable.Columns.Add(dimColumnName);
                        dimColumn.DataType = CubeBuilder2.GetKeyType(referenceInfo.Dimension);
					}
					else
					{
						// An existing column is reused as the relation's child rather than being
						// added again.
						dimColumn = dataTable.Columns[dimColumnName];
					}
					// The relation name joins group name, suffix and column name; the parent is
					// the primary key column of the dimension's table, which must already be in
					// the schema under the dimension's name.
					SourceView.Schema.Relations.Add(GetObjectName(mgInfo) + pSuffix + dimColumn.ColumnName, 
						SourceView.Schema.Tables[referenceInfo.Dimension.Name].Columns[referenceInfo.Dimension.GetPK().Name], dimColumn);
				}
			}
		}
	}

	/// <summary>
	/// Method that creates a new analysis cube
	/// </summary>
	private void CreateCube()
	{
		// The header text is written when the cube is created, so it precedes every fragment added
		// later by CreateMeasureGroup and the configured calculation appended in AddMdxScript.
		_sbCalculationScript.AppendLine(StringResolver.LookupText(1482850564));

		Cube = Database.Cubes.Add(CubeSchema.Name);
		// The cube reads from the view prepared above and keeps its data in MOLAP storage.
		Cube.Source = new DataSourceViewBinding(SourceView.Name);
		Cube.StorageMode = StorageMode.Molap;
		Cube.ErrorConfiguration = new ErrorConfiguration();
		// A KeyErrorLimit of -1 removes the limit on key errors, and missing or null keys are
		// ignored, so processing continues past facts whose keys match no dimension member.
		Cube.ErrorConfiguration.KeyErrorLimit = -1;
		Cube.ErrorConfiguration.KeyNotFound = ErrorOption.IgnoreError;
		Cube.ErrorConfiguration.NullKeyNotAllowed = ErrorOption.IgnoreError;
	}


	/// <summary>
	/// Adds a default drill-through action on cells for one measure group; its ID and name both
	/// carry the group name, so each group gets its own action.
	/// </summary>
	private void AddDrillThroughAction( MeasureGroup pMG )
	{
		DrillThroughAction drillAction = 
			new DrillThroughAction(StringResolver.LookupText(1482850618) + pMG.Name, StringResolver.LookupText(1482850773) + pMG.Name);
			
		drillAction.Type = ActionType.DataSet;
		drillAction.TargetType = ActionTargetType.Cells;
		drillAction.Target = StringResolver.LookupText(1482850806) + pMG.Name + StringResolver.LookupText(1482850707);
		drillAction.Caption = StringResolver.LookupText(1482850712);
		drillAction.Default = true;
		drillAction.Condition = StringResolver.LookupText(1482850751);

		CubeAttributeBinding cubeAttributeBinding;

		// Every dimension linked to the group contributes its key attribute, bound with
		// AttributeBindingType.All.
		foreach (MeasureGroupDimension measureGroupDimension in pMG.Dimensions)
		{
			cubeAttributeBinding = new CubeAttributeBinding();
			cubeAttributeBinding.CubeID = Cube.ID;
			cubeAttributeBinding.CubeDimensionID = measureGroupDimension.CubeDimensionID;
			cubeAttributeBinding.AttributeID = measureGroupDimension.Dimension.KeyAttribute.ID ;
			cubeAttributeBinding.Type = AttributeBindingType.All;

			drillAction.Columns.Add(cubeAttributeBinding);
		}

		MeasureBinding measureBinding;
		foreach (Measure measure in Cube.AllMeasures)
		{
			// Only measures owned by this group are listed, skipping names that contain the two
			// suffix texts that CreateMeasureGroup gives its FirstChild and LastChild derived
			// measures.
			if (measure.Parent == pMG 
				&& !measure.Name.Contains(StringResolver.LookupText(1482850730)) 
				&& !measure.Name.Contains(StringResolver.LookupText(1482850393)) )
			{
				measureBinding = new MeasureBinding();
				measureBinding.MeasureID = measure.ID;
				drillAction.Columns.Add(measureBinding);
			}
		}

		// The action is attached to the cube only after all its columns are collected.
		Cube.Actions.Add(drillAction);
		
	}
    /// <summary>
    /// Добавляет все размерные элементы в куб
    /// </summary>
    private void AddCubeDimensions(bool pAutoAddParent)
    {
        // Each configured dimension is matched on DimType against three fixed texts; any other
        // value throws with the dimension's name in the message.
        Database database = Cube.Parent;
        Dimension bindDimension;
        TableInfo tableInfo;
        CubeDimension cubeDimension;

        // Add all dimensions 
        foreach (CubeDimensionInfo cubeDimensionInfo in CubeSchema.Dimensions)
        {
            if (cubeDimensionInfo.DimType == StringResolver.LookupText(1482850380))
            {
                // First kind: the package table found by type name identifies the database
                // dimension, which is added under the cleaned configured name and ID.
                tableInfo = PackageSchema.FindDimension(cubeDimensionInfo.TypeName);

                bindDimension = database.Dimensions.GetByName(tableInfo.Name);

                // add cube dimension (id, name, cubeID)
                cubeDimension = Cube.Dimensions.Add(
                        bindDimension.ID,
                        Utils.GetSyntacticallyValidName(GetObjectName(cubeDimensionInfo), typeof(string)),
                        Utils.GetSyntacticallyValidID(GetObjectName(cubeDimensionInfo), typeof(string)));

                // Hide all non key attribute visibility 
                foreach (CubeAttribute cAttr in cubeDimension.Attributes)
                {
                    // A regular attribute stays visible only if it is visible in the database
                    // dimension and listed as visible for this configured dimension; non-regular
                    // attributes keep their defaults.
                    if (cAttr.Attribute.Usage == AttributeUsage.Regular)
                    {
                        cAttr.AttributeHierarchyVisible = cAttr.Attribute.AttributeHierarchyVisible &&
                            cubeDimensionInfo.HasVisibleAttribute(cAttr.AttributeID);
                    }
                }
            }
            else if (cubeDimensionInfo.DimType == StringResolver.LookupText(1482857859))
            {
                // Second kind binds the database dimension named after the fact table plus a fixed
                // suffix; the FindByName check keeps it to one cube dimension per fact table even
                // when several entries share that table.
                bindDimension = database.Dimensions.GetByName(cubeDimensionInfo.FactTable + StringResolver.LookupText(1482857979));
                if (Cube.Dimensions.FindByName(cubeDimensionInfo.FactTable + StringResolver.LookupText(1482857979)) == null)
                {
                    Cube.Dimensions.Add(bindDimension.ID,
                        cubeDimensionInfo.FactTable + StringResolver.LookupText(1482857979),
                        cubeDimensionInfo.FactTable + StringResolver.LookupText(1482857979));
                }
            }
            else if (cubeDimensionInfo.DimType == StringResolver.LookupText(1482850426))
            {
                // Third kind binds the shared database dimension that is also added below, here
                // under the configured dimension's own name, with the same visibility filter.
                bindDimension = database.Dimensions.GetByName(StringResolver.LookupText(1482858460));

                cubeDimension = Cube.Dimensions.Add(
                        bindDimension.ID,
                        Utils.GetSyntacticallyValidName(GetObjectName(cubeDimensionInfo), typeof(string)),
                        Utils.GetSyntacticallyValidID(GetObjectName(cubeDimensionInfo), typeof(string)));

                foreach (CubeAttribute cAttr in cubeDimension.Attributes)
                {
                    if (cAttr.Attribute.Usage == AttributeUsage.Regular)
                    {
                        cAttr.AttributeHierarchyVisible = cAttr.Attribute.AttributeHierarchyVisible &&
                            cubeDimensionInfo.HasVisibleAttribute(cAttr.AttributeID);
                    }
                }
            }
            else
            {
                throw new Exception(StringResolver.LookupText(1482850401) + cubeDimensionInfo.Name + StringResolver.LookupText(1482850308));
            }
        }

        // Add additional shared dimension
        bindDimension = database.Dimensions.GetByName(StringResolver.LookupText(1482858460));
        // The shared dimension is always added once more under its own fixed name, after all
        // configured dimensions.
        Cube.Dimensions.Add(bindDimension.ID,
            StringResolver.LookupText(1482858460),
            StringResolver.LookupText(1482858460));

        // When pAutoAddParent is false, two hierarchies and three attributes of that shared cube
        // dimension are disabled, hidden or left unoptimized; the constructor passes true, so this
        // only happens for other callers.
        if (!pAutoAddParent)
        {
            Cube.Dimensions[StringResolver.LookupText(1482858460)].Hierarchies[StringResolver.LookupText(1482858032)].Enabled = false;
            Cube.Dimensions[StringResolver.LookupText(1482858460)].Attributes[StringResolver.LookupText(1482858406)].AttributeHierarchyEnabled = false;
            Cube.Dimensions[StringResolver.LookupText(1482858460)].Attributes[StringResolver.LookupText(1482858423)].AttributeHierarchyOptimizedState = OptimizationType.NotOptimized;
            Cube.Dimensions[StringResolver.LookupText(1482858460)].Attributes[StringResolver.LookupText(1482858368)].AttributeHierarchyOptimizedState = OptimizationType.NotOptimized;
            Cube.Dimensions[StringResolver.LookupText(1482858460)].Hierarchies[StringResolver.LookupText(1482858069)].Visible = false;
        }
    }

    /// <summary>
    /// Метод, добавляющий группу мер
    /// </summary>
    internal MeasureGroup CreateMeasureGroup(
        MgInfo pMgInfo
        , AggregationFunction pAggregationFunction
        , bool pHasImageColumn
        , string pSuffix
        , bool pIgnoreImages
        , bool pIsVisible
        , bool pStandardEdition
        )
    {
        // The group is added under its configured name, stored as MOLAP and processed in regular
        // mode.
        var mg = Cube.MeasureGroups.Add(pMgInfo.Name);

        mg.StorageMode = StorageMode.Molap;
        mg.ProcessingMode = ProcessingMode.Regular;
        mg.Type = MeasureGroupType.Sales;


        // содержит имя типа связанного кубического измерения
        string sItems = string.Empty;

        // sItems takes the type name of the cube dimension linked through a dimension of the
        // marked kind. If several match, the last one wins, and if none match it stays empty. It
        // later fills a placeholder in some script fragments.
        foreach (MgDimensionInfo mgDimInfo in pMgInfo.Dimensions)
        {
            // if the MG dimension is of this kind, then get the type name of the 
            // cubic dimension 
            if (mgDimInfo.Kind == StringResolver.LookupText(1482850341))
            {
                sItems = CubeSchema.FindDimension(mgDimInfo.LinkedCubeDim).TypeName;
            }
        }

        // добавляем все меры факта

        foreach (MgMeasureInfo mgMeasureInfo in pMgInfo.Measures)
        {
            // The base measure is named Column plus pSuffix, reads the source column of the fact
            // table and uses the aggregation passed in.
            var m = CreateMeasure(mgMeasureInfo.Column + pSuffix
                                , pAggregationFunction
                                , pMgInfo.FactTableName,
                                 mg
                                , mgMeasureInfo.Column
                                , mgMeasureInfo.DisplayFolder
                                , mgMeasureInfo.Format
                                );

            m.Visible = pIsVisible;

            // если меры надо расширить
            if (mgMeasureInfo.AggregationFunction != null)
            {
                // A non-null AggregationFunction holds a separator-delimited list of suffixes, and
                // each suffix yields a derived measure, script text or both.
                int index = 0;

                // Suffixes are keys of a SortedList, so duplicates are dropped and later steps
                // handle them in key order rather than input order.
                var children = new System.Collections.SortedList();

                string sAgg = mgMeasureInfo.AggregationFunction;
                string suffix;

                // Each pass takes the trimmed text before the first separator as a token and keeps
                // the trimmed rest; with no separator left, the rest is the last token. With S as
                // the separator, "B S A S B" gives tokens B, A, B, and the list ends as A, B.
                while (sAgg.Length > 0)
                {
                    index = sAgg.IndexOf(StringResolver.LookupText(1482850519));

                    suffix = index == -1
                                     ? sAgg.Trim()
                                     : sAgg.Substring(0, index).Trim();
                    sAgg = index == -1
                               ? string.Empty
                               : sAgg.Substring(index + 1).Trim();

                    if (suffix.StartsWith(suffix) &&
                        !children.ContainsKey(suffix))
                    {
                        children.Add(suffix, suffix);
                    }
                    // A token starting with the first-child text also adds that bare text, so the
                    // FirstChild child exists even when only a longer variant was listed.
                    if (suffix.StartsWith(StringResolver.LookupText(1482850730)) && !children.ContainsKey(StringResolver.LookupText(1482850730)))
                    {
                        children.Add(StringResolver.LookupText(1482850730), StringResolver.LookupText(1482850730));
                    }
                    // The last-child text is added when a token starts with it, or on standard
                    // edition when a token starts with the first-child text, because && binds
                    // tighter than ||.
                    if (suffix.StartsWith(StringResolver.LookupText(1482850393)) ||
                        suffix.StartsWith(StringResolver.LookupText(1482850730)) && pStandardEdition)
                    {
                        if (!children.ContainsKey(StringResolver.LookupText(1482850393)))
                        {
                            children.Add(StringResolver.LookupText(1482850393), StringResolver.LookupText(1482850393));
                        }
                    }
                }
                sAgg = mgMeasureInfo.AggregationFunction;

                // measureBaseName has the same shape as the names CreateMeasure builds (group
                // name, separator, measure name), so with an empty pSuffix it matches the base
                // measure's name for use in the script.
                var measureBaseName = mg.Name + StringResolver.LookupText(1482850682) + mgMeasureInfo.Column;


                // One fragment for the base measure is written before the fragments of its
                // children.
                _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482850527), measureBaseName);

                for (int i = 0; i < children.Count; i++)
                {
                    suffix = (string)children.GetByIndex(i);
                    // A child's storage column and measure name are Column, a second separator and
                    // the suffix.
                    var measureName = mgMeasureInfo.Column + StringResolver.LookupText(1482850504) + suffix;
                    AggregationFunction aggregation;

                    // The first-child and last-child suffixes map to FirstChild and LastChild
                    // aggregation; every other suffix is summed.
                    if (suffix == StringResolver.LookupText(1482850730))
                    {
                        aggregation = AggregationFunction.FirstChild;

                    }
                    else if (suffix == StringResolver.LookupText(1482850393))
                    {
                        aggregation = AggregationFunction.LastChild;
                    }
                    else
                    {
                        aggregation = AggregationFunction.Sum;
                    }

                    // On standard edition the first-child child gets no stored column and no
                    // measure, and exists only as the seven script fragments written below.
                    if (!(suffix == StringResolver.LookupText(1482850730) && pStandardEdition))
                    {
                        // Получаем ссылку в хранилище и проверяем наличие меры
                        var dataSourceView = Cube.Parent.DataSourceViews[0];

                        var table = dataSourceView.Schema.Tables[pMgInfo.FactTableName];

                        if (!table.Columns.Contains(measureName))
                        {
                            var dataColumn = table.Columns.Add(measureName
                                                          , table.Columns[mgMeasureInfo.Column].DataType);
                            // The added column is tagged with a fixed extended property so it can
                            // be told apart from columns that came from the source.
                            dataColumn.ExtendedProperties[StringResolver.LookupText(1482858267)] = StringResolver.LookupText(1482850544);
                        }
                    }

                    if (suffix == StringResolver.LookupText(1482850730))
                    {
                        // On standard edition the first-child result is computed in script,
                        // through seven fragments built from the base name and suffix.
                        if (pStandardEdition)
                        {
                            _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482850559), measureBaseName, suffix);
                            _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482850494), measureBaseName, suffix);
                            _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482851264), measureBaseName, suffix);
                            _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482850926), measureBaseName, suffix);
                            _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482850992), measureBaseName, suffix);
                            _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482851807), measureBaseName, suffix);
                            _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482851427), measureBaseName, suffix);
                        }
                        else
                        {
                            // Other editions use a single fragment that takes two extra fixed
                            // texts besides the base name and suffix.
                            _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482851461),
                                measureBaseName,
                                suffix,
                                StringResolver.LookupText(1482852289),
                                StringResolver.LookupText(1482852297));
                        }
                    }
                    else if (suffix == StringResolver.LookupText(1482850393))
                    {
                        _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482852337),
                            measureBaseName,
                            suffix,
                            StringResolver.LookupText(1482852289),
                            StringResolver.LookupText(1482852297));
                    }
                    else if (suffix == StringResolver.LookupText(1482851891))
                    {
                        // These three suffixes use fragments filled only with the base name and
                        // suffix.
                        _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482851878), measureBaseName, suffix);
                    }
                    else if (suffix == StringResolver.LookupText(1482852681))
                    {
                        _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482852732), measureBaseName, suffix);
                    }
                    else if (suffix == StringResolver.LookupText(1482852743))
                    {
                        _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482852794), measureBaseName, suffix);
                    }
                    else if (suffix == StringResolver.LookupText(1482852424))
                    {
                        // These four suffixes also pass sItems; when no dimension of the marked
                        // kind was found, that placeholder is filled with empty text.
                        _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482852451), measureBaseName, suffix, sItems);
                    }
                    else if (suffix == StringResolver.LookupText(1482853145))
                    {
                        _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482853168), measureBaseName, suffix, sItems);
                    }
                    else if (suffix == StringResolver.LookupText(1482853074))
                    {
                        _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482853061), measureBaseName, suffix, sItems);
                    }
                    else if (suffix == StringResolver.LookupText(1482853858))
                    {
                        _sbCalculationScript.AppendFormat(StringResolver.LookupText(1482853781), measureBaseName, suffix, sItems);
                    }


                    // The same standard-edition exclusion applies here. Every other child becomes
                    // a measure with the chosen aggregation over the column added above, and a
                    // suffix matching none of the branches above gets this measure but no script
                    // text.
                    if (!(suffix == StringResolver.LookupText(1482850730) && pStandardEdition))
                        CreateMeasure(mgMeasureInfo.Column + StringResolver.LookupText(1482850504) + suffix
                                   , aggregation
                                   , pMgInfo.FactTableName,
                                   mg
                                   , mgMeasureInfo.Column + StringResolver.LookupText(1482850504) + suffix
                                   , mgMeasureInfo.DisplayFolder
                                   , mgMeasureInfo.Format
                                    );

                }
            }
        }

        // Link MG dimensions
        foreach (MgDimensionInfo mgDimInfo in pMgInfo.Dimensions)
        {
            // The first pass links each configured dimension by kind to time, linked, degenerate
            // or regular handling; only the first entry in Links supplies the fact key column.
            if (mgDimInfo.Kind == StringResolver.LookupText(1482853558))
            {
                AddTimeDimension(mg, pMgInfo.FactTableName);
            }
            else if (mgDimInfo.Kind == StringResolver.LookupText(1482850426))
            {
                // The image key is used only when the group has an image column and images are not
                // ignored, which never holds in the constructor's calls.
                AddLinkedDimension(mg, mgDimInfo.LinkedCubeDim, pMgInfo.FactTableName, mgDimInfo.Links[0].FactFKColumn, pHasImageColumn && !pIgnoreImages);
            }
            else if (mgDimInfo.Kind == StringResolver.LookupText(1482853537))
            {
                AddDegenerateDimension(mg, pMgInfo.FactTableName);
            }
            else
            {
                AddRegularDimension(mg, GetObjectName(mgDimInfo.LinkedCubeDim), pMgInfo.FactTableName, GetObjectName(mgDimInfo.Links[0].FactFKColumn));
            }
        }

        // Link MG reference dimensions
        foreach (MgDimensionInfo mgDimInfo in pMgInfo.Dimensions)
        {
            // The second pass covers two kinds. Each reference of the dimension's type becomes a
            // reference dimension when its DataMember differs from a fixed text and its name is a
            // visible attribute of the configured dimension.
            if (mgDimInfo.Kind == StringResolver.LookupText(1482853548) || mgDimInfo.Kind == StringResolver.LookupText(1482850341))
            {
                var cubeDimensionInfo = CubeSchema.FindDimension(mgDimInfo.LinkedCubeDim);
                var t = PackageSchema.FindDimensionByName(cubeDimensionInfo.TypeName);

                foreach (ReferenceInfo referenceInfo in t.Dimensions)
                {
                    if (referenceInfo.DataMember != StringResolver.LookupText(1482857927) &&
                        cubeDimensionInfo.HasVisibleAttribute(referenceInfo.Name))
                    {
                        AddReferenceDimension(mg, cubeDimensionInfo, referenceInfo);
                    }
                }
            }
        }

        // The partition is added last; it loads the group from its fact table.
        AddPartition(mg, pMgInfo.FactTableName);

        return mg;
    }



	/// <summary>
	/// Связывает группу мер с вырожденным измерением таблицы фактов
	/// </summary>
	private void AddDegenerateDimension(MeasureGroup pMG, string pFactTableName)
	{
		// Finds the per-fact-table cube dimension that AddCubeDimensions added; GetByName expects
		// it to be present.
		CubeDimension cDim = pMG.Parent.Dimensions.GetByName(pFactTableName + StringResolver.LookupText(1482857979));

		// The ID check skips linking when the group already has this dimension, so repeated
		// degenerate entries link only once.
		if (pMG.Dimensions.Find(cDim.ID) == null)
		{
			MeasureGroupAttribute mg_dim_elementAtt;
			DegenerateMeasureGroupDimension mgDimension = new 
				DegenerateMeasureGroupDimension(cDim.ID);

			//Добавляем измерение в группу мер
			pMG.Dimensions.Add(mgDimension);

			mg_dim_elementAtt = mgDimension.Attributes.Add(cDim.Dimension.KeyAttribute.ID);
			mg_dim_elementAtt.Type = MeasureGroupAttributeType.Granularity;
			// The fact key column takes its ID from the first key column of the dimension's key
			// attribute, whose source must be a ColumnBinding for the cast to succeed; null keys
			// map to the unknown member.
			mg_dim_elementAtt.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(SourceView, pFactTableName,
				((ColumnBinding)cDim.Dimension.KeyAttribute.KeyColumns[0].Source).ColumnID));
			mg_dim_elementAtt.KeyColumns[0].NullProcessing = NullProcessing.UnknownMember;
		}
	}



	/// <summary>
	/// Метод, линкующий группу мер со связанным измерением
	/// </summary>
    private void AddLinkedDimension(MeasureGroup pMG, string pCubeDimName, string pFactTableName, string pFactColumnFK, bool pHasImages)
	{
		// The linked cube dimension must already exist in the group's cube under pCubeDimName.
		CubeDimension  cDim = pMG.Parent.Dimensions.GetByName(pCubeDimName);

		RegularMeasureGroupDimension mgDimension = new 
			RegularMeasureGroupDimension(cDim.ID);

		//Добавляем измерение в группу мер
		pMG.Dimensions.Add(mgDimension);

		MeasureGroupAttribute mg_dim_elementAtt;

        // With pHasImages the granularity is a specific named attribute with a two-part key taken
        // from two fixed fact columns, and the early return means pFactColumnFK is ignored.
        if (pHasImages)
        {
            // добавляем аттрибут с составным ключом
            mg_dim_elementAtt = mgDimension.Attributes.Add(cDim.Dimension.Attributes.GetByName(StringResolver.LookupText(1482858387)).ID);
            mg_dim_elementAtt.Type = MeasureGroupAttributeType.Granularity;
            mg_dim_elementAtt.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(SourceView, pFactTableName, StringResolver.LookupText(1482850658)));
            mg_dim_elementAtt.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(SourceView, pFactTableName, StringResolver.LookupText(1482850579)));
            mg_dim_elementAtt.KeyColumns[0].NullProcessing = NullProcessing.UnknownMember;
            mg_dim_elementAtt.KeyColumns[1].NullProcessing = NullProcessing.UnknownMember;
            return;
        }

        // Otherwise the key attribute binds to the given foreign key column, and null keys go to
        // the unknown member.
        mg_dim_elementAtt = mgDimension.Attributes.Add(cDim.Dimension.KeyAttribute.ID);
        mg_dim_elementAtt.Type = MeasureGroupAttributeType.Granularity;
        mg_dim_elementAtt.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(SourceView, pFactTableName, pFactColumnFK));
        mg_dim_elementAtt.KeyColumns[0].NullProcessing = NullProcessing.UnknownMember;
	}


	/// <summary>
	/// Метод, линкующий группы мер и обычные размерные элементы измерения
	/// </summary>
	/// <param name="pMG">Группа мер</param>
	/// <param name="pDimName">Имя кубического измерения</param>
	/// <param name="pFactTableName">Факты</param>
	/// <param name="pSubKeyAtt">Внешний ключ, ссылающийся на измерение</param>
	private void AddRegularDimension(MeasureGroup pMG, string pDimName, string pFactTableName, string pSubKeyAtt)
	{
		// The cube dimension is looked up by its cleaned name, so AddCubeDimensions must have
		// added it under that name.
		CubeDimension cDim = Cube.Dimensions.GetByName(pDimName);

		RegularMeasureGroupDimension mgDimension = new RegularMeasureGroupDimension(cDim.ID);

		pMG.Dimensions.Add(mgDimension);

		MeasureGroupAttribute mg_dim_elementAtt = mgDimension.Attributes.Add(cDim.Dimension.KeyAttribute.ID);
		mg_dim_elementAtt.Type = MeasureGroupAttributeType.Granularity;
		// Add returns the position of the new key column, which then gets unknown-member handling
		// for nulls.
		int keyIndex = mg_dim_elementAtt.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(SourceView, pFactTableName, pSubKeyAtt));
		mg_dim_elementAtt.KeyColumns[keyIndex].NullProcessing = NullProcessing.UnknownMember;
	}

	/// <summary>
	/// Добавить связь с кубическим измерением через второстепенную ссылку.
	/// </summary>
	private void AddReferenceDimension(
        MeasureGroup pMG
        , ReferenceInfo pCubeDimInfo
        , ReferenceInfo pRefInfo)
	{
		// The reference's type name selects the package table whose name identifies the database
		// dimension.
		TableInfo tInfo = PackageSchema.FindDimension(pRefInfo.TypeName);
		Dimension bDim = Database.Dimensions.GetByName(tInfo.Name);

        string refName = pRefInfo.Name;
        // The reference cube dimension is named after the intermediate cube dimension plus the
        // reference name, for example Store, separator, City; it is created once and reused by
        // later measure groups.
        string dimName = GetObjectName(pCubeDimInfo) + StringResolver.LookupText(1482850682) + refName;
        
        CubeDimension cubeDimension = Cube.Dimensions.FindByName(dimName);
        if (cubeDimension == null)
        {
            cubeDimension = Cube.Dimensions.Add(
                bDim.ID,
                dimName,
                dimName);
        }

        // The intermediate is the cube dimension of pCubeDimInfo, and it must have an attribute
        // named like the reference, which becomes the intermediate granularity attribute.
        CubeDimension cDim = Cube.Dimensions.GetByName(GetObjectName(pCubeDimInfo));

        ReferenceMeasureGroupDimension refmgd = new ReferenceMeasureGroupDimension();
        refmgd.CubeDimensionID = cubeDimension.ID;
            
        //Устанавливаем ссылку измерения  на ключевой атрибут
        MeasureGroupAttribute mgdAtt = refmgd.Attributes.Add(cubeDimension.Dimension.KeyAttribute.ID);

        mgdAtt.Type = MeasureGroupAttributeType.Granularity;
        //Ссылаемся на промежуточное измерение
        refmgd.IntermediateCubeDimensionID = cDim.ID;
        //атрибут промежуточного измерения
        refmgd.IntermediateGranularityAttributeID = cDim.Dimension.Attributes.GetByName(pRefInfo.Name).ID;

        // Regular materialization resolves the reference through the intermediate dimension.
        refmgd.Materialization = ReferenceDimensionMaterialization.Regular;
        
        pMG.Dimensions.Add(refmgd);
	}
    /// <summary>
    /// Связывает группу мер с общим измерением
    /// </summary>
	private void AddTimeDimension(MeasureGroup pMG, string pFactTableName)
	{
		// The time dimension is found in the database by a fixed name and added to the cube once,
		// so later groups reuse it.
		Dimension bindDim = pMG.ParentDatabase.Dimensions.GetByName(StringResolver.LookupText(1482858029));
		if (Cube.Dimensions.FindByName(StringResolver.LookupText(1482858029)) == null)
		{
			Cube.Dimensions.Add(bindDim.ID, StringResolver.LookupText(1482858029), StringResolver.LookupText(1482858029));
		}

		CubeDimension cDim = pMG.Parent.Dimensions.GetByName(StringResolver.LookupText(1482858029));
		RegularMeasureGroupDimension mgDimension = new RegularMeasureGroupDimension(cDim.ID);

		//Добавляем измерение в группу мер
		pMG.Dimensions.Add(mgDimension);

		MeasureGroupAttribute rawsAtt;

		// используется ключ сущности
		rawsAtt = mgDimension.Attributes.Add(cDim.Dimension.KeyAttribute.ID);
		rawsAtt.Type = MeasureGroupAttributeType.Granularity;
	    // The fact table must have a key column whose name is the same fixed text as the time
	    // dimension's name.
	    rawsAtt.KeyColumns.Add(CubeSchemaHelpers.CreateDataItem(SourceView, pFactTableName, StringResolver.LookupText(1482858029)));
		rawsAtt.KeyColumns[0].NullProcessing = NullProcessing.UnknownMember;
	}

    /// <summary>
    /// Добавление меры
    /// </summary>
    internal static Measure CreateMeasure
        (
        string pName,
        AggregationFunction pAggregationFunction,
        string pTableName,
        MeasureGroup pMG,
        string pColumnName,
        string pDisplayFolder,
        string pFormat
        )
	{
		// The group name prefix keeps measures with the same pName in different groups from
		// sharing a name.
		Measure m = new Measure(pMG.Name + StringResolver.LookupText(1482850682) + pName);
		m.AggregateFunction = pAggregationFunction;
		// FormatString ends up as pFormat, because that assignment comes last.
		m.FormatString = StringResolver.LookupText(1482854234);
        m.DisplayFolder = pDisplayFolder;
	    m.FormatString = pFormat;
		
		Cube cube = pMG.Parent;
		// The source is looked up in the first data source view of the cube's database;
		// CreateDataItem yields null when the column is absent.
		m.Source = CubeSchemaHelpers.CreateDataItem(cube.Parent.DataSourceViews[0], pTableName, pColumnName);
		pMG.Measures.Add(m);
        return m;
	}
    /// <summary>
    /// Добавляет партицию в группу мер
    /// </summary>
    /// <remarks>
    /// предназначена для загрузки группы мер из таблицы фактов
    /// </remarks>
	internal void AddPartition(MeasureGroup pMG, string  pFactTableName)
	{
		// The partition is named after the group, stored as MOLAP and bound to a query on the
		// database's first data source, with the fact table name filled into a format text.
		Partition dimPart = pMG.Partitions.Add(pMG.Name);
		dimPart.StorageMode = StorageMode.Molap;
		dimPart.Source = new QueryBinding( Cube.Parent.DataSources[0].ID,
			String.Format(StringResolver.LookupText(1482854213), pFactTableName));
	}

	/// <summary>
	/// Create calculations 
	/// </summary>
	private void AddMdxScript()
	{
		// Only one script is created, and its fixed name is what the indexer below uses to reach
		// it again.
		MdxScript script = new MdxScript(StringResolver.LookupText(1482854245), StringResolver.LookupText(1482854245));
		Cube.MdxScripts.Add(script);

		Command command = new Command();
		// Appends the expression of the first configured calculation with a fixed token replaced
		// by newlines, so CubeSchema.Calculations needs at least one entry.
		_sbCalculationScript.Append(CubeSchema.Calculations[0].Expression.Replace(StringResolver.LookupText(1482857255), System.Environment.NewLine));

		// The command takes the full accumulated text: the header, every measure-group fragment
		// and the configured calculation.
		command.Text = _sbCalculationScript.ToString();

		Cube.MdxScripts[StringResolver.LookupText(1482854245)].Commands.Add(command);
	}
}
