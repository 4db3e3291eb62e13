using Dornelor;

namespace Model
{
    /// <summary>
    /// IsAll is a non-nullable int, so an omitted value reads as 0. Per its summary, 0 means users
    /// who have left are not fetched.
    /// </summary>
    public class SyncGetUserRequest
    {
        /// <summary>
        /// 科室编码不为空则获取该科室下的用户，如果为“*”则返回全部，否则仅为科室编码的对应的科室信息
        /// </summary>
        public string DeptCode { get; set; }

        /// <summary>
        /// 是否获取离职用户，1表示获取，0表示不获取
        /// </summary>
        public int IsAll { get; set; }

        /// <summary>
        /// 已经拉取的最大VER
        /// </summary>
        public int Ver { get; set; }
    }
}
