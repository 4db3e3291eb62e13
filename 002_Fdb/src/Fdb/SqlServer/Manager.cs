/*
 * Supplies SQL Server's dialect to DbManager and adds a constructor that binds every call to an
 * existing transaction and its connection. Pages are read with offset/fetch, and text columns use
 * nvarchar types. Tables and columns are read from INFORMATION_SCHEMA. Table rename and add column
 * are overridden with T-SQL forms.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Dornelor;

namespace Fdb.SqlServer
{
    /// <summary>
    /// SQL Server（2012 及以上）数据库处理对象
    /// </summary>
    public class Manager<T> : DbManager<T>
    {
        public Manager(string connectionString, DatabaseType databaseType)
            : base(connectionString, databaseType)
        {
        }

        /// <summary>
        /// 在给定事务（及其连接）中执行
        /// </summary>
        public Manager(string connectionString, DatabaseType databaseType, DbTransaction dbTransaction)
            : base(connectionString, databaseType, dbTransaction)
        {
        }

        protected override DbProviderFactory Factory
        {
            get { return SqlClientFactory.Instance; }
        }

        /// <summary>
        /// 另起的批处理中 SCOPE_IDENTITY() 为空，取本会话的 @@IDENTITY
        /// </summary>
        protected override string IdentitySql
        {
            get { return "select @@IDENTITY"; }
        }

        protected override string IdColumn
        {
            // bigint is what NewField maps to long.
            get { return "ID bigint identity(1,1) primary key"; }
        }

        /// <summary>
        /// offset/fetch 必须有 order by
        /// </summary>
        protected override string PageSql(string sql, string order, int start, int size)
        {
            // With start 20, size 10 and no order this gives " order by (select null) offset 20
            // rows fetch next 10 rows only". The (select null) meets the order by requirement
            // without ordering by any column.
            return sql + OrderBy(string.IsNullOrEmpty(order) ? "(select null)" : order) + " offset " + start + " rows fetch next " + size + " rows only";
        }

        /// <summary>
        /// 字符列用 Unicode 类型
        /// </summary>
        protected override string ColumnType(FieldClass field)
        {
            // Replace turns "varchar(50)" into "nvarchar(50)" and leaves other types unchanged.
            // Type 5 becomes nvarchar(max).
            return field.FieldType == 5 ? "nvarchar(max)" : base.ColumnType(field).Replace("varchar", "nvarchar");
        }

        public override List<TableClass> GetDbTableList(string dbname)
        {
            // The table name also serves as the description. A null @db falls back to db_name(),
            // the current database.
            return Tables("select TABLE_NAME as TableName, TABLE_NAME as TableCNName from INFORMATION_SCHEMA.TABLES"
                + " where TABLE_CATALOG = isnull(@db, db_name()) and TABLE_TYPE = 'BASE TABLE'", dbname);
        }

        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            // IsKey counts the PRIMARY KEY constraints that contain the column, which gives 1 for
            // key columns and 0 otherwise. Rows are matched on constraint name, table name and
            // column name.
            return Fields("select c.COLUMN_NAME as FieldName, c.COLUMN_NAME as FieldCNName, c.DATA_TYPE as DbType,"
                + " (select count(1) from INFORMATION_SCHEMA.TABLE_CONSTRAINTS k join INFORMATION_SCHEMA.KEY_COLUMN_USAGE u on k.CONSTRAINT_NAME = u.CONSTRAINT_NAME"
                + " where k.CONSTRAINT_TYPE = 'PRIMARY KEY' and u.TABLE_NAME = c.TABLE_NAME and u.COLUMN_NAME = c.COLUMN_NAME) as IsKey"
                + " from INFORMATION_SCHEMA.COLUMNS c where c.TABLE_CATALOG = isnull(@db, db_name()) and c.TABLE_NAME = @tbl order by c.ORDINAL_POSITION", dbname, tblname);
        }

        public override ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            // sp_rename renames the table in place, so its data and columns stay.
            return ExecuteSQLWithResult("exec sp_rename '" + oldTableName + "', '" + newTableName + "'");
        }

        /// <summary>
        /// T-SQL 加列不写 column
        /// </summary>
        public override ExecuteResult CreateField(FieldClass field)
        {
            // T-SQL adds a column with "add", without the word column.
            return ExecuteSQLWithResult("alter table " + field.TableName + " add " + field.FieldName + " " + ColumnType(field));
        }
    }
}
