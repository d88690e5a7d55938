/*
 * Wraps one parsed JSON object and reads typed values from it. Strings and bools are read
 * directly, numbers come from two-element [value, type flag] pairs, and nested objects become
 * child readers that inherit the logging settings. Read and the ReadAndSaveInGlobal helpers build
 * on TryRead, calling success or failure callbacks and optionally storing the value through
 * DataAccess. Missing keys are retried ignoring case, and errors are logged rather than thrown,
 * with some logs skipped for optional items.
 */
namespace Game.Migration
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using UnityEngine;



	public class MigrationDataReader
	{
		/// <summary>
		/// Flags found in the second slot of numeric pairs; only VtInt, VtUint, VtFloat and
		/// VtDouble are accepted by TryRead.
		/// </summary>
		private enum VariantTypes : int
		{
			VtEmpty = 0,
			VtBool = 1,
			VtByte = 2,
			VtShort = 3,
			VtUshort = 4,
			VtInt = 5,
			VtUint = 6,
			VtFloat = 7,
			VtDouble = 8,
			VtString = 9,
		}


		private readonly IDictionary<string, object> _dictionary;
		private readonly StringBuilder _stringBuilder = new StringBuilder(128);


		/// <summary>
		/// A null dictionary throws ArgumentNullException; the dictionary is kept by reference, so
		/// Keys reflects later changes to it.
		/// </summary>
		public MigrationDataReader(IDictionary<string, object> dictionary, bool loging)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException();
			}
			_dictionary = dictionary;

			LogEnabled = loging;
		}


		public bool LogEnabled { get; set; }

		public string LogEntity { get; set; }

		public ICollection<string> Keys
		{
			get
			{
				return _dictionary.Keys;
			}
		}



		/// <summary>
		/// Stores the value under saveName, or under itemName when saveName is null or empty.
		/// </summary>
		public void ReadAndSaveInGlobal<T>(string itemName, string saveName = null, bool optional = false, Action failAction = null)
		{
			Read<T>(itemName,
				x =>
				{
					TrySetGlobalValue(!string.IsNullOrEmpty(saveName) ? saveName : itemName, x);
				},
				optional, failAction);
		}


		/// <summary>
		/// Converts the read TFrom to TTo with Convert.ChangeType before the optional transform;
		/// e.g. &lt;int, double&gt; with x =&gt; x * 0.01 turns 499 into 4.99.
		/// </summary>
		public void ReadAndSaveInGlobal<TFrom, TTo>(string itemName, Func<TTo, TTo> transform = null, string saveName = null, bool optional = false, Action failAction = null)
		{
			Read<TFrom>(itemName,
				x =>
				{
					TTo arg = (TTo)System.Convert.ChangeType(x, typeof(TTo));
					if (transform != null)
					{
						arg = transform(arg);
					}
					TrySetGlobalValue(!string.IsNullOrEmpty(saveName) ? saveName : itemName, arg);
				},
				optional, failAction);
		}


		/// <summary>
		/// Strings are stored as read (GlobalValueSet escapes them); failures are logged, not rethrown.
		/// </summary>
		public void TrySetGlobalValue(string key, object value)
		{
			try
			{
				// The cast selects the string overload of GlobalValueSet at compile time; every
				// other value goes to the object overload.
				string str = value as string;
				if (str != null)
				{
					DataAccess.Instance.GlobalValueSet(key, str);
				}
				else
				{
					DataAccess.Instance.GlobalValueSet(key, value);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("TrySetGlobalValue " + e);
			}
		}


		/// <summary>
		/// failAction runs on any TryRead failure, including an optional key that is absent;
		/// successAction never runs then.
		/// </summary>
		public void Read<T>(string itemName, Action<T> successAction, bool optional = false, Action failAction = null)
		{
			T result;
			if (TryRead<T>(itemName, out result, optional))
			{
				successAction(result);
			}
			else if (failAction != null)
			{
				failAction();
			}
		}


		public bool TryRead<T>(string itemName, out T result, bool optional = false)
		{
			object value;
			if (!_dictionary.TryGetValue(itemName, out value))
			{
				// fix case-sensetive
				string similarKey = new List<string>(_dictionary.Keys).Find(x => string.Equals(x, itemName, StringComparison.OrdinalIgnoreCase));
				// Neither an exact nor a case-insensitive key exists; when several keys match
				// ignoring case, the first one found is used.
				if (string.IsNullOrEmpty(similarKey))
				{
					if (!optional)
					{
						Debug.LogErrorFormat("MigrationDataReader: Can't found property \"{0}\".", itemName);
					}
					result = default(T);
					return false;
				}
				value = _dictionary[similarKey];
			}

			var t = typeof(T);
			if (t == typeof(string))
			{
				var str = value as string;
				if (str == null)
				{
					if (!optional)
					{
						Debug.LogErrorFormat("MigrationDataReader: Can't read string property \"{0}\".", itemName);
					}
					result = default(T);
					return false;
				}
				Log(itemName, value);
				result = (T)value;
				return true;
			}

			if (t == typeof(bool))
			{
				if (!(value is bool))
				{
					if (!optional)
					{
						Debug.LogErrorFormat("MigrationDataReader: Can't read bool property \"{0}\".", itemName);
					}
					result = default(T);
					return false;
				}

				Log(itemName, value);
				result = (T)value;
				return true;
			}

			if (t == typeof(int) || t == typeof(float) || t == typeof(double))
			{
				// Numbers arrive as [value, flag]; e.g. [12, 5] yields 12 through
				// Convert.ChangeType. A non-pair logs unless optional, but a pair whose flag is
				// not a long or not accepted falls through to the unsupported-type error below,
				// which logs even when optional.
				var list = value as IList<object>;
				if (list == null || list.Count != 2)
				{
					if (!optional)
					{
						Debug.LogErrorFormat("MigrationDataReader: Can't read property \"{0}\".", itemName);
					}
					result = default(T);
					return false;
				}

				if (list[1] is long)
				{
					VariantTypes typeFlag = (VariantTypes)(int)(long)list[1];
					bool correct = typeFlag == VariantTypes.VtInt
						|| typeFlag == VariantTypes.VtUint
						|| typeFlag == VariantTypes.VtFloat
						|| typeFlag == VariantTypes.VtDouble;

					if (correct)
					{
						Log(itemName, list[0]);
						result = (T)System.Convert.ChangeType(list[0], t);
						return true;
					}
				}
			}

			if (t == typeof(MigrationDataReader))
			{
				var dict = value as IDictionary<string, object>;
				if (dict == null)
				{
					if (!optional)
					{
						Debug.LogErrorFormat("MigrationDataReader: Can't read property \"{0}\".", itemName);
					}
					result = default(T);
					return false;
				}

				// The child copies LogEnabled and LogEntity at this point; later changes on either
				// reader do not reach the other.
				var o = new MigrationDataReader(dict, LogEnabled);
				o.LogEntity = LogEntity;
				result = (T)(object)o;
				return true;
			}

			Debug.LogErrorFormat("MigrationDataReader: Property \"{0}\". Unsupported type \"{1}\".", itemName, t.Name);
			result = default(T);
			return false;
		}


		public void Log(string itemName, object value)
		{
			if (LogEnabled)
			{
				// The shared builder is cleared on each call; LogEntity replaces the default
				// prefix when it is set.
				_stringBuilder.Length = 0;
				if (string.IsNullOrEmpty(LogEntity))
				{
					_stringBuilder.Append("MigrationDataReader: ");
				}
				else
				{
					_stringBuilder.Append(LogEntity);
				}
				_stringBuilder.Append(itemName);
				_stringBuilder.Append(" = ");
				_stringBuilder.Append(value);
				Debug.Log(_stringBuilder.ToString());
			}
		}
	}
}
