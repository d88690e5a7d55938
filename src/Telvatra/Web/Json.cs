namespace Telvatra.Web
{
    /// <summary>
    /// JSON text to and from plain objects: objects are Dictionary&lt;string, object&gt;, arrays
    /// List&lt;object&gt;.
    /// </summary>
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return fastJSON.JSON.ToJSON(obj);
        }

        public static object Deserialize(string json)
        {
            return fastJSON.JSON.Parse(json);
        }
    }
}
