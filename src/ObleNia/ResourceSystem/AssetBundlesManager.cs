/*
 * Finds, indexes and opens Unity asset bundles, preferring md5-named copies in the persistent data
 * Packs folder over files shipped inside the APK's streaming assets. InitNewAssetBundles reads the
 * bundle manifest, skips bundles for other languages and resolutions, and records which bundle
 * holds each asset and scene path. Load, LoadAsync and GetOrLoadBundleByPath use that map to open
 * a bundle and all of its dependencies, caching them in _openedBundles until
 * UnloadAllOpenedBundles. The version, internal file list, files info and manifest are static,
 * built lazily on first read and shared by every caller. InitNewAssetBundles must run before any
 * lookup, or path lookups return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ObleNia.ResourceSystem;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace ObleNia.ResourceSystem
{
	public class AssetBundlesManager : IAssetBundlesManager
	{
		/// <summary>
		/// Creates the manager on first access and returns that same object afterwards.
		/// </summary>
		public static IAssetBundlesManager Instance {
			get 
			{
				_instance = _instance ?? new AssetBundlesManager();
				return _instance;
			}
		}

		public const string BundlesDefaultVersion = "1.0.0";
		public const string BundlesVersionFileName = "bundles.ver";
		public const string FilesInfoFileName = "__files_info.json";
		public const string InternalFilesListName = "_internal_files.txt";
		public const string AssetsFolderName = "Packs";
		
		/// <summary>
		/// Names of bundles indexed by InitNewAssetBundles. It is static, so a later call to
		/// InitNewAssetBundles skips bundles that were indexed before.
		/// </summary>
		public static readonly HashSet<string> BundleNames = new HashSet<string>();

		public static readonly string AssetBundlesStreamingAssetsPath = Utils.PathCombine(UnityEngine.Application.streamingAssetsPath, AssetsFolderName);
		public static readonly string ResourcesPersistentDataPath = Utils.PathCombine(UnityEngine.Application.persistentDataPath, AssetsFolderName);
		
		/// <summary>
		/// GetActualResourcePathName resolves this name even when it has no files-info entry, and
		/// it then uses the plain name without an md5 suffix.
		/// </summary>
		public static readonly string AssetBundlesManifestBundleName = "Android";
		public static readonly string AssetBundlesManifestAssetName = "AssetBundleManifest";


		private static IAssetBundlesManager _instance;
		private static string _bundlesVersion;

		private static HashSet<string> _internalFilesNames;
		private static ResourceFilesInfo _resourceFilesInfo;

		/// <summary>
		/// Bundles currently loaded, keyed by bundle name without regard to case. A name appears
		/// here only while its bundle is open.
		/// </summary>
		private readonly Dictionary<string, UnityEngine.AssetBundle> _openedBundles = new Dictionary<string, UnityEngine.AssetBundle>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Maps a scene file name without extension to its full scene path inside a bundle.
		/// </summary>
		private readonly Dictionary<string, string> _bundleScenesPathsByName = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Maps every asset and scene path found by InitNewAssetBundles to the bundle that contains
		/// it. All path lookups read from this map.
		/// </summary>
		private readonly Dictionary<string, string> _bundleNameByAssetPath = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
		private static UnityEngine.AssetBundleManifest _allBundlesManifest;
		
		#region Properties

        /// <summary>
        /// Resolved once and cached. If the version file is on the internal list, it is read from
        /// the APK. Otherwise it is read from the persistent folder. When neither gives text, the
        /// value falls back to "1.0.0".
        /// </summary>
        public static string BundlesVersion
		{
			get 
			{
				if (_bundlesVersion != null)
				{
					return _bundlesVersion;
				}

				if (IsInternalFile(BundlesVersionFileName))
				{
					_bundlesVersion = ResourceFilesUtils.GetStringFromStreamingAssetsFile(BundlesVersionFileName);
				}
				else
				{
					var fullPath = Utils.PathCombine(ResourcesPersistentDataPath, BundlesVersionFileName);
					if (File.Exists(fullPath))
					{
						_bundlesVersion = File.ReadAllText(fullPath);
					}
				}
				
				if (string.IsNullOrEmpty(_bundlesVersion))
				{
					_bundlesVersion = BundlesDefaultVersion;
				}
				
				return _bundlesVersion;
			}
		}

		/// <summary>
		/// The next read of BundlesVersion resolves the version again from the files.
		/// </summary>
		public static void ResetBundlesVersion()
		{
			_bundlesVersion = null;
		}
		
		/// <summary>
		/// Returns false when the internal list could not be read and is null.
		/// </summary>
		public static bool IsInternalFile(string bundleName)
		{
			return InternalFilesNames != null && InternalFilesNames.Contains(bundleName);
		}

		/// <summary>
		/// Read from a line-per-name text file in the APK and compared without regard to case. A
		/// failed read leaves the field null, so the next access tries again.
		/// </summary>
		public static HashSet<string> InternalFilesNames
		{
			get 
			{
				if (_internalFilesNames != null)
				{
					return _internalFilesNames;
				}
				
				_internalFilesNames = ResourceFilesUtils.GetHashSetFromStreamingAssetsFile(InternalFilesListName, StringComparer.OrdinalIgnoreCase);
				
				return _internalFilesNames;
			}
		}

		public static ResourceFilesInfo ResourceFilesInfo
		{
			get
			{
				if (_resourceFilesInfo != null)
				{
					return _resourceFilesInfo;
				}
				// A null path makes the reader try the persistent folder first and then the APK. A
				// null result is not cached, so it is retried on the next access.
				_resourceFilesInfo = ResourceFilesUtils.GetResourceFilesInfo(null);
				return _resourceFilesInfo;
			}
		}

		public static UnityEngine.AssetBundleManifest AllBundlesManifest
		{
			get
			{
				if (_allBundlesManifest != null)
				{
					return _allBundlesManifest;
				}
				
                // The manifest bundle is found like any other bundle: first in the persistent
                // folder, then among the internal files.
                var fullPath = ResourceFilesUtils.GetActualResourcePathName(AssetBundlesManifestBundleName);
				if (!string.IsNullOrEmpty(fullPath))
				{
					return _allBundlesManifest = LoadAssetBundleManifest(fullPath);
				}
				
				// The failure is not cached, so each access tries again and logs again.
				UnityEngine.Debug.LogErrorFormat("Can't get actual resource pathname for AllBundlesManifest!");
				return null;
			}
		}

		#endregion

		private static string LogPrefix
		{
			get { return "AssetBundlesManager: "; }
		}

		/// <summary>
		/// Indexes bundle contents without keeping the bundles open. Each accepted bundle is
		/// loaded, its asset and scene paths are recorded, and then it is unloaded.
		/// </summary>
		public void InitNewAssetBundles()
		{
			if (!Directory.Exists(ResourcesPersistentDataPath))
			{
				Directory.CreateDirectory(ResourcesPersistentDataPath);
			}

			var tmpAssetNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			
			var watch = new Stopwatch();
			watch.Start();

			// Without the manifest nothing can be indexed. The method returns before
			// ParseResourcesList, so the resource list is not passed on.
			if (AllBundlesManifest == null)
			{
				UnityEngine.Debug.LogError(LogPrefix + "AllBundlesManifest is NULL!");
				return;
			}

			var allAssetBundlesNames = AllBundlesManifest.GetAllAssetBundles();
			foreach (var bundleName in allAssetBundlesNames)
			{
				// Skips bundles whose names carry a language code or resolution that this device
				// does not use.
				if (!ResourceFilesUtils.IsResourceFilePassRequirements(bundleName))
				{
					continue;
				}
				
				if (BundleNames.Contains(bundleName))
				{
					continue;
				}

				// Null when the bundle has no files-info entry or no file exists in the persistent
				// folder or among the internal files.
				var bundlePath = ResourceFilesUtils.GetActualResourcePathName(bundleName);
				if (bundlePath == null)
				{
					continue;
				}

				var bundle = UnityEngine.AssetBundle.LoadFromFile(bundlePath);
				if (bundle == null)
				{
					UnityEngine.Debug.LogErrorFormat(LogPrefix + "Failed to load AssetBundle from path: '{0}'!", bundlePath);
					continue;
				}
				
				// The name is marked as indexed only after the load succeeds, so a bundle that
				// failed to load is tried again on a later call.
				BundleNames.Add(bundleName);
				
				var assetNames = bundle.GetAllAssetNames();
				foreach (var path in assetNames)
				{
					tmpAssetNames.Add(path);
					// Dictionary.Add throws if another bundle already mapped the same path,
					// compared without regard to case.
					_bundleNameByAssetPath.Add(path, bundleName);
				}

				// Only streamed-scene bundles list scenes. Other bundles are released here.
				if (!bundle.isStreamedSceneAssetBundle)
				{
					bundle.Unload(true);
					continue;
				}
				
				var scenePaths = bundle.GetAllScenePaths();
				foreach (var path in scenePaths)
				{
					var sceneName = System.IO.Path.GetFileNameWithoutExtension(path);
					if (string.IsNullOrEmpty(sceneName))
					{
						UnityEngine.Debug.LogErrorFormat(LogPrefix + "Can't get scene name from path: '{0}'!", path);
						bundle.Unload(true);
						continue;
					}
					
					// Scene paths are mapped to their bundle too, so BundleHasPath and
					// GetOrLoadBundleByPath also accept scene paths.
					_bundleNameByAssetPath.Add(path, bundleName);
					// A later scene with the same file name in a different folder replaces the earlier one.
					_bundleScenesPathsByName[sceneName] = path;
				}
				bundle.Unload(true);
			}

			// Passes only the asset paths collected during this call, not those indexed by earlier
			// calls.
			ResPathsProvider.Instance.ParseResourcesList(tmpAssetNames);
			
			watch.Stop();

			UnityEngine.Debug.LogFormat(LogPrefix + "New asset bundles are analyzed and parsed in {0} msec.", watch.ElapsedMilliseconds);
		}

		/// <summary>
		/// Unload(false) releases the manifest bundle but keeps the manifest object already loaded
		/// from it usable.
		/// </summary>
		public static UnityEngine.AssetBundleManifest LoadAssetBundleManifest(string manifestBundlePathName)
		{
			var manifestBundle = UnityEngine.AssetBundle.LoadFromFile(manifestBundlePathName);
			if (manifestBundle == null)
			{
				UnityEngine.Debug.LogErrorFormat(LogPrefix + "Failed to load ManifestBundle from path: '{0}'!", manifestBundlePathName);
				return null;
			}
			
			var allBundlesManifest = (UnityEngine.AssetBundleManifest)manifestBundle.LoadAsset(AssetBundlesManifestAssetName);
			if (allBundlesManifest == null)
			{
				manifestBundle.Unload(false);
				UnityEngine.Debug.LogErrorFormat(LogPrefix + "Failed to load ManifestAsset from ManifestBundle!");
				return null;
			}

			manifestBundle.Unload(false);
			return allBundlesManifest;
		}

		public string GetScenePathByName(string sceneName)
		{
			string path;
			_bundleScenesPathsByName.TryGetValue(sceneName, out path);
			return path;
		}

		public bool BundleHasPath(string path)
		{
			return _bundleNameByAssetPath.ContainsKey(path);
		}

		/// <summary>
		/// Returns the cached bundle when it is already open. Otherwise it loads the bundle and
		/// then every dependency that is not yet open. Returns null when the path is unknown or the
		/// bundle fails to load.
		/// </summary>
		public UnityEngine.AssetBundle GetOrLoadBundleByPath(string path)
		{
			var bundleName = GetBundleNameByPath(path);
			if (string.IsNullOrEmpty(bundleName))
			{
				return null;
			}

			UnityEngine.AssetBundle bundle;
			_openedBundles.TryGetValue(bundleName, out bundle);
			if (bundle != null)
			{
				return bundle;
			}
			var bundlePathName = ResourceFilesUtils.GetActualResourcePathName(bundleName);
			bundle = LoadAssetBundleFromFile(bundlePathName);
			if (bundle == null)
			{
				return null;
			}
			
			// The main bundle is cached before its dependencies. It stays cached even if a
			// dependency fails, and the loop below skips it if it appears among its own
			// dependencies.
			_openedBundles.Add(bundleName, bundle);
			Debug.LogFormat("{0} Bundle '{1}' is loaded.", LogPrefix, bundlePathName);
			
			// Without a manifest the bundle is returned alone, with no dependencies loaded.
			var allBundlesManifest = AllBundlesManifest;
			if (allBundlesManifest == null)
			{
				return bundle;
			}
			var deps = allBundlesManifest.GetAllDependencies(bundleName);
			if (deps == null || deps.Length == 0)
			{
				return bundle;
			}

			// Example: A needs B, and B needs C and A. Starting from [B], the list grows to [B, C,
			// A]. A is already open, so the loop below skips it.
			var allDependenciesNames = new List<string>(deps);

			// Breadth-first expansion: each name appended to the list is queried in turn until
			// none are left. A name already in the list is not added again, and the loop below
			// skips those already opened.
			var cycleIndex = 0;
			do
			{
				deps = allBundlesManifest.GetAllDependencies(allDependenciesNames[cycleIndex++]);
				if (deps != null && deps.Length > 0)
				{
					allDependenciesNames.AddRange(deps.Where(d => !allDependenciesNames.Contains(d)).ToArray());
				}
			} while (cycleIndex < allDependenciesNames.Count);
			
			foreach (var dependencyBundleName in allDependenciesNames)
			{
				if (_openedBundles.ContainsKey(dependencyBundleName))
				{
					continue;
				}
				
				var dependencyBundlePathName = ResourceFilesUtils.GetActualResourcePathName(dependencyBundleName);
				var depBundle = LoadAssetBundleFromFile(dependencyBundlePathName);
				
				// A dependency that fails to load is not stored.
				if (depBundle == null)
				{
					continue;
				}
				_openedBundles.Add(dependencyBundleName, depBundle);
				Debug.LogFormat("{0} Dependency bundle '{1}' is loaded.", LogPrefix, dependencyBundlePathName);
			}
			
			return bundle;
		}

		/// <summary>
		/// Logs the failure and returns null instead of throwing.
		/// </summary>
		private static UnityEngine.AssetBundle LoadAssetBundleFromFile(string bundlePathName)
		{
			var bundle = UnityEngine.AssetBundle.LoadFromFile(bundlePathName);
			if (bundle == null)
			{
				UnityEngine.Debug.LogErrorFormat(LogPrefix + "Can't load asset bundle at path '{0}'!", bundlePathName);
				return null;
			}
			return bundle;
		}

		/// <summary>
		/// Coroutine version of GetOrLoadBundleByPath. The bundle is the last value it yields,
		/// which LoadAsync reads through ReturnVal. On failure it ends without yielding a bundle.
		/// </summary>
		public IEnumerator GetOrLoadBundleByPathAsync(string path)
		{
			var bundleName = GetBundleNameByPath(path);
			if (string.IsNullOrEmpty(bundleName))
			{
                yield break;
			}

			UnityEngine.AssetBundle bundle;
			_openedBundles.TryGetValue(bundleName, out bundle);
			if (bundle != null)
			{
				yield return bundle;
                yield break;
			}
			var bundlePathName = ResourceFilesUtils.GetActualResourcePathName(bundleName);
			// Waits for the nested load coroutine and then takes its result.
			var bundleRoutine = CoroutineStarter.StartCoroutine<UnityEngine.AssetBundle>(LoadAssetBundleFromFileAsync(bundlePathName));
			yield return bundleRoutine.Coroutine;
			bundle = bundleRoutine.ReturnVal;
			if (bundle == null)
			{
                yield break;
			}
			
			_openedBundles.Add(bundleName, bundle);
			Debug.LogFormat("{0} Bundle '{1}' is loaded.", LogPrefix, bundlePathName);
			
			var allBundlesManifest = AllBundlesManifest;
			if (allBundlesManifest == null)
			{
				yield return bundle;
                yield break;
			}
			var deps = allBundlesManifest.GetAllDependencies(bundleName);
			if (deps == null || deps.Length == 0)
			{
				yield return bundle;
                yield break;
			}

			var allDependenciesNames = new List<string>(deps);

			if (allDependenciesNames.Count > 0)
			{
				var cycleIndex = 0;
				do
				{
					deps = allBundlesManifest.GetAllDependencies(allDependenciesNames[cycleIndex++]);
					if (deps != null && deps.Length > 0)
					{
						allDependenciesNames.AddRange(deps.Where(d => !allDependenciesNames.Contains(d)).ToArray());
					}
				} while (cycleIndex < allDependenciesNames.Count);
			}

			// Dependencies are loaded one after another, and each load is awaited before the next
			// begins.
			foreach (var dependencyBundleName in allDependenciesNames)
			{
				if (_openedBundles.ContainsKey(dependencyBundleName))
				{
					continue;
				}
				
				var dependencyBundlePathName = ResourceFilesUtils.GetActualResourcePathName(dependencyBundleName);

				var depBundleRoutine = CoroutineStarter.StartCoroutine<UnityEngine.AssetBundle>(LoadAssetBundleFromFileAsync(dependencyBundlePathName));
				yield return depBundleRoutine.Coroutine;
				var depBundle = depBundleRoutine.ReturnVal;
				if (depBundle == null)
				{
					continue;
				}
				_openedBundles.Add(dependencyBundleName, depBundle);
				Debug.LogFormat("{0} Dependency bundle '{1}' is loaded.", LogPrefix, dependencyBundlePathName);
			}
			yield return bundle;
		}

		/// <summary>
		/// Yields the request first, so the coroutine resumes only after loading finishes. It then
		/// yields the bundle, or nothing if loading failed.
		/// </summary>
		private static IEnumerator LoadAssetBundleFromFileAsync(string bundlePathName)
		{
			var bundleRequest = UnityEngine.AssetBundle.LoadFromFileAsync(bundlePathName);
			yield return bundleRequest;
			if (bundleRequest.assetBundle == null)
			{
				UnityEngine.Debug.LogErrorFormat(LogPrefix + "Can't load asset bundle at path '{0}'!", bundlePathName);
				yield break;
			}
			yield return bundleRequest.assetBundle;
		}

		/// <summary>
		/// The same path selects the bundle through the index and names the asset inside it.
		/// </summary>
		public T Load<T>(string path) where T : Object
		{
			var bundle = GetOrLoadBundleByPath(path);
			if (bundle != null)
			{
				return bundle.LoadAsset<T>(path);
			}
			return null;
		}

		/// <summary>
		/// Yields the loaded asset as its last value. If no bundle could be opened, it yields
		/// nothing.
		/// </summary>
		public IEnumerator LoadAsync<T>(string path) where T: Object
		{
			var bundleRoutine = CoroutineStarter.StartCoroutine<UnityEngine.AssetBundle>(GetOrLoadBundleByPathAsync(path));
			yield return bundleRoutine.Coroutine;
			var bundle = bundleRoutine.ReturnVal;
			if (bundle == null)
			{
                yield break;
			}
			
			var req = bundle.LoadAssetAsync<T>(path);
			yield return req.asset;
		}
		
		/// <summary>
		/// When destroyObjects is true, Unity also destroys the objects already loaded from these
		/// bundles.
		/// </summary>
		public void UnloadAllOpenedBundles(bool destroyObjects)
		{
			foreach (var pair in _openedBundles)
			{
				// Bundles are unloaded and the cache is cleared, so GetOrLoadBundleByPath opens
				// them again.
				pair.Value.Unload(destroyObjects);
			}
			_openedBundles.Clear();
		}

		#region Bundle parsing

		/// <summary>
		/// Returns the live dictionary, so changes made by a caller affect GetScenePathByName.
		/// </summary>
		public Dictionary<string, string> ScenesPathsByName
		{
			get { return _bundleScenesPathsByName; }
		}

		private string GetBundleNameByPath(string path)
		{
			string result;
			_bundleNameByAssetPath.TryGetValue(path, out result);
			return result;
		}
		
		#endregion
		
		#region Streaming assets utils
		
		/// <summary>
		/// Helpers that resolve bundle file paths, apply the language and resolution filters, and
		/// read text files from the APK.
		/// </summary>
		public static class ResourceFilesUtils
		{
			/// <summary>
			/// Example: "ui.bundle" with md5 "abc" becomes "ui_abc.bundle". If that file exists in
			/// the persistent folder, its path is returned. If not, and that hashed name is on the
			/// internal list, the streaming-assets path built from the original name is returned.
			/// In all other cases the result is null.
			/// </summary>
			public static string GetActualResourcePathName(string resourceFullName)
			{
				string relativeName = null;
				var resourceFileInfo = AssetBundlesManager.ResourceFilesInfo.GetFileInfo(resourceFullName);
				if (resourceFileInfo != null)
				{
					var fileMd5 = resourceFileInfo.md5;

					var fileNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(resourceFullName);
					var fileExt = System.IO.Path.GetExtension(resourceFullName);
					relativeName = fileNameWithoutExt + '_' + fileMd5 + fileExt;
				}

				if (resourceFileInfo == null && !string.Equals(resourceFullName, AssetBundlesManager.AssetBundlesManifestBundleName))
				{
					return null;
				}

				var relName = relativeName ?? resourceFullName;
				var persistentDataPath = Utils.PathCombine(AssetBundlesManager.ResourcesPersistentDataPath, relName);
				if (File.Exists(persistentDataPath))
				{
					return persistentDataPath;
				}

				if (!AssetBundlesManager.IsInternalFile(relName))
				{
					return null;
				}
				
				var result = Utils.PathCombine(AssetBundlesStreamingAssetsPath, resourceFullName);
                return result;
			}

			/// <summary>
			/// Splitting on both characters handles "\r\n" endings. The empty pieces between them
			/// are dropped later.
			/// </summary>
			private static readonly char[] SplitLinesChars = new char[] { '\n', '\r' };
			private static List<string> _appLangCodesToSkip;
			private static List<string> _appResolutionsToSkip;

			/// <summary>
			/// Lowercased codes of every listed language except the internal and current ones. The
			/// list is cached after the first build, even when it was left empty because a code was
			/// missing.
			/// </summary>
			public static List<string> AppLangCodesToSkip
			{
				get 
				{
					if (_appLangCodesToSkip != null)
					{
						return _appLangCodesToSkip;
					}
				
					_appLangCodesToSkip = new List<string>();
					if (string.IsNullOrEmpty(AppGlobal.LangCodeInternal))
					{
						UnityEngine.Debug.LogError("AppGlobal.LangCodeInternal is null or empty!");
						return _appLangCodesToSkip;
					}
					if (string.IsNullOrEmpty(AppGlobal.LangCode))
					{
						UnityEngine.Debug.LogError("AppGlobal.LangCode is null or empty!");
						return _appLangCodesToSkip;
					}
				
					foreach (var kv in AppGlobal.LanguageList)
					{
						if (string.Equals(kv.Value, AppGlobal.LangCodeInternal))
						{
							continue;
						}

						if (string.Equals(kv.Value, AppGlobal.LangCode))
						{
							continue;
						}
                    
						_appLangCodesToSkip.Add(kv.Value.ToLower());
					}
					return _appLangCodesToSkip;
				}
			}

			/// <summary>
			/// "WxH" strings for every graphics profile whose resolution differs from the current
			/// one. The set drops duplicate resolutions.
			/// </summary>
			public static List<string> AppResolutionsToSkip
			{
				get 
				{
					if (_appResolutionsToSkip != null)
					{
						return _appResolutionsToSkip;
					}

					var set = new HashSet<string>();
                    foreach (var profile in GraphProfilesConsts.ProfilesList)
                    {
	                    if (profile.Resolution == AppGlobal.GraphResProfile.Resolution)
	                    {
		                    continue;
	                    }
                        var resolutionName = string.Format("{0}x{1}", profile.Resolution.x, profile.Resolution.y);
                        set.Add(resolutionName);
                    }
                    _appResolutionsToSkip = new List<string>(set.Count);
                    foreach (var item in set)
                    {
                        _appResolutionsToSkip.Add(item);
                    }
                    return _appResolutionsToSkip;
				}
			}

			public static bool IsResourceFilePassRequirements(string bundleName)
			{
				// When a name longer than 39 characters has '_' at index Length-39, only the part
				// before it is searched. Example: a 50-character name with '_' at index 11 is
				// searched in its first 10 characters.
				var skipAssetPostfix1 = bundleName.Length > 39 && bundleName[bundleName.Length - 32 - 7] == '_';
				var bundleNameLengthTmp = skipAssetPostfix1 ? bundleName.Length - 1 - 32 - 7 : bundleName.Length;

				// The match is ordinal and case-sensitive, and it finds a code anywhere within the
				// searched part of the name.
				for (int i = AppLangCodesToSkip.Count - 1; i >= 0; i--)
				{
					var langPostfix = AppLangCodesToSkip[i];
					if (bundleName.IndexOf(langPostfix, 0, bundleNameLengthTmp, StringComparison.Ordinal) > -1)
					{
						return false;
					}
				}
				
				for (int i = AppResolutionsToSkip.Count - 1; i >= 0; i--)
				{
					var resLowerCase = AppResolutionsToSkip[i];
					if (bundleName.IndexOf(resLowerCase, 0, bundleNameLengthTmp, StringComparison.Ordinal) > -1)
					{
						return false;
					}
				}
				
				return true;
			}

			/// <summary>
			/// Reads the entry under assets/Packs/ in the APK zip. Empty text counts as a failure
			/// and gives null.
			/// </summary>
			public static string GetStringFromStreamingAssetsFile(string fileName)
			{
				string result;
				var path = "assets/" + AssetsFolderName + '/' + fileName;
				result = ZipPacksManager.ApkZipPack.TryGetEntryString(path);
				if (string.IsNullOrEmpty(result))
				{
					UnityEngine.Debug.LogErrorFormat("Can't get string from streaming assets file: '{0}'!", fileName);
					return null;
				}
				return result;
			}

			/// <summary>
			/// Unlike the string reader, empty text succeeds here and gives an empty array. Only a
			/// missing entry gives null.
			/// </summary>
			public static string[] GetListFromStreamingAssetsFile(string fileName)
			{
				string[] result;
				var path = "assets/" + AssetsFolderName + '/' + fileName;
				var tmpResult = ZipPacksManager.ApkZipPack.TryGetEntryString(path);
				if (tmpResult == null)
				{
					UnityEngine.Debug.LogErrorFormat("Can't get list from streaming assets file: '{0}'!", fileName);
					return null;
				}
				result = tmpResult.Split(SplitLinesChars, StringSplitOptions.RemoveEmptyEntries);
				return result;
			}

			/// <summary>
			/// Blank lines are dropped. Repeated lines collapse into one element under the given
			/// comparer.
			/// </summary>
			public static HashSet<string> GetHashSetFromStreamingAssetsFile(string fileName, StringComparer comparer)
			{
				var path = "assets/" + AssetsFolderName + '/' + fileName;
				var tmpResult = ZipPacksManager.ApkZipPack.TryGetEntryString(path);
				if (tmpResult == null)
				{
					UnityEngine.Debug.LogErrorFormat("Can't get hashset from streaming assets file: '{0}'!", fileName);
					return null;
				}

				var splitted = tmpResult.Split(SplitLinesChars, StringSplitOptions.RemoveEmptyEntries);
				var result = new HashSet<string>(splitted, comparer);
				return result;
			}

			/// <summary>
			/// An explicit path is used only if that file exists. Otherwise the persistent-folder
			/// copy is read, and if that is missing, the copy in the APK is read. Returns null when
			/// no text is found.
			/// </summary>
			public static ResourceFilesInfo GetResourceFilesInfo(string path)
			{
				string resFileInfoText;
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
				{
					resFileInfoText = File.ReadAllText(path, Encoding.ASCII);
				}
				else
				{
					// Get path from persistent data directory
					path  = Utils.PathCombine(AssetBundlesManager.ResourcesPersistentDataPath, FilesInfoFileName);

					// Get path from streaming assets
					resFileInfoText = File.Exists(path) ? File.ReadAllText(path, Encoding.ASCII) : GetStringFromStreamingAssetsFile(FilesInfoFileName);
				}

				if (string.IsNullOrEmpty(resFileInfoText))
				{
					return null;
				}

				return (ResourceFilesInfo)UnityEngine.JsonUtility.FromJson(resFileInfoText, typeof(ResourceFilesInfo));
			}
		}

		#endregion
	}
}
