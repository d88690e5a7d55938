/*
 * Runs SQL over one SQLite connection held in a static field, opened at ExtDataUpdater.DbFilePath
 * when Initialize creates the singleton and closed by Destroy. Reads come back as a table of
 * column name to row values, as single typed values, as id lists or as models filled through
 * ColumnName attributes. Methods wrap each statement in an SQLiteQuery that is stepped and then
 * released, while ReadRows keeps its query until enumeration ends.
 */
using System;
using System.Collections.Generic;
using ObleNia;

public class DataRequesterLocal
{
	private static DataRequesterLocal _instance;
	private static readonly SQLiteDB DataBase = new SQLiteDB();

	public static DataRequesterLocal Instance { get { return _instance; } }

	private DataRequesterLocal()
	{

	}

	/// <summary>
	/// A second call logs an error and leaves the open connection as it is.
	/// </summary>
	static public void Initialize()
	{
		if (_instance == null)
		{
			_instance = new DataRequesterLocal();
			DataBase.Open(ExtDataUpdater.DbFilePath);
		}
		else
			UnityEngine.Debug.LogError("DataRequesterLocal class already initialized!");
	}

	/// <summary>
	/// Clearing Instance lets a later Initialize proceed instead of being rejected as a repeat.
	/// </summary>
	static public void Destroy()
	{
		DataBase.Close();
		_instance = null;
	}

	~DataRequesterLocal()
	{
		// The finalizer closes the shared static connection only while this is the current instance.
		if (_instance == this)
			DataBase.Close();
	}

	/// <summary>
	/// Doubles single quotes so the value fits inside a quoted SQL literal; null stays null.
	/// </summary>
	private static string EscapeSql(string value)
	{
		return value == null ? null : value.Replace("'", "''");
	}


	//-----------------------------------------
	//Выполнение произвольных запросов
	//-----------------------------------------
	/// <summary>
	/// Метод возвращает значение singl point a table
	/// </summary>
	public T GetValue<T>(out bool result, string tableName, string valueName, string keyName, string keyValue)
	{
		// Only keyValue is escaped; table and column names go into the text as given. Only the
		// first row is read.
		var queryText = string.Format("SELECT {1} FROM {0} WHERE {2}='{3}'", tableName, valueName, keyName, EscapeSql(keyValue));
		result = false;
		// result stays false and returnValue stays default(T) when no row matches or when T isn't
		// string, int, bool, double or float; the last case also logs a warning.
		T returnValue = default(T);

		var query = new SQLiteQuery(DataBase, queryText);
		if (query.Step())
		{
			if (typeof(T) == typeof(string))
			{
				result = true;
				returnValue = (T)Convert.ChangeType(query.GetString(valueName), typeof(T));
			}
			else if ((typeof(T) == typeof(int)) || (typeof(T) == typeof(bool)))
			{
				result = true;
				// Integers come back as Int64 and Convert.ChangeType narrows them, so a stored 1
				// gives true for bool and 1 for int.
				returnValue = (T)Convert.ChangeType(query.GetInteger(valueName), typeof(T));
			}
			else if ((typeof(T) == typeof(double)) || (typeof(T) == typeof(float)))
			{
				result = true;
				returnValue = (T)Convert.ChangeType(query.GetDouble(valueName), typeof(T));
			}
			else
				UnityEngine.Debug.LogWarning("Unsupported return type! " + typeof(T));
		}
		query.Release();

		return returnValue;
	}

	/// <summary>
	/// Метод возвращает несколько типизированных значений, записанных в указанную структуру
	/// </summary>
	[System.Obsolete("Врядли этот метод может понадобиться")]
	public Dictionary<String, object> GetValues(string tableName, String[] valuesNames, string keyName, string keyValue)
	{
		var namesLine = new System.Text.StringBuilder();
		var valuesCount = valuesNames.Length;
		for (int i = 0; i < valuesCount; i++)
		{
			if (i > 0)
				namesLine.Append(",");
			namesLine.Append(valuesNames[i]);
		}
		var queryText = string.Format("SELECT {1} FROM {0} WHERE {2}='{3}'", tableName, namesLine, keyName, EscapeSql(keyValue));
		var dictReturn = new Dictionary<String, object>();

		var query = new SQLiteQuery(DataBase, queryText);
		if (query.Step())
		{
			for (int i = 0; i < valuesCount; i++)
			{
				var type = query.GetFieldType(valuesNames[i]);
				object value = null;

				switch (type)
				{
				case SQLiteQuery.FieldTypes.Int:
					// Convert.ToInt32 throws outside the Int32 range; a field type not in the
					// switch leaves null in the map.
					value = Convert.ToInt32(query.GetInteger(valuesNames[i]));
					break;
				case SQLiteQuery.FieldTypes.Double:
					value = query.GetDouble(valuesNames[i]);
					break;
				case SQLiteQuery.FieldTypes.String:
					value = query.GetString(valuesNames[i]);
					break;
				case SQLiteQuery.FieldTypes.Blob:
					value = query.GetBlob(valuesNames[i]);
					break;
				}

				dictReturn.Add(valuesNames[i], value);
			}
		}

		query.Release();

		return dictReturn;
	}

	/// <summary>
	/// Returns a map from each column name to a list holding that column's value for each row in
	/// order. The lists are created from the field names before any row is read, so a query with no
	/// rows still yields every column with an empty list, which lets callers test
	/// table["value"].Count.
	/// </summary>
	public Dictionary<string, List<object>> GetDataByQuery(string query)
	{
		var queryObj = new SQLiteQuery(DataBase, query);

		var isData = queryObj.Step();

		var fields = queryObj.GetFields();
		var fieldsCount = fields.Length;

		var returnDict = new Dictionary<string, List<object>>();

		var arrLists = new List<object>[fieldsCount];

		int longColumnIndex = -1;
		for (int i = 0; i < fieldsCount; i++)
		{
			arrLists[i] = new List<object>();
			returnDict.Add(fields[i], arrLists[i]);

			// Only one column whose name ends in _long keeps Int64 values; a second such column is
			// logged and read like an ordinary one.
			if (fields[i].EndsWith("_long"))
			{
				if (longColumnIndex != -1)
					UnityEngine.Debug.LogError("DataRequesterLocal: More than one 'long' column in the derived table! Query:\n" + query);
				else
					longColumnIndex = i;
			}
		}

		if (isData)
		{
			do
			{
				for (int i = 0; i < fieldsCount; i++)
				{
					var type = queryObj.GetFieldType(fields[i]);
					object val = null;
					//long columns must be marked as "... AS '__long'"
					switch (type)
					{
					case SQLiteQuery.FieldTypes.Int:
							// Example: 3000000000 in a column named total throws, while in
							// time_long it is kept as a long; values within range elsewhere become
							// Int32.
							var longVal = queryObj.GetInteger(fields[i]);
						//written as long
						if (i == longColumnIndex)
							val = longVal;
						else
						{
							//an appropriate int32-number
							if (longVal <= Int32.MaxValue && longVal >= Int32.MinValue)
								val = (int)longVal;
							//it's a scam, because the query wasn't marked as long
							else
								throw new System.Exception(TextUtils.FArgs("DataRequesterLocal: number {0} doesn't fit to Int32 size! Mark it as long. Query:\n{1}", longVal, query));
						}
						break;
					case SQLiteQuery.FieldTypes.Double:
						val = queryObj.GetDouble(fields[i]);
						break;
					case SQLiteQuery.FieldTypes.String:
						val = queryObj.GetString(fields[i]);
						break;
					case SQLiteQuery.FieldTypes.Blob:
						val = queryObj.GetBlob(fields[i]);
						break;
					}
					// A field type not in the switch is stored as null, so every list keeps
					// exactly one entry per row.
					arrLists[i].Add(val);
				}
			} while (queryObj.Step());
		}

		queryObj.Release();

		return returnDict;
	}

	/// <summary>
	/// Для запросов вычисляющих только значение, что эквивалентно транслированию чего либо в игру
	/// </summary>
	public bool ExecuteQuery(string queryText)
	{
		// Any exception while preparing or stepping is logged without its message and turned into
		// false.
		try
		{
			var execQuery = new SQLiteQuery(DataBase, queryText);
			execQuery.Step();
			execQuery.Release();
			return true;
		}
		catch
		{
			UnityEngine.Debug.LogError("DataRequesterLocal: Can't execute query.");
			return false;
		}
	}

	/// <summary>
	/// Загружает одну или несколько строк как массив моделей первого типа, включённых в запрос
	/// </summary>
	public IEnumerable<T> ReadRows<T>(string queryText) where T : class
	{
		// As an iterator method, nothing here runs until the first MoveNext, so the query is
		// created only when enumeration starts.
		var query = new SQLiteQuery(DataBase, queryText);

		// Only properties marked with ColumnName are filled, each from the column named in its
		// attribute.
		var modelType = typeof(T);
		var columnAttributeType = typeof(DataAccessLayer.ColumnName);

		//properties of the model marked with a column name
		var propertiesWithAttribute = Array.FindAll(modelType.GetProperties(), (x => x.IsDefined(columnAttributeType, false)));
		//specific column names of informational selection for every property
		var attributeNames = Array.ConvertAll(propertiesWithAttribute, (x => ((DataAccessLayer.ColumnName)x.GetCustomAttributes(columnAttributeType, false)[0]).name)); 

		// Lazy: the query is released when enumeration finishes or the enumerator is disposed.
		try
		{
		while (query.Step())
		{
			// T needs a public parameterless constructor for Activator.CreateInstance.
			var model = Activator.CreateInstance<T>();
			for (int i = 0, len = propertiesWithAttribute.Length; i < len; i++)
			{
				var modelProperty = propertiesWithAttribute[i];
				var columnName = attributeNames[i];

				// A column that can't be read or converted is logged, the property keeps its
				// default, and the model is still yielded.
				try
				{
					var type = query.GetFieldType(columnName);
					object val = null;
					switch (type)
					{
					case SQLiteQuery.FieldTypes.Int:
						val = Convert.ChangeType(query.GetInteger(columnName), modelProperty.PropertyType);
						break;
					case SQLiteQuery.FieldTypes.Double:
						val = Convert.ChangeType(query.GetDouble(columnName), modelProperty.PropertyType);
						break;
					case SQLiteQuery.FieldTypes.String:
						val = Convert.ChangeType(query.GetString(columnName), modelProperty.PropertyType);
						break;
					case SQLiteQuery.FieldTypes.Blob:
						val = Convert.ChangeType(query.GetBlob(columnName), modelProperty.PropertyType);
						break;
					}

					modelProperty.SetValue(model, val, null);
				}
				catch(Exception ex)
				{
					UnityEngine.Debug.LogErrorFormat("DataRequesterLocal: Can't map column named \"{0}\" to model. {1}", columnName, ex.Message);
				}	
			}

			yield return model;
		}
		}
		finally
		{
			query.Release();
		}
	}

	public List<object> GetIdsByQuery(string query, string idColName)
	{
		var returnList = new List<object>();
		var queryObj = new SQLiteQuery(DataBase, query);
		// Each id is narrowed to int and boxed, so the list holds Int32 values.
		while (queryObj.Step())
			returnList.Add((int)queryObj.GetInteger(idColName));
		queryObj.Release();

		return returnList;
	}

	public bool ChangeDataByQuery(string query)
	{
		// Returns true whenever no exception is thrown; unlike ExecuteQuery, nothing here catches.
		var SQLquery = new SQLiteQuery(DataBase, query);
		SQLquery.Step();
		SQLquery.Release();

		return true;
	}
}
