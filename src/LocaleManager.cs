/*
 * Loads localization text files into named groups of case-insensitive key/value pairs and answers
 * lookups through one instance created by Initialize. InitLanguage picks the folders, and
 * CreatePaths rewrites a GameData/ path into a primary path and, for non-internal languages, a
 * secondary path. LoadStrings and _loadSceneStrings both go through AddStringsFromFile, which
 * reads the primary file first, so its keys win and the secondary file only fills keys that are
 * still missing. Scene loads fill two maps, plain groups and item groups, under the same scene
 * name. A failed lookup returns "!L!" followed by the key.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.IO;
using System;
using System.Text.RegularExpressions;
using ObleNia;
using ObleNia.ResourceSystem;

public class LocaleManager {
	public abstract class LocaleGroup {
		public string Name { get; protected set; }

		public abstract string GetString(string key);
		public abstract bool TryGetString(string key, out string result);
		public abstract List<string> GetKeysByRegex(string expression);
		public abstract bool IsAnyKeyMatchRegex(string expression);
	}
	
	/// <summary>
	/// Loaders fill the dict in place, and LoadStrings can extend an already registered group's
	/// dict, so lookups see keys added by later loads.
	/// </summary>
	class LocaleGroupInternal : LocaleGroup {
		public Dictionary<string, string> dict;

		public override bool TryGetString(string key, out string result) {
			return _TryGetString(key, out result, false);
		}

		public override string GetString(string key) {
			string result;
			_TryGetString(key, out result, true);
			return result;
		}

		/// <summary>
		/// A found key returns true even when its value is empty, after a warning. When the key is
		/// missing and noKeyError is false, result is null and the method returns false without
		/// logging. When noKeyError is true, or the key is empty, result becomes "!L!" plus the
		/// key, for example "!L!title".
		/// </summary>
		private bool _TryGetString(string key, out string result, bool noKeyError) {
			if(!string.IsNullOrEmpty(key)) {
				if(dict.TryGetValue(key, out result)) {
					if(string.IsNullOrEmpty(result)) {
						Debug.LogWarningFormat("LocaleManager: Empty localization string! Group '{0}', key '{1}'.", Name, key);
					}
					return true;
				} else if(noKeyError) {
					Debug.LogWarningFormat("LocaleManager: Key '{0}' in group '{1}' doesn't exists.", key, Name);
				} else {
					return false;
				}
				
			} else {
				Debug.LogError("LocaleManager: Empty localization key!");
			}
			result = NoLocStr + key;
			return false;
		}

		public override List<string> GetKeysByRegex(string expression) {
			// Matching ignores case and is not anchored, so "btn" matches "OkBtn". An invalid
			// expression throws from the Regex constructor.
			Regex regex = new Regex(expression, RegexOptions.IgnoreCase);
			List<string> ret = new List<string>();
			foreach (string key in dict.Keys) {
				if (regex.IsMatch(key)) {
					ret.Add(key);
				}
			}
			return ret;
			
		}

		public override bool IsAnyKeyMatchRegex(string expression) {
			Regex regex = new Regex(expression, RegexOptions.IgnoreCase);
			foreach (string key in dict.Keys) {
				if (regex.IsMatch(key)) {
					return true;
				}
			}
			return false;
		}

		public void SetName(string name) {
			Name = name;
		}
	}

	private const string CommentToken = ";";
	private const char KeyValueSeparator = '=';
	private const string NoLocStr = "!L!";

	string _langFolder;
	string _internalLangFolder;

	/// <summary>
	/// Group names ignore case, so "Menu" and "menu" name the same group. _groups holds file and
	/// scene string groups, and _groupsItems holds per-scene item groups.
	/// </summary>
	readonly Dictionary<string, LocaleGroupInternal> _groups = new Dictionary<string, LocaleGroupInternal>(16, StringComparer.OrdinalIgnoreCase);
	readonly Dictionary<string, LocaleGroupInternal> _groupsItems = new Dictionary<string, LocaleGroupInternal>(8, StringComparer.OrdinalIgnoreCase);

	static LocaleManager _instance;
	public static LocaleManager Instance { get { return _instance; } }

	private LocaleManager() {}

	/// <summary>
	/// Must run before Instance is used, because Instance is null until then. A second call only
	/// logs an error.
	/// </summary>
	public static void Initialize() {
		if(_instance == null) {
			_instance = new LocaleManager();
			_instance.InitLanguage();
		} else {
			Debug.LogError("LocaleManager class already initialized!");
		}
	}

	public void InitLanguage() {
		// (russian localization is placed in /Internal)
		if(AppGlobal.LangCode == AppGlobal.LangCodeInternal) {//Russian:
			_internalLangFolder = null;
			_langFolder = "GameData/";
		//Other languages use two directories (english locale + their own locale)
		} else {
			_internalLangFolder = "GameData/";
			// For a code such as "de", the primary folder is Languages/de/ and GameData/ becomes
			// the secondary folder.
			_langFolder = "Languages/" + AppGlobal.LangCode + "/";
		}
	}

	public LocaleGroup GetGroup(string groupName, bool createEmpty = false) {
		return _getGroup(_groups, groupName, createEmpty);
	}

	public LocaleGroup GetItemsGroup(string sceneName, bool createEmpty = false) {
		return _getGroup(_groupsItems, sceneName, createEmpty);
	}

	LocaleGroup _getGroup(IDictionary<string, LocaleGroupInternal> dict, string groupName, bool createEmpty) {
		LocaleGroupInternal group;
		if(dict.TryGetValue(groupName, out group)) {
			return group;
		} else if(createEmpty) {
			// The group made here is neither stored in the map nor given a Name, so later lookups
			// by this name still fail.
			return new LocaleGroupInternal {dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)};
		} else {
			Debug.LogErrorFormat("LocaleManager: There is no locale group '{0}'", groupName);
			return null;
		}
	}

	/// <summary>
	/// Searches only _groups; item groups need GetItemString. A missing group yields "!L!" plus the
	/// key.
	/// </summary>
	public string GetString(string groupName, string key) {
		LocaleGroupInternal group;
		if(_groups.TryGetValue(groupName, out group)) {
			return group.GetString(key);
		} else {
			Debug.LogErrorFormat("LocaleManager: There is no such items group: {0}, key: {1}", groupName, key);
			return NoLocStr + key;
		}
	}

	public bool TryGetString(string groupName, string key, out string result) {
		LocaleGroupInternal group;
		if(_groups.TryGetValue(groupName, out group)) {
			return group.TryGetString(key, out result);
		} else {
			Debug.LogErrorFormat("LocaleManager: There is no such items group: {0}, key: {1}", groupName, key);
			// Unlike a missing key, a missing group is logged as an error and result is set to
			// null.
			result = null;
			return false;
		}
	}
	
	public string GetItemString(string sceneName, string item) {
		LocaleGroupInternal group;
		if(_groupsItems.TryGetValue(sceneName, out group)) {
			return group.GetString(item);
		} else {
			Debug.LogErrorFormat("LocaleManager: There is no such items group: {0}, key: {1}", sceneName, item);
			return NoLocStr + item;
		}
	}

	public List<string> GetKeysByRegex(string groupName, string expression) {
		LocaleGroupInternal group;
		if(_groups.TryGetValue(groupName, out group)) {
			return group.GetKeysByRegex(expression);
		} else {
			Debug.LogError("LocaleManager: There is no such group: " + groupName);
			return null;
		}
	}

	public bool IsAnyKeyMatchRegex(string groupName, string expression) {
		LocaleGroupInternal group;
		if(_groups.TryGetValue(groupName, out group)) {
			return group.IsAnyKeyMatchRegex(expression);
		} else {
			Debug.LogError("LocaleManager: There is no such group: " + groupName);
			return false;
		}
	}

	public bool IsGroupExists(string groupName) {
		// Checks both maps, while DeleteGroup removes only from _groups.
		return _groups.ContainsKey(groupName) || _groupsItems.ContainsKey(groupName);
	}

	public void DeleteGroup(string groupName) {
		if(!_groups.Remove(groupName)) {
			Debug.LogErrorFormat("LocaleManager: Group '{0}' doesn't exist!", groupName);
		}
	}

	/// <summary>
	/// Removes from both maps without logging, so a scene can be loaded again afterwards.
	/// </summary>
	public void _deleteSceneStrings(string sceneName) {
		_groups.Remove(sceneName);
		_groupsItems.Remove(sceneName);
	}

	public bool LoadStrings(string filePath, string groupName = null, bool ignoreLackOfFile = false) {
		if(string.IsNullOrEmpty(groupName)) {
			// For example, "GameData/ui/menu" gives the group name "menu".
			groupName = Path.GetFileName(filePath); // group name = file name
			if(string.IsNullOrEmpty(groupName)) {
				Debug.LogError("LocaleManager: Wrong path: " + filePath);
				return false;
			}
		}

		string path1, path2;
		CreatePaths(filePath, out path1, out path2);

		Dictionary<string, string> strings = null;

		LocaleGroupInternal group;
		if(_groups.TryGetValue(groupName, out group)) {
			// Passing the existing dict by ref makes the loader add into it directly; keys that
			// are already present keep their old values.
			strings = group.dict; //add strings to already existing group
		}
		
		if(!AddStringsFromFile(path1, path2, ref strings, ignoreLackOfFile)) {
			return false;
		}

		// Only a new group needs registering, because an existing group already shares the dict
		// that was filled.
		if(group == null) {
			group = new LocaleGroupInternal {dict = strings};
			group.SetName(groupName);
			_groups.Add(groupName, group);
		}
		
		return true;
	}

	public bool _loadSceneStrings(string sceneName, string scenePath) {
		// Refuses a scene already present in either map, because the adds below would otherwise
		// throw on a duplicate name.
		if(_groups.ContainsKey(sceneName) || _groupsItems.ContainsKey(sceneName)) {
			Debug.LogErrorFormat("LocaleManager: Localization resources for scene '{0}' already loaded!", sceneName);
			return false;
		}
		bool result = false;

		{
			string path1, path2;
			CreatePaths(scenePath, out path1, out path2);

			string path = Utils.PathCombine(path1, "strings");
			string path_ = path2 == null ? null : Utils.PathCombine(path2, "strings");
			Dictionary<string, string> strings = null;

			//Localization strings for scene:
			if(AddStringsFromFile(path, path_, ref strings, true)) {
				LocaleGroupInternal group = new LocaleGroupInternal {dict = strings};
				group.SetName(sceneName);
				_groups.Add(sceneName, group);
				result = true;
			}

			//Localization strings for items:
			path = Utils.PathCombine(path1, "items");
			path_ = path2 == null ? null : Utils.PathCombine(path2, "items");
			// Reset so that the items file builds its own dict instead of merging into the scene
			// strings group.
			strings = null;

			if(AddStringsFromFile(path, path_, ref strings, true)) {
				LocaleGroupInternal group = new LocaleGroupInternal { dict = strings };
				group.SetName(sceneName);
				_groupsItems.Add(sceneName, group);
				result = true;
			}
		}
		
		return result;
	}

	void CreatePaths(string path, out string path1, out string path2) {
		// For example, with _langFolder "Languages/de/", "GameData/ui/menu" becomes
		// "Languages/de/ui/menu" for path1, and path2 keeps the GameData/ form. path2 stays null
		// for the internal language.
		path1 = TextUtils.Replace(path, "GameData/", _langFolder, StringComparison.OrdinalIgnoreCase);
		path2 = _internalLangFolder == null ? null : TextUtils.Replace(path, "GameData/", _internalLangFolder, StringComparison.OrdinalIgnoreCase);
	}

	/// <param name="path1"> - primary language </param>
	/// <param name="path2"> - secondary language </param>
	bool AddStringsFromFile(string path1, string path2, ref Dictionary<string, string> strings, bool ignoreLackOfFile) {
		//If error ocurred - do not log them if 'ignoreLackOfFile' is true
		//primary language:
		bool secondLang = _addStringsFromFile(path1, ref strings, false);

		// if we don't need to add strings from file 2 and add strings is unsuccesful - file doesn't exist and we are done.
		if(!secondLang && path2 == null) {
			// The local secondLang is true when the primary file loaded. Without a secondary path,
			// a primary failure ends the load.
			if(!ignoreLackOfFile) {
				LogFileReadingError(path1);
			}
			return false;
		}

		//secondary language for non-Russian localization
		if(path2 != null) {
			// The secondary file is read even after a successful primary load, but it only adds
			// keys the primary lacked. The call fails only when both files fail, and the logged
			// path is the primary one.
			bool res = _addStringsFromFile(path2, ref strings, true);
			if(!res && !secondLang) {
				if(!ignoreLackOfFile) {
					LogFileReadingError(path1);
				}
				return false;
			}
		}
		return true;
	}

	bool _addStringsFromFile(string filePath, ref Dictionary<string, string> strings, bool secondLang) {
		// A missing asset returns before strings is touched, so after a failed primary load
		// strings is still null and the secondary load creates it.
		TextAsset textAsset = AssetBundlesManager.Instance.Load<TextAsset>(filePath + ".txt");
		if(textAsset == null) {
			return false;
		}

		// The split drops empty lines, but a line of only spaces trims to empty, fails parsing and
		// rejects the whole file.
		string[] lines = textAsset.text.Split(new[] {"\n", "\r\n"}, StringSplitOptions.RemoveEmptyEntries);
		int length = lines.Length;

		var currentDict = new Dictionary<string, string>(length, StringComparer.OrdinalIgnoreCase);

		for(int i = 0; i < length; i++) {
			string line = lines[i].Trim();
			if(line.StartsWith(CommentToken)) {
				continue;
			}
			KeyValuePair<string, string>? data = GetSectionData(line);
			if(data == null) {
				Debug.LogErrorFormat("LocaleManager: Can't parse string: '{0}'. File: {1}", line, filePath);
				// The merge happens only after the loop, so one bad line means nothing from this
				// file is added.
				return false;
			}
			// duplicates in the same file are errors:
			if(!currentDict.ContainsKey(data.Value.Key)) {
				currentDict.Add(data.Value.Key, data.Value.Value);
			} else {
				LogDuplicateError(data.Value.Key, filePath);
			}
		}

		if(strings == null) {
			strings = new Dictionary<string, string>(length, StringComparer.OrdinalIgnoreCase);
		}

		// keys already present are kept. Duplicates are okay
		// in the secondary language file, but not in the
		// primary one:
		foreach(var kv in currentDict) {
			if(!strings.ContainsKey(kv.Key)) {
				strings.Add(kv.Key, kv.Value);
			} else if(!secondLang) {
				LogDuplicateError(kv.Key, filePath);
				// and ignore it
			}
		}
		return true;
	}

	static void LogFileReadingError(string path) {
		Debug.LogError("LocaleManager: Unable to read file: " + path);
	}

	static void LogDuplicateError(string key, string path) {
		Debug.LogErrorFormat("LocaleManager: Duplicated key '{0}' in the file: {1}", key, path);
	}

	/// <summary>
	/// Example: title = "Hello\nWorld" gives the key "title" and the value Hello, a newline, World.
	/// A line with no '=' or ending in '=' gives null, and a value without surrounding quotes also
	/// gives null.
	/// </summary>
	static KeyValuePair<string, string>? GetSectionData(string str) {
		int equalSignIndex = str.IndexOf(KeyValueSeparator);
		if(equalSignIndex < 0 || (equalSignIndex == str.Length - 1)) {
			return null;
		}

		string key = str.Substring(0, equalSignIndex).TrimEnd();
		string value = str.Substring(equalSignIndex + 1).TrimStart();
		// Literal backslash-n pairs become real newlines before the quotes are checked and
		// stripped.
		value = value.Replace("\\n", "\n");
		if(value[0] == '"' && value[value.Length - 1] == '"') {
			value = value.Substring(1, value.Length - 2);
		} else { // all strings must be in quotation - else it's error:
			return null;
		}
		
		return new KeyValuePair<string, string>(key, value);
	}
}
