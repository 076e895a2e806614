/*
 * A thin wrapper over JavaScriptSerializer: every call builds a fresh serializer with
 * MaxJsonLength at int.MaxValue, so no instance is shared between calls, and
 * ToDictionaryForJavaScriptSerializer reads a JSON object into a Dictionary<string, object>
 * returned typed as object.
 */
using System.Web.Script.Serialization;

namespace Common
{
    /// <summary>
    /// JSON 与对象互转 (JavaScriptSerializer, 不限长度; 嵌套数组为 ArrayList)
    /// </summary>
    public static class JsonToDictionary
    {
        static JavaScriptSerializer Serializer()
        {
            return new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
        }

        public static T JSONToObject<T>(string json)
        {
            return Serializer().Deserialize<T>(json);
        }

        public static string ObjectToJSON(object obj)
        {
            return Serializer().Serialize(obj);
        }

        public static object ToDictionaryForJavaScriptSerializer(string json)
        {
            return JSONToObject<System.Collections.Generic.Dictionary<string, object>>(json);
        }
    }
}
