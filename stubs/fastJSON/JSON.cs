// Stand-in for the JSON facade of the fastJSON library, of which src/fastJSON holds the rest, over
// System.Text.Json. Only the members the game calls.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace fastJSON
{
    public static class JSON
    {
        // Escapes only what JSON needs escaped, so text such as a base64 receipt is written as it is.
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // Objects come back as Dictionary<string, object>, arrays as List<object>, whole numbers as
        // long, other numbers as double, and true, false and null as bool and null.
        public static object Parse(string json)
        {
            using (var document = JsonDocument.Parse(json))
            {
                return ToObject(document.RootElement);
            }
        }

        public static string ToJSON(object obj)
        {
            return obj == null ? "null" : JsonSerializer.Serialize(obj, obj.GetType(), Options);
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject())
                        dict[property.Name] = ToObject(property.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in element.EnumerateArray())
                        list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    var text = element.GetRawText();
                    if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out var whole))
                        return whole;
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
