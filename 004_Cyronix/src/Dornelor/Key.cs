/*
 * Plain data carriers with public auto-properties: code/name items, name-value pairs, links and
 * front-end tree nodes. Also holds the DbKey marker attribute that ReflectHelper.getDbKeyFields
 * looks for.
 */
using System;

namespace Dornelor
{
    /// <summary>
    /// Result&lt;T&gt;.KeyList carries lists of this type.
    /// </summary>
    public class Key
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string PCode { get; set; }

        public string Type { get; set; }

        public int Reserve1 { get; set; }

        public string Reserve2 { get; set; }

        public int Reserve3 { get; set; }
    }

    /// <summary>
    /// Its lower-case property names go into JSON unchanged under default Newtonsoft settings,
    /// unlike Key's Pascal-case names.
    /// </summary>
    public class TKey
    {
        public string name { get; set; }

        public string type { get; set; }

        public string value { get; set; }

        /// <summary>
        /// Nullable, so an unset time serializes as JSON null.
        /// </summary>
        public DateTime? time { get; set; }
    }

    public class KeyValue
    {
        public string Key { get; set; }

        public string Val { get; set; }
    }

    public class Link
    {
        public string Url { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// 前端树节点
    /// </summary>
    public class fTreeNode
    {
        public long Id { get; set; }

        public long PID { get; set; }

        public long BizID { get; set; }

        public int Type { get; set; }

        public int ParentType { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

        /// <summary>
        /// IsOpen and Checked are strings rather than bools, so they serialize as JSON strings.
        /// </summary>
        public string IsOpen { get; set; }

        public string Checked { get; set; }

        public string More { get; set; }
    }

    /// <summary>
    /// 标识实体的主键属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbKeyAttribute : Attribute
    {
    }
}
