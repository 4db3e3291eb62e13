using Dornelor;

namespace Model
{
    /// <summary>
    /// PageIndex and Ver are non-nullable ints, so an omitted value reads as 0. For PageIndex, 0 is
    /// also the documented first page.
    /// </summary>
    public class SyncGetDataRequest
    {
        /// <summary>
        /// 报表编码，对应TBL_TABLE.CODE
        /// </summary>
        public string RptCode { get; set; }

        /// <summary>
        /// 第几页的结果，初始值为 0
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 已经拉取的最大VER
        /// </summary>
        public int Ver { get; set; }
    }
}
