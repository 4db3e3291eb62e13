using Dornelor;

namespace Model
{
    /// <summary>
    /// Uses GUID where SyncGetUserResponseData uses UserGUID, and has no Ver field. Mapping between
    /// the two types must rename that field.
    /// </summary>
    public class SyncAddOrUpdateUserRequest
    {
        /// <summary>
        /// 用户唯一码
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 科室GUID
        /// </summary>
        public string DeptGUID { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 用户状态
        /// </summary>
        public int? Status { get; set; }
    }
}
