/*
 * Thin wrappers over Newtonsoft.Json's JsonConvert with default settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dornelor
{
    /// <summary>
    /// JSON序列化（Newtonsoft.Json）
    /// </summary>
    public static class JsonHelper
    {
        public static string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        /// <summary>
        /// 序列化，日期按给定格式输出（如 "yyyy-MM-dd HH:mm:ss"）
        /// </summary>
        public static string SerializeObject(object o, string dateFormat)
        {
            // IsoDateTimeConverter applies the format only to DateTime and DateTimeOffset values;
            // other values serialize as usual.
            return JsonConvert.SerializeObject(o, new IsoDateTimeConverter { DateTimeFormat = dateFormat });
        }

        public static T DeserializeJsonToObject<T>(string json)
        {
            // Invalid JSON makes Newtonsoft throw rather than return a default.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
