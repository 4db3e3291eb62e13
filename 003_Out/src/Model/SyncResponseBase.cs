namespace Model
{
    public class SyncResponseBase
    {
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 文字说明
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 以下内容为标准认证组件输出项
        /// </summary>
        public string Sign { get; set; }

        /// <summary>
        /// Data is a plain string, like SyncRequestBase.Data.
        /// </summary>
        public string Data { get; set; }
    }
}
