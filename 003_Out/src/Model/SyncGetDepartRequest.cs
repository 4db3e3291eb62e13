/*
 * Carries the department code filter for a department sync query.
 */
using Dornelor;

namespace Model
{
    public class SyncGetDepartRequest
    {
        /// <summary>
        /// 科室编码"*"则返回全部，否则仅为科室编码的对应的科室信息
        /// </summary>
        public string DeptCode { get; set; }
    }
}
