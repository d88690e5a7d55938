/*
 * Static helpers that load text assets from asset bundles and turn them into lines, format values,
 * sprite rectangles and border tables. Other helpers build resolution- and format-specific
 * resource paths. Each loaded text asset or ExtData asset is released with Resources.UnloadAsset
 * once its data has been read. ReadStringAsync runs the same read-and-split path as
 * ReadStringsList, but inside a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public static class ResourceHelper
    {
        public static void Destroy(UnityEngine.Object obj)
        {
            // Unity's overloaded equality also treats destroyed objects as null, so those are
            // skipped as well.
            if (obj == null)
                return;

            UnityEngine.Object.Destroy(obj);
        }

        static readonly char[] LineDelimiters = {'\n', '\r'};
        /// <summary>
        /// Splitting "icon {Rect=4 8 32 16} true" on these delimiters with empty entries removed
        /// gives icon, 4, 8, 32, 16 and true.
        /// </summary>
        static readonly string[] SpriteDataDelimiters = { "{", "}", "Rect=", " "};
        static readonly string ForcedFormatFileName = "format.txt";

        /// <summary>
        /// The file name is appended directly, so path must already end with a separator. A missing
        /// or empty asset yields none. Otherwise the first non-empty line is parsed
        /// case-insensitively, and Enum.Parse throws on an unknown name.
        /// </summary>
        public static GraphResourcesFormats ReadForcedFormat(string path)
        {
            var formatAsset = AssetBundlesManager.Instance.Load<TextAsset>(path + ForcedFormatFileName);
            if (formatAsset == null || string.IsNullOrEmpty(formatAsset.text))
                return GraphResourcesFormats.none;
            
            var lines = formatAsset.text.Split(LineDelimiters, StringSplitOptions.RemoveEmptyEntries);
            Resources.UnloadAsset(formatAsset);

            return (GraphResourcesFormats)Enum.Parse(typeof(GraphResourcesFormats), lines[0], true);
        }

        public static string[] SplitTextToLines(string text)
        {
            // Removing empty entries means "\r\n" endings and blank lines produce no empty
            // strings. Lines made only of spaces are kept.
            var listText = text.Split(LineDelimiters, StringSplitOptions.RemoveEmptyEntries);
            
            return listText;
        }

        /// <summary>
        /// Returns null, not an empty array, for both a missing asset and an empty one. showLog
        /// only controls logging.
        /// </summary>
        public static string[] ReadStringsList(string path, bool showLog = true)
        {
            var formatAsset = AssetBundlesManager.Instance.Load<TextAsset>(path);
            if (formatAsset == null)
            {
                if(showLog)
                    Debug.LogErrorFormat("Can't read string list from asset \"{0}\".", path);
                
                return null;
            }
            var lines = SplitTextToLines(formatAsset.text);
            Resources.UnloadAsset(formatAsset);

            if (lines.Length == 0)
            {
                if (showLog)
                    Debug.LogErrorFormat("Empty string list in asset \"{0}\".", path);
                
                return null;
            }

            return lines;
        }

        public static bool ParseSpriteListString(string line, out string spriteName, out int spriteX, out int spriteY, out int spriteWidth, out int spriteHeight, out bool rotated)
        {
            spriteName = null;
            spriteX = spriteY = spriteWidth = spriteHeight = 0;
            rotated = false;

            var words = line.Split(SpriteDataDelimiters, StringSplitOptions.RemoveEmptyEntries);
            // With fewer than five words, the method returns false and the name stays null.
            if (words.Length < 5)
                return false; // Not enough data for parsing
            spriteName = words[0];
            if (words.Length >= 6)
                bool.TryParse(words[5], out rotated);
            
            // When the sixth word parses as true, width and height are read swapped. For example,
            // "a {Rect=1 2 30 40} true" gives x 1, y 2, width 40 and height 30. A sixth word that
            // does not parse leaves rotated false. The && chain stops at the first failed parse,
            // so the values after it stay 0.
            return Utils.Int32TryParseFast(words[1], out spriteX) &&
                   Utils.Int32TryParseFast(words[2], out spriteY) &&
                   Utils.Int32TryParseFast(!rotated ? words[3] : words[4], out spriteWidth) &&
                   Utils.Int32TryParseFast(!rotated ? words[4] : words[3], out spriteHeight);
        }

        public static CoroutineStarter.CustomCoroutine<string[]> ReadStringAsync(string path)
        {
            return CoroutineStarter.StartCoroutine<string[]>(ReadStringAsyncInternal(path));
        }

        public static string GetResourcePath(string basePath, Vector2 resolution, GraphResourcesFormats format, string key = null)
        {
            // With basePath "GameData/ui/", resolution (1024, 768), format none and key "btn", the
            // result is "GameData/ui/images_1024x768/none/btn". A null key leaves a trailing
            // slash.
            return basePath + string.Format("images_{0}x{1}/{2}/{3}", resolution.x, resolution.y, format, key);
        }
        
        public static string GetLocalizedResourcePath(string basePath, string locale, Vector2 resolution, GraphResourcesFormats format, string key = null)
        {
            // The first eight characters are removed whatever they are, and a shorter basePath
            // throws. For example, "GameData/ui/" with locale "en" becomes
            // "Languages/en/ui/images_...".
            return "Languages/" + locale + GetResourcePath(basePath.Remove(0, "GameData".Length), resolution, format, key);
        }

        public static List<SpriteData> GetSpriteDataFromStrings(string texturePathName, List<string> spriteDataStrings,
            Dictionary<string, Vector4> bordersDictionary = null)
        {
            var listSpriteData = new List<SpriteData>();

            foreach (var textureDataString in spriteDataStrings)
            {
                string spriteName;
                int spriteX, spriteY, spriteWidth, spriteHeight;
                Vector4 spriteBorder = Vector4.zero;
                bool spriteRotated;

                if (!ParseSpriteListString(textureDataString, out spriteName, out spriteX, out spriteY,
                    out spriteWidth, out spriteHeight, out spriteRotated))
                {
                    Debug.LogErrorFormat(
                        "GraphResource: Can't parse sprite data for sprite '{0}' in atlas '{1}'!\nSpriteData: {2}",
                        spriteName,
                        texturePathName, textureDataString);
                    // Parsing stops at the first bad line, so only the sprites before it are
                    // returned.
                    break;
                }

                if (bordersDictionary != null)
                    bordersDictionary.TryGetValue(spriteName, out spriteBorder);
                
                listSpriteData.Add(new SpriteData(spriteName, spriteX, spriteY, spriteWidth, spriteHeight,
                    spriteRotated, spriteBorder));
            }
            return listSpriteData;
        }

        /// <summary>
        /// Returns null when the ExtData asset is missing and an empty dictionary when no profile
        /// matches. Only the first profile whose resolution equals reqResolution, under Unity's
        /// approximate Vector2 comparison, is used. Names compare case-insensitively, so two names
        /// differing only in case make Add throw.
        /// </summary>
        public static Dictionary<string, Vector4> GetSpritesBordersData(string basePath, Vector2 reqResolution)
        {
            var extDataAsset = ScriptableObjectHelper<ExtData>.TryGetObject(basePath + "extData.asset");
            if (extDataAsset == null)
            {
                return null;
            }
            var borders = new Dictionary<string, Vector4>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < extDataAsset.profilesList.Count; i++)
            {
                if (extDataAsset.profilesList[i].resolution != reqResolution)
                    continue;
                foreach (var spriteBorderData in extDataAsset.profilesList[i].spriteBordersList)
                    borders.Add(spriteBorderData.name, spriteBorderData.border);
                break;
            }
            Resources.UnloadAsset(extDataAsset);

            return borders;
        }

        private static IEnumerator ReadStringAsyncInternal(string path)
        {
            var coroutine = CoroutineStarter.StartCoroutine<TextAsset>(AssetBundlesManager.Instance.LoadAsync<TextAsset>(path));
            // Waits for the nested asset-bundle load before its result is read.
            yield return coroutine.Coroutine;
            var textAsset = coroutine.ReturnVal;
            if (textAsset == null)
            {
                Debug.LogErrorFormat("Can't read string list from asset \"{0}\".", path);
                yield break;
            }
            var lines = SplitTextToLines(textAsset.text);
            Resources.UnloadAsset(textAsset);

            if (lines.Length == 0)
            {
                Debug.LogErrorFormat("Empty string list in asset \"{0}\".", path);
                yield break;
            }

            // The lines array is the last value yielded. On failure, yield break ends the iterator
            // without yielding any array.
            yield return lines;
        }
    }
}
