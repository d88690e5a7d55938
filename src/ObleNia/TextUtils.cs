/*
 * String and list helpers: formatting shorthand, comparison-aware membership tests, plural-form
 * selection by language code, random shuffling of characters, chunks or words, filename checks,
 * and search and replace with a chosen StringComparison. GetPluralIndex builds its rule table
 * lazily on first use and reads AppGlobal.LangCode on every call. Shuffle recurses: in word mode
 * it splits on the separator, may reorder the words, then runs each word through the character or
 * chunk branch and rejoins.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia
{
    public static class TextUtils
    {
        /// <summary>
        /// Maps a language code to a rule turning a count into a plural-form index; null until the
        /// first GetPluralIndex call fills it.
        /// </summary>
        static Dictionary<string, Func<int, int>> _pluralDictionary;

        public static string FArgs(this string str, params object[] args)
        {
            return string.Format(str, args);
        }
        
        /// <summary>
        /// Linear scan with the given comparison, false for an empty list; a null element throws
        /// because Equals is called on it.
        /// </summary>
        public static bool Contains(this List<string> source, string toCheck, StringComparison comp)
        {
            for(int i = 0; i < source.Count; i++)
            {
                if(source[i].Equals(toCheck, comp)) return true;
            }

            return false;
        }

        public static bool Contains(this string[] source, string toCheck, StringComparison comp)
        {
            // Static string.Equals compares null elements instead of throwing; -1 from FindIndex
            // means no match.
            return Array.FindIndex(source, x => string.Equals(x, toCheck, comp)) != -1;
        }

        public static int GetPluralIndex(int value)
        {
            // Zero and negative counts log an error and return -1.
            if(value < 1)
            {
                Debug.LogErrorFormat("Plural forms only for numbers more then 0.");
                return -1;
            }

            if (_pluralDictionary == null)
            {
                // Two-form rule: 1 gives form 0, every larger count gives form 1.
                Func<int, int> fa = (int n) =>
                {
                    if (n == 1) return 0;
                    return 1;
                };

                // Built once; the French rule would treat 0 as singular, but only 1 can reach it
                // after the check above.
                _pluralDictionary = new Dictionary<string, Func<int,int>>()
                {
                    { "de-DE", fa },
                    { "en-EN", fa },
                    { "es-ES", fa },
                    { "fr-FR", (int n) => { if (n <= 1) return 0; return 1; } },
                    { "pt-BR", fa },
                    { "ru-RU", (int n) =>
                        {
                            // Three forms: ending in 1 but not 11 gives 0 (1, 21, 101); ending in
                            // 2 to 4 outside 12 to 14 gives 1 (3, 22); all else gives 2 (5, 11,
                            // 12, 25).
                            if ((n % 10 == 1 && n % 100 != 11))
                                return 0;
                            else if (n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 10 || n % 100 >= 20))
                                return 1;
                            else
                                return 2;
                        }
                    },
                    { "it-IT", fa },
                    { "nl-NL", fa },
                    { "sv-SE", fa },
                };
            }

            Func<int, int> func;
            // An unknown language code logs an error and falls back to form 0 instead of failing.
            if(!_pluralDictionary.TryGetValue(AppGlobal.LangCode, out func))
            {
                Debug.LogErrorFormat("Can't found plural forms for \"{0}\".", AppGlobal.LangCode);
                return 0;
            }
            
            return func(value);
        }

        /// <summary>
        /// Without keepWords, fixedLength below 2 reorders single characters through RandomShuffle;
        /// otherwise the string is cut into fixedLength chunks that are reordered as units, so
        /// "abcdef" with 2 gives chunks ab, cd, ef and output like "efabcd".
        /// </summary>
        public static string Shuffle(this string srcString, bool keepWords, bool keepWordOrder, int fixedLength, string sep = " ")
        {
            IList<string> parseList;
            if (keepWords)
            {
                parseList = StringToWordsList(srcString, sep);
                if(!keepWordOrder)
                    parseList.RandomShuffle(0, parseList.Count);
                for (int i = 0; i < parseList.Count; i++)
                {
                    // Recursive call with keepWords false, so each word takes the character or
                    // chunk branch with the same fixedLength.
                    parseList[i] = Shuffle(parseList[i], false, false, fixedLength, sep);
                }
                // Empty entries were dropped by the split, so repeated, leading or trailing
                // separators collapse to single ones between words.
                return WordsListToString(parseList, sep);
            }
            else
            {
                // Covers 0, 1 and negative lengths, which StringToFixedList cannot chunk.
                if(fixedLength < 2)
                {
                    var charArray = srcString.ToCharArray();
                    charArray.RandomShuffle(0, charArray.Length);
                    return new string(charArray);
                }

                parseList = StringToFixedList(srcString, fixedLength);
                // An empty string gives no chunks and one no longer than fixedLength gives one;
                // both come back unchanged.
                switch (parseList.Count)
                {
                    case 0:
                    case 1: 
                        return srcString;
                    default: 
                        parseList.RandomShuffle(0, parseList.Count);
                        return WordsListToString(parseList, string.Empty);
                }
            }
        }

        static IList<string> StringToWordsList(string parseStr, string sep)
        {
            // The string array is returned as IList, so callers may overwrite elements but not add
            // or remove them.
            return parseStr.Split(new string[] {sep}, StringSplitOptions.RemoveEmptyEntries);
        }

        static string WordsListToString(IList<string> listStr, string sep)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < listStr.Count; i++)
            {
                if (i != 0) sb.Append(sep);
                sb.Append(listStr[i]);
            }
            return sb.ToString();
        }

        static IList<string> StringToFixedList(string parseStr, int fixedLength)
        {
            // Guards the division below; Shuffle never reaches it because it handles lengths below
            // 2 first.
            if (fixedLength == 0)
                return new List<string>();
            var result = new List<string>(parseStr.Length / fixedLength + 1);
            for (int i = 0, l = parseStr.Length; i < l; i += fixedLength)
            {
                // The last chunk may be shorter: "abcde" with length 2 gives ab, cd, e.
                result.Add(parseStr.Substring(i, Math.Min(fixedLength, l - i)));
            }

            return result;
        }

        #region Ext methods
        /// <summary>
        /// Plain case-insensitive suffix test, so "txt" also matches "notatxt".
        /// </summary>
        public static bool HasExtension(this string filepath, string extension)
        {
            return filepath.EndsWith(extension, StringComparison.OrdinalIgnoreCase);
        }

        public static string ExtractFilename(this string filepath)
        {
            // Either slash counts as a separator; a bare name with no separator yields null rather
            // than the name.
            var sepPos = filepath.LastIndexOfAny(new [] {'/', '\\'});
            if(sepPos == -1)
                return null;
            else
                return filepath.Substring(sepPos + 1);
        }

        public static bool HasFilename(this string filepath, string filename)
        {
            // Because ExtractFilename returns null for bare names, such a path matches only a null
            // filename.
            return string.Equals(filepath.ExtractFilename(), filename, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the index of the first character absent from chars, or -1 if all are present or
        /// source is empty; "  ab" with " " gives 2.
        /// </summary>
        public static int FindFirstNotOf(this string source, string chars)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (chars == null) throw new ArgumentNullException("chars");
            
            if (source.Length == 0) return -1;
            if (chars.Length == 0) return 0;

            for(int i = 0, e = source.Length; i < e; ++i)
            {
                if(chars.IndexOf(source[i]) == -1)
                    return i;
            }

            return -1;
        }

        public static int FindLastNotOf(this string source, string chars)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (chars == null) throw new ArgumentNullException("chars");

            if (source.Length == 0) return -1;
            // With nothing to skip, the last index is the answer.
            if (chars.Length == 0) return source.Length -1;
            
            for(int i = source.Length - 1; i >= 0; --i)
            {
                if(chars.IndexOf(source[i]) == -1) {
                    return i;
                }
            }

            return -1;
        }

        public static bool EndsWithAny(this string source, params char[] chars)
        {
            // Null or empty source and empty chars give false; only the final character is tested.
            if(string.IsNullOrEmpty(source) || chars.Length == 0) return false;
            char ch = source[source.Length - 1];
            for(int i = 0, e = chars.Length; i < e; ++i)
            {
                if(chars[i] == ch) return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces matches found with the given comparison, left to right; an empty oldValue
        /// returns source unchanged, and "aAa" replacing "a" with "b" under OrdinalIgnoreCase gives
        /// "bbb".
        /// </summary>
        public static string Replace(this string source, string oldValue, string newValue, StringComparison comparison)
        {
            if(source == null) throw new ArgumentNullException("source");
            if(oldValue == null) throw new ArgumentNullException("oldValue");
            if(newValue == null) throw new ArgumentNullException("newValue");

            int oldValueLength = oldValue.Length;
            if(oldValueLength == 0) return source;
            var s = new StringBuilder();
            int pos = 0;
            for(int nextPos = source.IndexOf(oldValue, comparison); nextPos != -1; nextPos = source.IndexOf(oldValue, nextPos, comparison))
            {
                s.Append(source.Substring(pos, nextPos - pos));
                s.Append(newValue);
                // Searching resumes past the match and always in source, so matches never overlap
                // and inserted text is never rescanned: "aaa" with "aa" replaces only the first
                // two.
                nextPos += oldValueLength;
                pos = nextPos;
            }

            // Appends the text after the last match, or the whole source when nothing matched.
            s.Append(source.Substring(pos));

            return s.ToString();
        }
        #endregion
    }
}
