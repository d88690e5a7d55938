/*
 * General static helpers: case-insensitive enum lookup, weighted random picks and shuffling, path
 * and URI joining, time and color formatting, hand-rolled number parsers, and Unity screen, world
 * and canvas coordinate conversions. The methods are independent and keep no state beyond the
 * readonly vectors, the separator array and each EnumHelper's per-type name table. ColorFromHex
 * feeds ColorFromInt, LinearToDb and DbToLinear undo each other, and InvokeWithDelay passes its
 * private coroutine to CoroutineStarter to run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ObleNia
{
    public static class Utils
    {
        /// <summary>
        /// The static constructor runs once per TTarget and fills a name table whose lookups ignore
        /// case. Only member names are keys, so Convert("RED") finds Red, but a numeric string such
        /// as "1" or an unknown name throws KeyNotFoundException from the indexer.
        /// </summary>
        public static class EnumHelper<TTarget>
        {
            private static readonly Dictionary<string, TTarget> Dict = new Dictionary<string, TTarget>(StringComparer.OrdinalIgnoreCase);

            static EnumHelper()
            {
                string[] names = Enum.GetNames(typeof(TTarget));
                foreach (string i in names)
                {
                    Dict.Add(i, (TTarget) Enum.Parse(typeof (TTarget), i));
                }
            }

            public static TTarget Convert(string value)
            {
                return Dict[value];
            }
        }

        /// <summary>
        /// Treats each entry as a weight and returns an index with chance proportional to it. The
        /// integer Range excludes its upper bound, so for weights [1,3] it draws 0..3. A draw of 2
        /// becomes 1 after index 0 and -2 after index 1, so 1 is returned. An empty list or a sum
        /// of zero or less gives -1.
        /// </summary>
        public static int GetRandomElementIndex(IList<int> list)
        {
            int weightSum = 0;
            for (int i = 0; i < list.Count; ++i)
            {
                weightSum += list[i];
            }
            if (weightSum > 0)
            {
                weightSum = UnityEngine.Random.Range(0, weightSum);
                for (int i = 0; i < list.Count; ++i)
                {
                    weightSum -= list[i];
                    if (weightSum < 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Swaps each position i with an index drawn from i+1 to endIndex-1, so endIndex is
        /// exclusive. A range of fewer than two items is left unchanged.
        /// </summary>
        public static void RandomShuffle<T>(this IList<T> list, int beginIndex, int endIndex)
        {
            for (int i = beginIndex; i < endIndex - 1; ++i)
            {
                int swapi = UnityEngine.Random.Range(i + 1, endIndex);
                T tmp = list[swapi];
                list[swapi] = list[i];
                list[i] = tmp;
            }
        }

        public static char[] combineSplitParams = new[] {'\\', '/'};
        public static readonly string AndroidJarPathPrefix = "jar:file:///";
        /// <summary>
        /// Splits every argument on either slash kind, drops empty pieces and joins the rest with
        /// '/'. A leading '/' on the first argument and a trailing slash on the last are kept.
        /// ("/a/", "b", "c/") gives "/a/b/c/", while ("a\\", "b") gives "a/b".
        /// </summary>
        public static string PathCombine(params string[] args)
        {
            if (args.Length < 2)
                throw new Exception("More than one parameter is required!");

            StringBuilder sb = new StringBuilder();
            if (args[0][0] == '/')
                sb.Append('/');

            bool hasSlashEnded = TextUtils.EndsWithAny(args[args.Length - 1], combineSplitParams);
            // For a first argument containing the jar prefix, the split's first piece is
            // "jar:file:". It is skipped and the whole prefix is written instead, so the triple
            // slash survives the empty-entry removal.
            bool isInAndroidJar = (args[0].IndexOf(AndroidJarPathPrefix, StringComparison.OrdinalIgnoreCase) != -1);
            for (int i = 0; i < args.Length; ++i)
            {
                string[] subArgs = args[i].Split(combineSplitParams, StringSplitOptions.RemoveEmptyEntries);
                int skipSubArgs = 0;
                if (i == 0)
                {
                    if (isInAndroidJar)
                    {
                        skipSubArgs = 1;
                        sb.Append(AndroidJarPathPrefix);
                    }
                }
                for (; skipSubArgs < subArgs.Length; ++skipSubArgs)
                {
                    sb.Append(subArgs[skipSubArgs]);
                    sb.Append('/');
                }
            }

            if (!hasSlashEnded)
            {
                // Every piece was followed by '/', so the last one is removed unless the input
                // ended with a slash.
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }

        public static string UriCombine(params string[] uriParts)
        {
            string uri = string.Empty;
            if (uriParts != null && uriParts.Length > 0)
            {
                uri = (uriParts[0] ?? string.Empty).TrimEnd(combineSplitParams);

                for (int i = 1; i < uriParts.Length; i++)
                {
                    uri = string.Format("{0}/{1}", uri.TrimEnd(combineSplitParams), (uriParts[i] ?? string.Empty).TrimStart(combineSplitParams));
                }
            }

            return uri;
        }

        /// <summary>
        /// 3725 splits into 5 seconds, 62 minutes, 2 minutes past the hour and 1 hour, giving
        /// "1:02:05". Under an hour the hour field is dropped, so 125 gives "02:05".
        /// </summary>
        public static string TimeSecondsToString(int seconds)
        {
            int seconds2 = seconds % 60;
            int minutes = (seconds - seconds2) / 60;
            int minutes2 = minutes % 60;
            int hours2 = minutes / 60;

            return string.Format(hours2 > 0 ? "{0}:{1:D2}:{2:D2}" : "{1:D2}:{2:D2}", hours2, minutes2, seconds2);
        }

        public static readonly Vector2 vector2Zero = Vector2.zero;
        public static readonly Vector2 vector2One = Vector2.one;
        public static readonly Vector2 vector2Half = new Vector2(0.5f, 0.5f);
        public static readonly Vector3 vector3Zero = Vector3.zero;
        public static readonly Vector3 vector3One = Vector3.one;
        public static readonly Vector3 vector4Zero = Vector4.zero;

        /// <summary>
        /// The text is read as a hex ARGB value. Six digits such as "FF0000" leave the alpha byte
        /// at zero. A parse failure logs an error and uses 0xFFFF0000, which is opaque red in
        /// ColorFromInt's layout.
        /// </summary>
        public static Color ColorFromHex(string hexColor)
        {
            uint uintColor;
            if (!uint.TryParse(hexColor, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uintColor))
            {
                Debug.LogError(string.Format("GetColorFromHex: Error of conversion '{0}' to int", hexColor));
                uintColor = 0xFFFF0000;
            }

            return ColorFromInt(uintColor);
        }

        /// <summary>
        /// Reads the bytes as alpha, red, green and blue from high to low and scales each to 0..1,
        /// so 0x80FF0000 gives red 1 with alpha about 0.5.
        /// </summary>
        public static Color ColorFromInt(this uint color)
        {
            return new Color
            {
                a = (color >> 24) / 255.0f,
                r = ((color & 0x00FF0000) >> 16) / 255.0f,
                g = ((color & 0x0000FF00) >> 8) / 255.0f,
                b = (color & 0x000000FF) / 255.0f,
            };
        }

        /// <summary>
        /// Rotates counter-clockwise by an angle in degrees about the origin. Each coordinate is
        /// rounded to the nearest whole number with Floor(x + 0.5), so (1,0) at 90 degrees gives
        /// (0,1) rather than a value with a tiny x.
        /// </summary>
        public static Vector2 RotatePoint(Vector2 point, float angle)
        {
            angle *= Mathf.Deg2Rad;
            double cs = Math.Sin(angle);
            double cc = Math.Cos(angle);

            double px = point.x;
            double py = point.y;
            var resx = (float) (int) Math.Floor(cc * px - cs * py + 0.5);
            var resy = (float) (int) Math.Floor(cs * px + cc * py + 0.5);

            return new Vector2(resx, resy);
        }

        /// <summary>
        /// Char is not counted. A Nullable such as int? reports TypeCode.Object, so it returns
        /// false.
        /// </summary>
        public static bool IsTypeNumeric(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Accepts only an optional leading '-' followed by ASCII digits. No '+', whitespace or
        /// group separators are allowed. "-42" builds 4, then 42, then negates to -42.
        /// </summary>
        public static bool Int32TryParseFast(string value, out int result)
        {
            result = 0;
            if (string.IsNullOrEmpty(value))
                return false;

            bool isNegative = value[0] == '-';
            for (int i = isNegative ? 1 : 0; i < value.Length; i++)
            {
                int number = value[i] - 48; // 48 is ascii '0'
                if (number < 0 || number > 9)
                    return false;

                result *= 10;
                result += number;
            }

            if (isNegative)
                result = -result;

            return true;
        }

        /// <summary>
        /// Uses the same digit loop as Int32TryParseFast but throws where that one returns false.
        /// </summary>
        public static int Int32ParseFast(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("value", "Input string was null or empty.");

            int result = 0;
            bool isNegative = value[0] == '-';
            for (int i = isNegative ? 1 : 0; i < value.Length; i++)
            {
                int number = value[i] - 48; // 48 is ascii '0'
                if (number < 0 || number > 9)
                    throw new FormatException("Input string was not in a correct format.");

                result *= 10;
                result += number;
            }

            return !isNegative ? result : -result;
        }

        /// <summary>
        /// Allows one '.', after which each digit adds digit times a shrinking power of ten. "1.25"
        /// builds 1, then 1.2, then 1.25. Exponents and a second '.' are rejected. Float arithmetic
        /// can put the result a little off the exact decimal.
        /// </summary>
        public static bool FloatTryParseFast(string value, out float result)
        {
            result = 0f;
            if (string.IsNullOrEmpty(value))
                return false;

            bool isNegative = value[0] == '-';
            bool isWholePart = true;
            float fractionalPart = 1.0f;
            for (int i = isNegative ? 1 : 0; i < value.Length; i++)
            {
                int number = value[i] - 48; // 48 is ascii '0'
                if (number < 0 || number > 9)
                {
                    if (isWholePart && value[i] == '.')
                    {
                        isWholePart = false;
                        continue;
                    }
                    return false;
                }

                if (isWholePart)
                {
                    result *= 10.0f;
                    result += number;
                }
                else
                {
                    fractionalPart /= 10.0f;
                    result += number * fractionalPart;
                }
            }

            if (isNegative)
                result = -result;

            return true;
        }

        /// <summary>
        /// Throwing counterpart of FloatTryParseFast with the same accepted format.
        /// </summary>
        public static float FloatParseFast(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("value", "Input string was null or empty.");

            float result = 0f;
            bool isNegative = value[0] == '-';
            bool isWholePart = true;
            float fractionalPart = 1.0f;
            for (int i = isNegative ? 1 : 0; i < value.Length; i++)
            {
                int number = value[i] - 48; // 48 is ascii '0'
                if (number < 0 || number > 9)
                {
                    if (isWholePart && value[i] == '.')
                    {
                        isWholePart = false;
                        continue;
                    }
                    throw new FormatException("Input string was not in a correct format.");
                }

                if (isWholePart)
                {
                    result *= 10.0f;
                    result += number;
                }
                else
                {
                    fractionalPart /= 10.0f;
                    result += number * fractionalPart;
                }
            }

            return !isNegative ? result : -result;
        }

        /// <summary>
        /// The text must split into exactly two pieces on a single space or comma. "1,2" and "1 2"
        /// parse, but "1, 2" yields three pieces and fails. The pieces are parsed with
        /// float.TryParse in the current culture.
        /// </summary>
        public static bool Vetor2TryParse(string str, out Vector2 result)
        {
            result = vector2Zero;

            char[] delimeters = new []{' ', ','};

            string[] data = str.Split(delimeters);
            if (data.Length != 2)
                return false;

            if (!float.TryParse(data[0], out result.x))
                return false;

            if (!float.TryParse(data[1], out result.y))
                return false;

            return true;
        }

        /// <summary>
        /// Yields root first, then walks every descendant depth-first in child order through nested
        /// recursive iterators.
        /// </summary>
        public static IEnumerable<Transform> AllObjectsOf(Transform root)
        {
            yield return root;
            if (root.childCount > 0)
            {
                foreach (Transform subRoot in root)
                {
                    foreach (Transform child in AllObjectsOf(subRoot))
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Scales the screen position by the canvas RectTransform's sizeDelta. With a 1920-pixel
        /// screen and an 800-unit canvas, x = 960 maps to 400.
        /// </summary>
        public static Vector2 ScreenToCanvasPoint(Vector2 pos, Canvas canvas)
        {
            Vector2 canvasSize = ((RectTransform) canvas.transform).sizeDelta;
            return new Vector2((pos.x/Screen.width) * canvasSize.x, (pos.y/Screen.height) * canvasSize.y);
        }

        /// <summary>
        /// Assumes an orthographic camera whose orthographicSize is half the view height, with the
        /// width taken from the screen aspect. The camera's visible rectangle is mapped onto
        /// 0..canvas size, so the camera's own position lands at the canvas centre.
        /// </summary>
        public static Vector2 WorldToCanvasPoint(Vector2 pos, Camera camera, Canvas canvas)
        {
            float cameraHeight = camera.orthographicSize;
            float cameraWidth = cameraHeight * Screen.width / Screen.height;
            var cameraPos = (Vector2) camera.transform.position;
            float cameraLeft = cameraPos.x - cameraWidth;
            float cameraBottom = cameraPos.y - cameraHeight;
            Vector2 canvasSize = ((RectTransform) canvas.transform).sizeDelta;

            return new Vector2(
                ((pos.x - cameraLeft)/(cameraWidth*2f))*canvasSize.x,
                ((pos.y - cameraBottom)/(cameraHeight*2f))*canvasSize.y);
        }

        /// Convert linear volume to db.
        public static float LinearToDb(float volume01)
        {
            // Multiplying the natural log by 1/ln(10) turns it into log10, so the result is
            // 20·log10(volume). 0.5 gives about -6.02 dB, and inputs at or below 0.00001 are
            // clamped to -100 dB.
            const float logScale = 1f / 2.302585093f;
            const float db = 20f;
            return Mathf.Log(Mathf.Max(0.00001f, volume01)) * logScale * db;
        }

        /// Convert volume in db to linear scale.
        /// Opposite of LinearToDb.
        public static float DbToLinear(float volumeInDb)
        {
            // -6.02 dB returns about 0.5. Because LinearToDb clamps, a volume of 0 comes back as
            // 0.00001, not 0.
            return Mathf.Pow(10f, volumeInDb / 20f);
        }

        /// <summary>
        /// Returns whole seconds since 1970-01-01 UTC. The cast to long drops the fraction before
        /// the value is widened to double.
        /// </summary>
        public static double UtcUnixTime()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// A null action is ignored. Otherwise the action runs once after the delay, which
        /// WaitForSeconds measures in scaled game time.
        /// </summary>
        public static void InvokeWithDelay(Action method, float delay)
        {
            if (method != null)
            {
                CoroutineStarter.StartCoroutine(_invokeWithDelay(method, delay));
            }
        }

        static IEnumerator _invokeWithDelay(Action method, float delay)
        {
            yield return new WaitForSeconds(delay);
            method();
        }
    }
}
