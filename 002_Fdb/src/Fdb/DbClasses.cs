namespace Fdb
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// 不指定类型：连接串取自配置文件 connectionStrings 节
        /// </summary>
        NO,
        Mysql,
        SQLite,
        SqlServer,
        ODBC,
        OLEDB,
        Oracle
    }

    /// <summary>
    /// 数据库连接信息（代码生成用）
    /// </summary>
    public class DbInfo
    {
        /// <summary>
        /// 数据库类型："mysql"、"access"、"sqlite"、"sqlserver"、"oracle"
        /// </summary>
        public string DatabaseType { get; set; }

        public string DatabaseName { get; set; }

        /// <summary>
        /// 服务器地址（access、sqlite 为文件路径）
        /// </summary>
        public string IP { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// 数据表信息
    /// </summary>
    public class TableClass
    {
        public string TableName { get; set; }

        /// <summary>
        /// 表说明
        /// </summary>
        public string TableCNName { get; set; }
    }

    /// <summary>
    /// 字段信息
    /// </summary>
    public class FieldClass
    {
        public string TableName { get; set; }

        public string FieldName { get; set; }

        /// <summary>
        /// 字段说明
        /// </summary>
        public string FieldCNName { get; set; }

        /// <summary>
        /// 对应的 C# 类型名（生成实体代码用）
        /// </summary>
        public string FieldTypeName { get; set; }

        /// <summary>
        /// 字段类型（同 Tbl_field.TYPE）：1 整数，2 小数，3 字符串，4 日期时间，5 长文本
        /// </summary>
        public int FieldType { get; set; }

        public int FieldLength { get; set; }

        /// <summary>
        /// 小数位
        /// </summary>
        public int FieldScale { get; set; }

        public bool IsPrimaryKey { get; set; }
    }
}
