using System;
using System.Globalization;
using System.Text;
using NLua;
using UnityEngine;

/// <summary>
/// One Lua state per helper. LoadScript runs a script file in it, with the owner object set as the
/// global "owner"; a failed load logs, closes the state and leaves LuaObject null. CallFunction
/// returns true only when the function exists and ran without error: an absent function returns
/// false quietly, a Lua error is logged. Dotted names ("helpers.GetReward") are walked table by
/// table, so a missing table gives false instead of a Lua panic. Lua 5.4 returns whole numbers as
/// Int64; the values handed back here are doubles, as the game's code expects of Lua numbers.
/// </summary>
public class LuaScriptHelper : IDisposable
{
	private const string OwnerGlobalName = "owner";

	public Lua LuaObject { get; private set; }

	public LuaScriptHelper()
	{
		LuaObject = new Lua();
		LuaObject.State.Encoding = Encoding.UTF8;
	}

	public LuaScriptHelper(string path, object owner) : this()
	{
		LoadScript(path, owner);
	}

	public void LoadScript(string path, object owner = null)
	{
		if (LuaObject == null)
			return;

		try
		{
			if (owner != null)
				LuaObject[OwnerGlobalName] = owner;
			LuaObject.DoFile(path);
		}
		catch (Exception e)
		{
			Debug.LogErrorFormat("LuaScriptHelper: Can't load script '{0}': {1}", path, e.Message);
			Dispose();
		}
	}

	public bool CallFunction(string name, params object[] args)
	{
		object[] results;
		return Call(name, args, out results);
	}

	/// <summary>
	/// T is the type of the first returned value, except object[], which takes every returned
	/// value. Nil, or no value, gives default(T).
	/// </summary>
	public bool CallFunction<T>(string name, out T result, params object[] args)
	{
		result = default(T);
		object[] results;
		if (!Call(name, args, out results))
			return false;

		if (typeof(T) == typeof(object[]))
		{
			result = (T)(object)results;
			return true;
		}

		object value = results.Length > 0 ? results[0] : null;
		if (value == null)
			return true;

		try
		{
			result = value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			return true;
		}
		catch (Exception e)
		{
			Debug.LogErrorFormat("LuaScriptHelper: '{0}' returned {1}, not {2}: {3}", name, value, typeof(T).Name, e.Message);
			return false;
		}
	}

	public void Dispose()
	{
		if (LuaObject == null)
			return;

		LuaObject.Dispose();
		LuaObject = null;
	}

	private bool Call(string name, object[] args, out object[] results)
	{
		results = null;
		var function = FindFunction(name);
		if (function == null)
			return false;

		try
		{
			results = function.Call(args) ?? new object[0];
		}
		catch (Exception e)
		{
			Debug.LogErrorFormat("LuaScriptHelper: Error in '{0}': {1}", name, e.Message);
			return false;
		}
		finally
		{
			function.Dispose();
		}

		for (int i = 0; i < results.Length; ++i)
		{
			if (results[i] is long)
				results[i] = (double)(long)results[i];
		}
		return true;
	}

	/// <summary>
	/// Reads one name at a time, globals first, so NLua never resolves a dotted path through a nil.
	/// </summary>
	private LuaFunction FindFunction(string name)
	{
		if (LuaObject == null || string.IsNullOrEmpty(name))
			return null;

		var parts = name.Split('.');
		object current = LuaObject[parts[0]];
		for (int i = 1; i < parts.Length; ++i)
		{
			var table = current as LuaTable;
			if (table == null)
			{
				DisposeValue(current);
				return null;
			}
			current = table[parts[i]];
			table.Dispose();
		}

		var function = current as LuaFunction;
		if (function == null)
			DisposeValue(current);
		return function;
	}

	private static void DisposeValue(object value)
	{
		var luaValue = value as LuaBase;
		if (luaValue != null)
			luaValue.Dispose();
	}
}
