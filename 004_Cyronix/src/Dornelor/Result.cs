/*
 * Outcome objects returned to the front end as JSON. Result covers a plain outcome; Result<T> adds
 * a typed Data list, paging figures and general-purpose slots.
 */
using System.Collections.Generic;

namespace Dornelor
{
    /// <summary>
    /// 处理结果（返回前端的JSON）
    /// </summary>
    public class Result
    {
        public bool Success { get; set; }

        /// <summary>
        /// Holds the message when Success is false, as MailHelper.Send sets it.
        /// </summary>
        public string ErrorString { get; set; }

        public object Obj2 { get; set; }

        /// <summary>
        /// Properties missing from the JSON keep their defaults in the returned Result.
        /// </summary>
        public static Result toObj(string json)
        {
            return JsonHelper.DeserializeJsonToObject<Result>(json);
        }
    }

    /// <summary>
    /// 带数据列表的处理结果
    /// </summary>
    public class Result<T>
    {
        public bool Success { get; set; }

        public string ErrorString { get; set; }

        public List<T> Data { get; set; }

        public List<Key> KeyList { get; set; }

        public string MSG { get; set; }

        public object Model { get; set; }

        public object Obj { get; set; }

        public object Obj2 { get; set; }

        public object Obj3 { get; set; }

        public object Obj4 { get; set; }

        public int PageSize { get; set; }

        public int Total { get; set; }

        public string Reserve { get; set; }

        public string Reserve2 { get; set; }

        public string Reserve3 { get; set; }
    }
}
