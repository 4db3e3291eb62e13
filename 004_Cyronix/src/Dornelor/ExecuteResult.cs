namespace Dornelor
{
    /// <summary>
    /// 数据库写操作的结果
    /// </summary>
    public class ExecuteResult
    {
        /// <summary>
        /// Defaults are false, null and 0 until a caller sets them.
        /// </summary>
        public bool Success { get; set; }

        public string ResultString { get; set; }

        /// <summary>
        /// 新增记录的ID
        /// </summary>
        public int ID { get; set; }
    }
}
