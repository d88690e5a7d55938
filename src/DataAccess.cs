/*
 * Stores game state in the local SQLite database through DataRequesterLocal: scene values under a
 * save id per chapter and scene, chapter values, global values, inventory counts, timed events
 * with handlers and endless-scene items. Most statements come from QueriesHolder by name and are
 * filled by string.Format with arguments passed through EscapeSql; the event scheduler writes its
 * SQL inline. Typed values are written along with the type chosen by _getSupportedType and read
 * back through _getValueOfType. Initialize must run before Instance is non-null, and
 * DataRequesterLocal must be initialized before any method here runs.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using ObleNia;

public class DataAccess
{
	/// <summary>
	/// Set once by Initialize; a second call logs an error and keeps the first instance.
	/// </summary>
	static private DataAccess _instance;

	public static DataAccess Instance { get { return _instance; } }

	static public void Initialize()
	{
		if (_instance == null)
			_instance = new DataAccess();
		else
			Debug.LogError("DataAccess class already initialized!");
	}

	private DataAccess()
	{
	}

	/// <summary>
	/// Looks the id up, and when no row comes back inserts the record and then reads the newest id
	/// through SaveIdGetLast. Every scene and endless method calls this first, so even a read
	/// creates the record for a new chapter and scene pair.
	/// </summary>
	private int SaveIdGet(string chapterName, string sceneName)
	{
		var query = string.Format(QueriesHolder.GetQuery("SaveIdGet"), EscapeSql(chapterName), EscapeSql(sceneName));
		int value;
		if (_getValue<int>(query, out value))
			return value;

		//если такой записи нет, то её нужно создать
		query = string.Format(QueriesHolder.GetQuery("SaveIdInsert"), EscapeSql(chapterName), EscapeSql(sceneName));
		DataRequesterLocal.Instance.ChangeDataByQuery(query);

		//если всё правильно, то теперь запись должна существовать
		query = QueriesHolder.GetQuery("SaveIdGetLast");
		_getValue(query, out value);

		return value;
	}

	//--------------------------------------------
	//Управление значениями, устанавливаемыми сценам
	//--------------------------------------------
	public bool SceneValueIsExists(string chapterName, string sceneName, string valueName, string valueExt = "")
	{
		var saveId = SaveIdGet(chapterName, sceneName);
		var valueTable = _SceneValueGetTable(saveId, valueName, valueExt);

		// True only for exactly one row; no row and duplicate rows both count as absent.
		return valueTable["value"].Count == 1;
	}

	public object SceneValueGet(string chapterName, string sceneName, string valueName, object defValue, string valueExt = "")
	{
		object value;
		// The default comes back both when there isn't exactly one row and when the stored type
		// name can't be resolved.
		return SceneValueTryGet(chapterName, sceneName, valueName, out value, valueExt) ? value : defValue;
	}

	public bool SceneValueTryGet(string chapterName, string sceneName, string valueName, out object value, string valueExt = "")
	{
		var saveId = SaveIdGet(chapterName, sceneName);
		var valueTable = _SceneValueGetTable(saveId, valueName, valueExt);
		return _getValueOfType(valueTable, out value);
	}

	public void SceneValueSet(string chapterName, string sceneName, string valueName, object value, string valueExt = "")
	{
		// An unsupported type is logged inside _getSupportedType and the write is skipped before
		// any save record is created.
		var convertType = _getSupportedType(value);
		if (convertType == null)
			return;

		var saveId = SaveIdGet(chapterName, sceneName);
		// string.Format writes the type as its full name, for example System.Int32 for the value
		// 5, which is the form Type.GetType resolves when _getValueOfType reads it back.
		var query = string.Format(QueriesHolder.GetQuery("SceneSetValue"), saveId, EscapeSql(valueName), EscapeSql(value), EscapeSql(valueExt), convertType);

		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	public Dictionary<string, List<object>> SceneValuesGetByExt(string chapterName, string sceneName, string prefixName)
	{
		var saveId = SaveIdGet(chapterName, sceneName);
		// Returns the raw column table; which rows the prefix selects is up to the
		// SceneGetValuesByExt query.
		var query = string.Format(QueriesHolder.GetQuery("SceneGetValuesByExt"), saveId, EscapeSql(prefixName));
		return DataRequesterLocal.Instance.GetDataByQuery(query);
	}

	public void SceneClearChapter(string chapterName)
	{
		var query = string.Format(QueriesHolder.GetQuery("SceneClearChapter"), EscapeSql(chapterName));
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	private Dictionary<string, List<object>> _SceneValueGetTable(int saveId, string valueName, string valueExt)
	{
		string query;
		// A null or empty extension picks the query with two arguments; any other picks the
		// variant that also filters by extension.
		if (string.IsNullOrEmpty(valueExt))
			query = string.Format(QueriesHolder.GetQuery("SceneGetValue"), saveId, EscapeSql(valueName));
		else
			query = string.Format(QueriesHolder.GetQuery("SceneGetValueExt"), saveId, EscapeSql(valueName), EscapeSql(valueExt));

		return DataRequesterLocal.Instance.GetDataByQuery(query);
	}

	//--------------------------------------------
	// Управление инвентарём
	//--------------------------------------------
	public List<object> InvGetList()
	{
		var query = QueriesHolder.GetQuery("InvGetList");
		var table = DataRequesterLocal.Instance.GetDataByQuery(query);

		// GetDataByQuery creates a list for each selected column even when there are no rows, so
		// an empty inventory gives an empty list here.
		return table["item_name"];
	}

	///Добавить items в инвентарь
	public void InvAddItems(string itemName, int count)
	{
		var query = string.Format(QueriesHolder.GetQuery("InvAddItems"), EscapeSql(itemName), count);
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	///Убрать items из инвентаря
	public void InvRemoveItems(string itemName, int count)
	{
		var query = string.Format(QueriesHolder.GetQuery("InvRemoveItems"), EscapeSql(itemName), count);
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	///Получить количество элементов в инвентаре
	public int InvGetItemCount(string itemName)
	{
		var query = string.Format(QueriesHolder.GetQuery("InvGetNumOfItem"), EscapeSql(itemName));
		int value;

		// A missing item reads as 0 instead of failing.
		return _getValue(query, out value) ? value : 0;
	}


	//--------------------------------------------
	// Управление функциями времени
	//--------------------------------------------
	public void EventSchedulerAddEvent(string eventName, int seconds, bool repeat, bool active)
	{
		// Flags are written as 1 and 0; formatted directly they would appear as True and False.
		var query = string.Format("INSERT INTO u_time_events (name, seconds, repeat, active) VALUES ('{0}', {1}, {2}, {3})"
			, EscapeSql(eventName)
			, seconds
			, repeat ? 1 : 0
			, active ? 1 : 0);
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	public void EventSchedulerStartEvent(string eventName, long time, int seconds)
	{
		// The time goes into time_long, and the _long suffix makes GetDataByQuery return that
		// column as Int64 when events are read back.
		var query = string.Format("UPDATE u_time_events SET time_long={1}, seconds={2}, active=1 WHERE name='{0}'",
			EscapeSql(eventName), time, seconds);
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	public void EventSchedulerDeactivateEvent(string eventName)
	{
		var query = string.Format("UPDATE u_time_events SET active=0 WHERE name='{0}'", EscapeSql(eventName));
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	public void EventSchedulerDeleteEvent(string eventName)
	{
		// Handlers go first because they find their event by name through a subquery, which would
		// match nothing once the event row is gone.
		DataRequesterLocal.Instance.ChangeDataByQuery(string.Format("DELETE FROM u_time_events_h WHERE event_id=(SELECT id FROM u_time_events WHERE name='{0}')", EscapeSql(eventName)));
		DataRequesterLocal.Instance.ChangeDataByQuery(string.Format("DELETE FROM u_time_events WHERE name='{0}'", EscapeSql(eventName)));
	}

	public void EventSchedulerAddHandler(string eventName, string handlerName)
	{
		// If no event has that name, the subquery yields NULL for event_id.
		var query = string.Format("INSERT INTO u_time_events_h (event_id, name) VALUES ((SELECT id FROM u_time_events WHERE name='{0}'), '{1}')", EscapeSql(eventName), EscapeSql(handlerName));
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	public void EventSchedulerRemoveHandler(string handlerName)
	{
		var query = string.Format("DELETE FROM u_time_events_h WHERE name='{0}'", EscapeSql(handlerName));
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	public void EventSchedulerUpdateHandler(string handlerName, int callsCount)
	{
		// Overwrites the stored count with callsCount rather than adding to it.
		var query = string.Format("UPDATE u_time_events_h SET calls={1} WHERE name='{0}'", EscapeSql(handlerName), callsCount);
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	public Dictionary<string, List<object>> EventSchedulerGetHandlers(string eventName)
	{
		var query = string.Format("SELECT name, calls FROM u_time_events_h WHERE event_id=(SELECT id FROM u_time_events WHERE name='{0}')", EscapeSql(eventName));
		return DataRequesterLocal.Instance.GetDataByQuery(query);
	}

	public Dictionary<string, List<object>> EventSchedulerGetEvents()
	{
		// Returns every column of every event, with time_long kept as Int64.
		var query = string.Format("SELECT * FROM u_time_events");
		return DataRequesterLocal.Instance.GetDataByQuery(query);
	}

	//--------------------------------------------
	// Управление именованными значениями
	//--------------------------------------------
	public bool GloabalValueIsExists(string valueName)
	{
		var query = string.Format(QueriesHolder.GetQuery("GlobalValueGet"), EscapeSql(valueName));
		var valueTable = DataRequesterLocal.Instance.GetDataByQuery(query);

		// The same exactly-one-row rule as SceneValueIsExists.
		return valueTable["value"].Count == 1;
	}

	/// <summary>
	/// Типовой метод получения значения общего назначения для типов int,float,bool,string 
	/// </summary>
	/// <typeparam name="T">Тип возвращаемого значения</typeparam>
	/// <returns>Если значение не найдено, то возвращает дефолтное</returns>
	public T GlobalValueGetAs<T>(string valueName, T defValue = default(T)) where T : System.IConvertible
	{
		var query = string.Format(QueriesHolder.GetQuery("GlobalValueGet"), EscapeSql(valueName));
		var valueTable = DataRequesterLocal.Instance.GetDataByQuery(query);

		object value = null;
		// Passing typeof(T) skips the stored type column, so the value is converted straight to T.
		// The cast then unboxes the result of Convert.ChangeType, which is already a T.
		return _getValueOfType(valueTable, out value, typeof(T)) ? (T)value : defValue;
	}

	/// <summary>
	/// Типовой метод получения значения общего назначения. 
	/// Типы:
	/// int,float,bool,string 
	/// </summary>
	/// <returns>Если значение не найдено, то возвращает дефолтное</returns>
	public object GlobalValueGet(string valueName, object defValue)
	{
		object value;
		return GlobalValueTryGet(valueName, out value) ? value : defValue;
	}

	/// <summary>
	/// Типовой метод получения значения общего назначения для типов int,float,bool,string 
	/// </summary>
	/// <returns>В случае, если значение не найдено, то возвращает false и value == null</returns>
	public bool GlobalValueTryGet(string valueName, out object value)
	{
		var query = string.Format(QueriesHolder.GetQuery("GlobalValueGet"), EscapeSql(valueName));
		var valueTable = DataRequesterLocal.Instance.GetDataByQuery(query);

		return _getValueOfType(valueTable, out value);
	}

	public void GlobalValueSet(string valueName, object value)
	{
		var convertType = _getSupportedType(value);
		if (convertType == null)
			return;

		// As in SceneValueSet, the type goes in as its full name next to the escaped value.
		var query = string.Format(QueriesHolder.GetQuery("GlobalValueSet"), EscapeSql(valueName), EscapeSql(value), convertType);
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	/// <summary>
	/// Метод проверки существования записи с произвольным типом
	/// </summary>
	public bool ChapterValueIsExists(string chapterName, string valueName)
	{
		var query = string.Format(QueriesHolder.GetQuery("ChapterValueGet"), EscapeSql(chapterName), EscapeSql(valueName));
		var valueTable = DataRequesterLocal.Instance.GetDataByQuery(query);

		return valueTable["value"].Count == 1;
	}

	public T ChapterValueGetAs<T>(string chapterName, string valueName, T defValue = default(T)) where T : struct
	{
		var query = string.Format(QueriesHolder.GetQuery("ChapterValueGet"), EscapeSql(chapterName), EscapeSql(valueName));
		var valueTable = DataRequesterLocal.Instance.GetDataByQuery(query);

		object value;
		// T is limited to value types; otherwise this works like GlobalValueGetAs.
		return _getValueOfType(valueTable, out value, typeof(T)) ? (T)value : defValue;
	}

	public object ChapterValueGet(string chapterName, string valueName, object defValue)
	{
		object value;
		return ChapterValueTryGet(chapterName, valueName, out value) ? value : defValue;
	}

	public bool ChapterValueTryGet(string chapterName, string valueName, out object value)
	{
		var query = string.Format(QueriesHolder.GetQuery("ChapterValueGet"), EscapeSql(chapterName), EscapeSql(valueName));
		var valueTable = DataRequesterLocal.Instance.GetDataByQuery(query);

		return _getValueOfType(valueTable, out value);
	}

	public void ChapterValueSet(string chapterName, string valueName, object value)
	{
		var convertType = _getSupportedType(value);
		if (convertType == null)
			return;

		var query = string.Format(QueriesHolder.GetQuery("ChapterValueSet"), EscapeSql(chapterName), EscapeSql(valueName), EscapeSql(value), convertType);
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	public void ChapterValueClearChapter(string chapterName)
	{
		var query = string.Format(QueriesHolder.GetQuery("ChapterValueClearChapter"), EscapeSql(chapterName));
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	//Бесконечная сцена
	public void EndlessAddItem(string chapterName, string sceneName, string itemName)
	{
		// Items are tied to the save id, so adding one also creates the chapter and scene record
		// when it is missing.
		var saveId = SaveIdGet(chapterName, sceneName);

		var query = string.Format(QueriesHolder.GetQuery("AddEndlessItem"), saveId, EscapeSql(itemName));
		DataRequesterLocal.Instance.ChangeDataByQuery(query);
	}

	public List<object> EndlessGetItems(string chapterName, string sceneName)
	{
		var saveId = SaveIdGet(chapterName, sceneName);
		var query = string.Format(QueriesHolder.GetQuery("GetEndlessItems"), saveId);
		var table = DataRequesterLocal.Instance.GetDataByQuery(query);

		return table["item_name"];
	}

	/// <summary>
	/// Maps each value of the key column to that row's values in columnsNames order, walking rows
	/// from last to first. Example: key name and columns {calls} on rows (a, 2) and (b, 5) give b →
	/// [5], then a → [2]. A repeated key value makes Dictionary.Add throw.
	/// </summary>
	private Dictionary<string, List<object>> ConvertTable(Dictionary<string, List<object>> table, string key, string[] columnsNames)
	{
		var result = new Dictionary<string, List<object>>();
		for (int i = table[key].Count - 1; i >= 0; i--)
		{
			var row = new List<object>();
			for (int j = 0; j < columnsNames.Length; j++)
				row.Add(table[columnsNames[j]][i]);

			result.Add((string)table[key][i], row);
		}

		return result;
	}

	/// <summary>
	/// The row count comes from the first column. Zero rows give null; with more than one row an
	/// error is logged and only the first row is kept.
	/// </summary>
	private static Dictionary<string, object> TableToRow(Dictionary<string, List<object>> table)
	{
		Dictionary<string, object> row;

		var rowCount = 0;
		KeyValuePair<string, List<object>> firstColumn;
		using (var enumerator = table.GetEnumerator())
		{
			enumerator.MoveNext();
			firstColumn = enumerator.Current;
			rowCount = firstColumn.Value.Count;
		}
		if (rowCount == 0)
			row = null;
		else
		{
			if (rowCount > 1)
				Debug.LogError("DataAccess: Attempt to convert to a row table that has more than one row!");
			row = new Dictionary<string, object>();
			foreach (var column in table)
				row.Add(column.Key, column.Value[0]);
		}
		return row;
	}

	//-----------------------------------------
	// services
	//-----------------------------------------
	private static object EscapeSql(object value)
	{
		var text = value as string;
		// Only strings are escaped, by doubling quotes. Numbers go into the query text in the
		// invariant culture that the reads parse with; other values pass through unchanged.
		if (value is IFormattable)
			return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
		return text != null ? text.Replace("'", "''") : value;
	}

	/// <summary>
	/// Reads the first row of the column named value, which every query passed here must select,
	/// and converts it in the invariant culture. With no row it returns false and value stays at
	/// default.
	/// </summary>
	private bool _getValue<Type>(string query, out Type value) where Type : struct
	{
		var dict = DataRequesterLocal.Instance.GetDataByQuery(query);

		value = new Type();
		if (dict["value"].Count == 0)
			return false;

		var convVal = Convert.ChangeType(dict["value"][0], typeof(Type), CultureInfo.InvariantCulture);
		if (convVal == null)
		{
			Debug.LogError(TextUtils.FArgs("DataAccess: Can't convert value '{0}' to type {1}. Query:\n{2}", dict["value"][0], typeof(Type), query));
			return false;
		}
		value = (Type)convVal;

		return true;
	}

	private bool _getValueOfType(Dictionary<string, List<object>> table, out object value, Type convertTo = null)
	{
		value = null;

		var tableValue = table["value"];
		// Zero rows and several rows both give false with value null.
		if (tableValue.Count != 1)
			return false;

		//in case of null use column 'type'
		if (convertTo == null)
		{
			// The type column holds a name such as System.Int32 for Type.GetType; an unknown name
			// is logged and gives false.
			convertTo = Type.GetType((string)table["type"][0]);
			if (convertTo == null)
			{
				Debug.LogErrorFormat("DataAccess.ValueGet: Couldn't handle type '{0}'!", table["type"][0]);
				return false;
			}
		}

		value = Convert.ChangeType(tableValue[0], convertTo, System.Globalization.CultureInfo.InvariantCulture);

		return true;
	}

	/// <summary>
	/// int, float, double, bool and string keep their own type. Any other type is logged and gives
	/// null, which makes every setter skip its write.
	/// </summary>
	private Type _getSupportedType(object value)
	{
		var type = value.GetType();

		// A Lua whole number arrives as Int64 and is stored as the double that Lua numbers are
		// read back as.
		if (type == typeof(long))
			return typeof(double);

		if (type == typeof(bool) || type == typeof(double) || type == typeof(string) || type == typeof(int) || type == typeof(float))
			return type;

		Debug.LogErrorFormat("DataAccess.ValueSet: type '{0}' is not supported!", type);
		return null;
	}
}
