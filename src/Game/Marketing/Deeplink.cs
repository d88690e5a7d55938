/*
 * Parses a deeplink string into a type, its trimmed value and, for the three prefixed kinds, a
 * dictionary of key-value parameters. The constructor checks the prefixes in a fixed order, then
 * tries an absolute URI, and finally falls back to Custom, which accepts anything. Gift links
 * carry a Base64 payload that is XOR-decoded, parsed and checked against an optional crc
 * parameter. When that succeeds, their Value holds the decoded text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Game.Marketing
{
    public class Deeplink
    {
        public const string PrefSale = "sale?";
        public const string PrefGift = "gift?";
        public const string PrefRpcm = "rpcm?";

        public enum DeeplinkType
        {
            Sale,
            Gift,
            Rpcm,
            Uri,
            Custom
        }

        public Deeplink(string str)
        {
            // Trimming happens before prefix matching, so surrounding spaces do not hide a prefix;
            // the warning only reports them.
            Value = str.Trim();
            if (Value != str)
            {
                Debug.LogWarningFormat("Deeplink '{0}' contains unnecessary space(s).", str);
            }

            // On a parse failure Type is still set, but IsValid stays false and Data stays null.
            if (Value.StartsWith(PrefSale))
            {
                Type = DeeplinkType.Sale;

                var paramsDict = GetParams(Value.Substring(PrefSale.Length));
                if (paramsDict == null)
                {
                    LogWrongDeeplink(Value);
                    return;
                }

                Data = paramsDict;
                IsValid = true;
            }
            else if (Value.StartsWith(PrefGift))
            {
                Type = DeeplinkType.Gift;

                var decodedString = Decode(Value.Substring(PrefGift.Length));
                Dictionary<string, string> paramsDict;
                if (decodedString == null || (paramsDict = GetParams(decodedString)) == null || CheckCrc(decodedString, paramsDict) == false)
                {
                    LogWrongDeeplink(Value);
                    return;
                }

                Data = paramsDict;
                // Value is replaced by the decoded form, so later readers see plain parameters
                // rather than Base64.
                Value = PrefGift + decodedString;
                IsValid = true;
            }
            else if (Value.StartsWith(PrefRpcm))
            {
                Type = DeeplinkType.Rpcm;

                var paramsDict = GetParams(Value.Substring(PrefRpcm.Length));
                if (paramsDict == null)
                {
                    LogWrongDeeplink(Value);
                    return;
                }

                Data = paramsDict;
                IsValid = true;
            }
            else if (Uri.IsWellFormedUriString(Value, UriKind.Absolute))
            {
                Type = DeeplinkType.Uri;
                IsValid = true;
            }
            else
            {
                // Any string, an empty one included, ends here as valid.
                Type = DeeplinkType.Custom;
                IsValid = true;
            }
        }

        public DeeplinkType Type { get; private set; }

        public string Value { get; private set; }

        public bool IsValid { get; private set; }

        public IDictionary<string, string> Data { get; private set; }

        private static void LogWrongDeeplink(string deepLink)
        {
            Debug.LogErrorFormat("Deeplink '{0}' has wrong format!", deepLink);
        }

        private static string Decode(string str)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(str);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Deeplink: Converting string from Base64 caught error: {0}", e.Message);
                return null;
            }

            // The key starts at a fixed byte and is flipped by XOR with 255 after each byte, so it
            // alternates between two values; running the same steps again restores the input.
            byte xor = 170;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ xor);
                xor ^= 255;
            }

            try
            {
                return Encoding.ASCII.GetString(data);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Deeplink: Decoding string caught error: {0}", e.Message);
                return null;
            }
        }

        private static bool CheckCrc(string str, Dictionary<string, string> pList)
        {
            // The checksum covers only the text before "&crc="; a link without that marker passes
            // unchecked.
            var idx = str.IndexOf("&crc=", StringComparison.InvariantCultureIgnoreCase);
            if (idx >= 0)
            {
                int crc;
                if (!int.TryParse(pList["crc"], out crc))
                {
                    Debug.LogError("Deeplink: parsing crc value has failed!");
                    return false;
                }

                // Each character code plus its index is XORed into a fixed seed; e.g. for
                // "a=1&crc=..." only 'a'+0, '='+1 and '1'+2 are mixed in.
                uint crc2 = 1597463007;
                for (uint i = 0; i < idx; i++)
                {
                    crc2 = crc2 ^ (uint)(str[(int)i] + i);
                }

                if (crc2 != crc)
                {
                    Debug.LogError("Deeplink: wrong crc!");
                    return false;
                }
            }
            return true;
        }

        private static Dictionary<string, string> GetParams(string str)
        {
            var rx = new Regex(@"\A([^ =]+)=([^ =]+)$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

            // Empty pieces from doubled or trailing '&' are dropped; a string with no pieces at
            // all gives null.
            string[] strParams = str.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            if (strParams.Length == 0)
            {
                return null;
            }

            var ret = new Dictionary<string, string>(strParams.Length);
            for (int i = 0; i < strParams.Length; i++)
            {
                // Each piece must be a single key=value with no spaces or '=' in either part, so
                // one malformed piece rejects the whole link.
                var m = rx.Match(strParams[i]);
                if (!m.Success)
                {
                    Debug.LogError("Deeplink: Couldn't parse parameters from string!");
                    return null;
                }
                // Dictionary.Add throws on a repeated key instead of returning null.
                ret.Add(m.Groups[1].Value, m.Groups[2].Value);
            }
            return ret;
        }
    }
}
