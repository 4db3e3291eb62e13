/*
 * Supplies MySQL's dialect to DbManager: the MySqlClient factory, LAST_INSERT_ID for new IDs, an
 * auto_increment bigint ID column and information_schema catalog queries. Paging uses the
 * inherited limit/offset.
 */
using System.Collections.Generic;
using System.Data.Common;
using Dornelor;
using MySql.Data.MySqlClient;

namespace Fdb.Mysql
{
    /// <summary>
    /// MySQL 数据库处理对象
    /// </summary>
    public class Manager<T> : DbManager<T>
    {
        public Manager(string connectionString, DatabaseType databaseType)
            : base(connectionString, databaseType)
        {
        }

        protected override DbProviderFactory Factory
        {
            get { return MySqlClientFactory.Instance; }
        }

        protected override string IdentitySql
        {
            // The value belongs to the connection, which is why Write runs this on the insert's
            // own connection.
            get { return "select LAST_INSERT_ID()"; }
        }

        protected override string IdColumn
        {
            get { return "ID bigint not null auto_increment primary key"; }
        }

        /// <summary>
        /// 库名为空时取连接的当前库
        /// </summary>
        public override List<TableClass> GetDbTableList(string dbname)
        {
            return Tables("select TABLE_NAME as TableName, TABLE_COMMENT as TableCNName from information_schema.TABLES"
                + " where TABLE_SCHEMA = ifnull(@db, database()) and TABLE_TYPE = 'BASE TABLE'", dbname);
        }

        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            // COLUMN_KEY = 'PRI' evaluates to 1 or 0, which Fields turns into IsPrimaryKey.
            return Fields("select COLUMN_NAME as FieldName, COLUMN_COMMENT as FieldCNName, DATA_TYPE as DbType, COLUMN_KEY = 'PRI' as IsKey"
                + " from information_schema.COLUMNS where TABLE_SCHEMA = ifnull(@db, database()) and TABLE_NAME = @tbl order by ORDINAL_POSITION", dbname, tblname);
        }

        public override ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            // MySQL changes a column's type with modify instead of alter column. The column keeps
            // its name.
            return ExecuteSQLWithResult("alter table " + newField.TableName + " modify " + newField.FieldName + " " + ColumnType(newField));
        }
    }
}
