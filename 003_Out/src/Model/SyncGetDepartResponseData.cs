namespace Model
{
    /// <summary>
    /// Unlike SyncAddOrUpdateDepartRequest, this type adds Ver. Status and Ver are nullable.
    /// </summary>
    public class SyncGetDepartResponseData
    {

        /// <summary>
        /// 科室唯一码
        /// </summary>
        public string DeptGUID { get; set; }

        /// <summary>
        /// 科室名称
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 科室编码
        /// </summary>
        public string DeptCode { get; set; }

        /// <summary>
        /// 父科室唯一码
        /// </summary>
        public string PDeptGUID { get; set; }

        /// <summary>
        /// 科室状态，视情况定义
        /// </summary>
        public int? Status { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public int? Ver { get; set; }
    }
}
