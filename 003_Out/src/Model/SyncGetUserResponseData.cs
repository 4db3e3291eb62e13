namespace Model
{
    /// <summary>
    /// Carries UserGUID where SyncAddOrUpdateUserRequest uses GUID. Unlike that type, it also has
    /// Ver. Status and Ver are nullable, so null means no value rather than 0.
    /// </summary>
    public class SyncGetUserResponseData
    {
        /// <summary>
        /// 科室唯一码(可否为空)
        /// </summary>
        public string DeptGUID { get; set; }

        /// <summary>
        /// 用户唯一码
        /// </summary>
        public string UserGUID { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string Code { get; set; }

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

        /// <summary>
        /// 版本号
        /// </summary>
        public int? Ver { get; set; }
    }
}
