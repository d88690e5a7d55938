/*
 * A lazily created single instance that maps, for each resource type, a group key to the directory
 * holding that group. ParseResourcesList scans asset paths for marker text files whose names
 * contain "restype_" followed by a type name. It derives each group key from the surrounding
 * folder names by rules that depend on the type, and stores the marker's directory with a trailing
 * slash. Every resource type gets an empty case-insensitive map at construction, so indexing by
 * type never misses.
 */
namespace ObleNia.ResourceSystem
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using static Utils;

    using UnityEngine;

    public class ResPathsProvider : IResPathsProvider
    {
        public static IResPathsProvider Instance
        {
            // The instance is created on first access and reused after that.
            get { return _instance ?? (_instance = new ResPathsProvider()); }
        }

        public Dictionary<ResourceType, Dictionary<string, string>> ResTypesGroupsDictionary
        {
            get { return _resTypesGroupsDictionary; }
        }

        private static ResPathsProvider _instance;

        private readonly Dictionary<ResourceType, Dictionary<string, string>> _resTypesGroupsDictionary;

        private ResPathsProvider()
        {
            var resourceTypes = Enum.GetValues(typeof(ResourceType));
            _resTypesGroupsDictionary = new Dictionary<ResourceType, Dictionary<string, string>>(resourceTypes.Length);
            foreach (var resourceType in resourceTypes)
            {
                // Each enum value gets its own map with ordinal, case-insensitive keys, so group
                // lookups ignore case.
                _resTypesGroupsDictionary.Add((ResourceType)resourceType,
                    new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
            }
        }

        public void ParseResourcesList(HashSet<string> assetsPathNames)
        {
            ParseResourcesListInternal(assetsPathNames, _resTypesGroupsDictionary);
        }

        private static bool TryGetRestypeFromFileName(string filePathName, out ResourceType resType)
        {
            // The out value must be assigned on every path; callers ignore it whenever false is
            // returned.
            resType = ResourceType.Anim;
            if (!TextUtils.HasExtension(filePathName, ".txt"))
            {
                return false;
            }

            var name = Path.GetFileNameWithoutExtension(filePathName);

            if (String.IsNullOrEmpty(name))
            {
                return false;
            }

            // The keyword is found anywhere in the name, ignoring case. For example,
            // "foo_restype_Sprite" gives position 4 and the type text "Sprite".
            var resTypePos = name.IndexOf(ResTypeKeyword, StringComparison.OrdinalIgnoreCase);

            if (resTypePos < 0)
            {
                return false;
            }

            var resTypeString = name.Substring(ResTypeKeywordLength + resTypePos, name.Length - ResTypeKeywordLength - resTypePos);
            resType = EnumHelper<ResourceType>.Convert(resTypeString);

            return true;
        }

        private static readonly string ResTypeKeyword = "restype_";
        private static readonly int ResTypeKeywordLength = ResTypeKeyword.Length;

        private static readonly string ResAudioVideoCommonKeyword = "_common";

        private void ParseResourcesListInternal(HashSet<string> pathsList, Dictionary<ResourceType, Dictionary<string, string>> trgDictionary)
        {
            foreach (var sourcePath in pathsList)
            {
                ResourceType resType;
                if (!TryGetRestypeFromFileName(sourcePath, out resType))
                {
                    continue;
                }

                var parentDir = Path.GetDirectoryName(sourcePath);
                string key;
                // ReSharper disable once SwitchStatementMissingSomeCases
                switch (resType)
                {
                    case ResourceType.UISprite: // Fall down
                    case ResourceType.SceneSprite: // Fall down
                    case ResourceType.Sprite: // Fall down
                    case ResourceType.ParticleSprite: // Fall down
                    case ResourceType.Anim: // Fall down
                    case ResourceType.Font:
                        // Sprite, animation and font groups take the name of the folder that holds
                        // the marker; for example "Assets/UI/Icons/restype_UISprite.txt" gives the
                        // key "Icons".
                        key = Path.GetFileName(parentDir);
                        break;
                    case ResourceType.Video:
                    {
                        // Video keys come from the grandparent folder, and if that folder is
                        // "_common" the key comes from one level higher. For example,
                        // "A/Intro/_common/X/restype_Video.txt" gives "Intro".
                        var parentDir2 = Path.GetDirectoryName(parentDir);
                        var grandDir2 = Path.GetFileName(parentDir2);
                        if (String.Equals(grandDir2, ResAudioVideoCommonKeyword, StringComparison.OrdinalIgnoreCase))
                        {
                            var folderForAssetsInside = Path.GetDirectoryName(parentDir2);
                            key = Path.GetFileName(folderForAssetsInside);
                        }
                        else
                        {
                            key = grandDir2;
                        }
                    }

                        break;
                    case ResourceType.Audio:
                    {
                        var parentDir2 = Path.GetDirectoryName(parentDir);
                        var grandDir2 = Path.GetFileName(parentDir2);
                        key = grandDir2;

                        // Under a grandparent named "Audio", the key follows how the marker
                        // folder's name ends: Ambients, Music, or Sounds (which maps to "Common").
                        // Any other ending keeps the grandparent name as the key.
                        if (grandDir2.Equals(ResourceType.Audio.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (parentDir.EndsWith("Ambients", StringComparison.OrdinalIgnoreCase))
                            {
                                key = "Ambients";
                            }
                            else if (parentDir.EndsWith("Music", StringComparison.OrdinalIgnoreCase))
                            {
                                key = "Music";
                            }
                            else if (parentDir.EndsWith("Sounds", StringComparison.OrdinalIgnoreCase))
                            {
                                key = "Common";
                            }
                        }
                        else if (grandDir2.Equals("Sounds", StringComparison.OrdinalIgnoreCase) && parentDir.EndsWith("Preload", StringComparison.OrdinalIgnoreCase))
                        {
                            // A folder ending in "Preload" under "Sounds" forms its own "Preload"
                            // group.
                            key = "Preload";
                        }
                        else if (grandDir2.Equals(ResAudioVideoCommonKeyword, StringComparison.OrdinalIgnoreCase))
                        {
                            // As with video, a "_common" grandparent passes the key up to the
                            // folder above it.
                            var folderForAssetsInside = Path.GetDirectoryName(parentDir2);
                            key = Path.GetFileName(folderForAssetsInside);
                        }
                    }
                        break;
                    default:
                        // Any other type found in a marker name makes parsing throw, which stops
                        // the whole scan.
                        throw new ArgumentOutOfRangeException();
                }

                // A later marker with the same type and key overwrites an earlier one, so the last
                // path in the set's enumeration order wins.
                trgDictionary[resType][key] = parentDir + '/';
            }
        }

        public ICollection<string> GetResourcesKeys(ResourceType resourceType)
        {
            // Returns the dictionary's live key collection, which reflects any later parse.
            return ResTypesGroupsDictionary[resourceType].Keys;
        }

        public bool HasResourcePath(ResourceType resourceType, string resourceKey)
        {
            return ResTypesGroupsDictionary[resourceType].ContainsKey(resourceKey);
        }

        public string GetResourcePath(ResourceType resourceType, string resourceKey, bool showLog = true)
        {
            string path;
            ResTypesGroupsDictionary[resourceType].TryGetValue(resourceKey, out path);
            // A missing key leaves the path null. The error is logged unless showLog is false, and
            // null is returned either way.
            if (string.IsNullOrEmpty(path))
            {
                if (showLog)
                {
                    Debug.LogErrorFormat("ResPathProvider: Can't resolve path for key '{0}' with type {1}", resourceKey, resourceType);
                }
            }

            return path;
        }
    }
}
