/*
 * Static helpers that create an empty data source view, turn a schema column into a typed
 * DataItem, and add a column typed from an attribute's SqlDbType. CubeBuilder uses CreateDataItem
 * for every key and measure binding.
 */
using System;
using System.Data;
using Microsoft.AnalysisServices;
using Welralix.Olap.Schema;

internal sealed class CubeSchemaHelpers
{
	/// <summary>
	/// Создает представление источника данных с пустой схемой
	/// </summary>
	internal static DataSourceView CreateDataSourceView(Database pDatabase)
	{
		string name = pDatabase.Name;
		DataSourceView dataSourceView = pDatabase.DataSourceViews.Add(name);
		// The view's name and DataSourceID both come from the database name, so a data source with
		// that ID is expected.
		dataSourceView.DataSourceID = name;
		dataSourceView.Schema = new DataSet();
		return dataSourceView;
	}

	/// <summary>
	/// Вернуть объект из таблицы DS по имени таблицы и столбца
	/// </summary>
	internal static DataItem CreateDataItem(DataSourceView pDS, string pTableName, string pColumnOfTable)
	{
		DataTable dt = pDS.Schema.Tables[pTableName];
		DataColumn dc = dt.Columns[pColumnOfTable];
		// A missing column returns null, while decimal maps to Currency.
		if( dc != null )
		{
		    var oleDbType = (dc.DataType == typeof(decimal))
		                          ? System.Data.OleDb.OleDbType.Currency
		                          : OleDbTypeConverter.GetRestrictedOleDbType(dc.DataType);
		    return new DataItem( pTableName, pColumnOfTable, oleDbType);
		}
		return null;
	}

	/// <summary>
	/// Добавляет в таблицу столбец, соответствующий атрибуту
	/// </summary>
	internal static DataColumn CreateDataColumn(DataTable pTable, AttributeInfo pAttribute)
	{
		DataColumn column = pTable.Columns.Add(pAttribute.Name);
		Type dataType = typeof(object);
		// Money and Decimal both become decimal; Image and unlisted types keep object.
		switch (pAttribute.DbType)
		{
			case SqlDbType.Int:
				dataType = typeof(int);
				break;
			case SqlDbType.VarChar:
				dataType = typeof(string);
				break;
			case SqlDbType.Decimal:
				dataType = typeof(decimal);
				break;
			case SqlDbType.DateTime:
				dataType = typeof(DateTime);
				break;
			case SqlDbType.Float:
				dataType = typeof(double);
				break;
			case SqlDbType.Money:
				dataType = typeof(decimal);
				break;
			case SqlDbType.Image:
				break;
		}
		column.DataType = dataType;
		return column;
	}
}
