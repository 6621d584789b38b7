/*
 * Thin static wrappers over Newtonsoft.Json that turn any object into JSON text and JSON text back
 * into a given type T.
 */
using Newtonsoft.Json;

namespace Commonlib
{
    /// <summary>
    /// JSON序列化帮助类
    /// </summary>
    public class JsonHelper
    {
        public static string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        public static T DeserializeJsonToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
