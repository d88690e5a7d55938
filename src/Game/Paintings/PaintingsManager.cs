/*
 * Builds the painting catalogue for all chapters from a Lua collections script, attaches localized
 * strings and saved database records to it, and answers queries about it. Initialize must run
 * first: it parses the Lua table into per-chapter collections plus one flat list, then localizes
 * and matches database models against that flat list, so both later steps depend on parsing having
 * produced it. Chapter-scoped counts and random selection read the per-chapter dictionary, while
 * name lookups and the assembled total read the flat list. The component registers itself as the
 * static Instance in Awake and clears it in OnDestroy only while it is still the registered one.
 */
using System;
using System.Collections.Generic;
using NLua;
using UnityEngine;

namespace Game.Paintings
{
	[DisallowMultipleComponent]
	public class PaintingsManager : MonoBehaviour, IPaintingsManager
	{
		protected const string CollectionLuaFilepath = "Chapters/_common_lua/_collections.lua";
		private PaintingsCollection _paintings;
		/// <summary>
		/// Maps a chapter name to its paintings, matched case-insensitively. ParsePaintings refills
		/// it, and the collection objects in it are the same ones concatenated into _paintings.
		/// </summary>
		private readonly Dictionary<string, PaintingsCollection> _casePaintings = new Dictionary<string, PaintingsCollection>(32, StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// One database accessor is handed to every Painting created in ParsePaintings and is also
		/// used by LoadPaintings for the bulk read.
		/// </summary>
		private readonly DataAccessLayer.PaintingsDbAccess _poPaintingsDbAccess = new DataAccessLayer.PaintingsDbAccess();

		private PaintingsManager()
		{
		}

		public static IPaintingsManager Instance { get; private set; }

		protected void Awake()
		{
			if (Instance != null)
			{
				Debug.LogErrorFormat("Allowed only one instance of picture manager.");
				return;
			}

			Instance = this;
		}

		protected void OnDestroy()
		{
			// The reference check keeps a rejected duplicate that is being destroyed from clearing
			// the instance that is actually registered.
			if (object.ReferenceEquals(Instance, this))
				Instance = null;
		}

		public void Initialize()
		{
			//paintings
			using (var scriptHelper = new LuaScriptHelper())
			{
				scriptHelper.LoadScript(ExtDataUpdater.LuaScriptsPath + CollectionLuaFilepath, null);

				// If the script cannot be loaded, Initialize returns here, and neither
				// localization nor database state is loaded.
				if (scriptHelper.LuaObject == null)
				{
					Debug.LogErrorFormat("{0}: Can't read paintings list.", GetType().Name);
					return;
				}

				ParsePaintings(scriptHelper.LuaObject.GetTable("paintings"));
			}

			//localization

			LoadLocalization();

			//db
			LoadPaintings();
		}

		public PaintingsCollection Paintings
		{
			get { return _paintings; }
		}

		public PaintingsCollection GetChapterPaintings(string chapterName)
		{
			if (_casePaintings.ContainsKey(chapterName))
			{
				return _casePaintings[chapterName];
			}

			Debug.LogErrorFormat("{0}: Can't found paintings for chapter \"{1}\".", GetType().Name, chapterName);
			return null;
		}

		public int GetUncompletedPicturesCount(string chapterName)
		{
			PaintingsCollection p;
			// Counts the paintings that still have free fragments. An unknown chapter yields 0
			// without logging, unlike GetChapterPaintings.
			return !_casePaintings.TryGetValue(chapterName, out p) ? 0 : p.Count(x => x.FreeFragments > 0);
		}

		public int GetAvailableFragmentsCount(string chapterName)
		{
			var count = 0;

			PaintingsCollection p;
			if (_casePaintings.TryGetValue(chapterName, out p))
			{
				// Sums free fragments across the chapter, so paintings with 2, 0 and 3 free give
				// 5. An unknown chapter gives 0.
				p.ForEach(x => { count += x.FreeFragments; });
			}

			return count;
		}

		public IPainting GetWinPainting(string chapterName)
		{
			var paintings = GetChapterPaintings(chapterName);
			if (paintings == null)
			{
				return null;
			}

			// Candidates are paintings that are not assembled and still have free fragments. The
			// method returns null when the chapter is unknown or when none qualify.
			var list = paintings.FindAll(x => !x.Assembled && x.FreeFragments > 0);
			if (list.Count == 0)
			{
				return null;
			}

			// The integer overload of Random.Range excludes its upper bound, so id falls in
			// 0..Count-1.
			var id = UnityEngine.Random.Range(0, list.Count);

			return list[id];
		}

		public IPainting GetPainting(string paintingName)
		{
			var p = _paintings.Find(x => string.Equals(x.Name, paintingName, StringComparison.OrdinalIgnoreCase));
			if (p == null)
			{
				Debug.LogErrorFormat("{0}: Can't found \"{1}\" painting.", GetType().Name, paintingName);
				return null;
			}

			return p;
		}

		public int GetNumberOfAssembledPaintings()
		{
			return Paintings.Count(x => x.Assembled);
		}

		private void ParsePaintings(LuaTable table)
		{
			if (table == null)
			{
				Debug.LogErrorFormat("{0}: Can't found table \"paintings\" in the lua file.", GetType().Name);
				return;
			}

			var totalCount = 0;
			_casePaintings.Clear();

			// Chapters are gathered here first so they can be added to _paintings and
			// _casePaintings afterwards in sorted key order.
			var loadedPaintings = new Dictionary<string, PaintingsCollection>(32, StringComparer.OrdinalIgnoreCase);

			using (table)
			{
				foreach (KeyValuePair<object, object> keyValue in table)
				{
					var chapterName = keyValue.Key as string;
					if (string.IsNullOrEmpty(chapterName))
					{
						Debug.LogErrorFormat("{0}: Can't get chapter name from table key.", GetType().Name);
						continue;
					}

					var paintingsTable = keyValue.Value as LuaTable;
					if (paintingsTable == null)
					{
						Debug.LogErrorFormat("{0}: Can't get chapter \"{1}\" pictures from table.", GetType().Name, chapterName);
						continue;
					}

					using (paintingsTable)
					{
						// Indices 1 through the key count are read by position, which treats the
						// chapter table as a Lua array.
						var pCount = paintingsTable.Keys.Count;

						if (pCount == 0)
						{
							continue;
						}

						var list = new PaintingsCollection(16);

						for (var i = 1; i <= pCount; i++)
						{
							var table0 = paintingsTable[i] as LuaTable;
							if (table0 == null)
							{
								Debug.LogErrorFormat("{0}: Can't get picture settings.", GetType().Name);
								continue;
							}

							using (table0)
							{
								// Each entry must have exactly two fields; Lua numbers arrive as
								// long or double, hence the conversion before truncating to int.
								if (table0.Keys.Count != 2)
								{
									Debug.LogErrorFormat("{0}: Incorrect picture settings.", GetType().Name);
									continue;
								}

								var fileName = (string) table0[1];
								var fragmentsCount = Convert.ToDouble(table0[2]);

								// i is the entry's 1-based position in the Lua array, and it is
								// kept even when earlier entries were skipped, so it stays tied to
								// the script layout.
								var p = new Painting(fileName, chapterName, (int) fragmentsCount, _poPaintingsDbAccess, i);

								list.Add(p);
							}
						}

						totalCount += list.Count;
						// Chapter keys that differ only in case collide in this case-insensitive
						// dictionary and make Add throw.
						loadedPaintings.Add(chapterName, list);
					}
				}
			}

			_paintings = new PaintingsCollection(totalCount);
			var keys = loadedPaintings.Keys.ToList();
			// Sorting fixes the order of the flat list. For example, chapters ch2 and ch1 put
			// ch1's paintings first, then ch2's, each in script order.
			keys.Sort();

			for (var i = 0; i < keys.Count; i++)
			{
				var key = keys[i];
				var p = loadedPaintings[key];
				_paintings.AddRange(p);
				_casePaintings.Add(key, p);
			}

			loadedPaintings.Clear();
		}

		private void LoadLocalization()
		{
			var mgr = LocaleManager.Instance;

			mgr.LoadStrings("Assets/GameData/Paintings/strings", "@paintings_collection_localization", false);
			var pLocGroup = mgr.GetGroup("@paintings_collection_localization", false);

			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach (var p in _paintings)
			{
				p.AssignStrings(pLocGroup);
			}

			// The group is only needed while AssignStrings runs, so it is removed as soon as every
			// painting has read from it.
			mgr.DeleteGroup("@paintings_collection_localization");
		}

		private void LoadPaintings()
		{
			var dbModelsRaw = _poPaintingsDbAccess.ReadAll();
			var dbModels = new Dictionary<string, DataAccessLayer.Models.PaintingModel>(256);
			foreach (var model in dbModelsRaw)
			{
				// Database records are keyed by Name with the default case-sensitive comparer, and
				// a repeated name makes Add throw.
				dbModels.Add(model.Name, model);
			}

			foreach (var painting in _paintings)
			{
				DataAccessLayer.Models.PaintingModel dbModel;
				// Paintings without a stored record keep the state they were constructed with from
				// the script.
				if (dbModels.TryGetValue(painting.SerializationId, out dbModel))
				{
					painting.AssignDbModel(dbModel);
				}
			}
		}
	}
}
