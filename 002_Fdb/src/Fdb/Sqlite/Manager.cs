using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using Dornelor;

namespace Fdb.Sqlite
{
    /// <summary>
    /// SQLite 数据库处理对象
    /// </summary>
    public class Manager<T> : DbManager<T>
    {
        public Manager(string connectionString, DatabaseType databaseType)
            : base(connectionString, databaseType)
        {
        }

        protected override DbProviderFactory Factory
        {
            get { return SQLiteFactory.Instance; }
        }

        protected override string IdentitySql
        {
            // The value belongs to the connection, and Write runs this on the insert's own
            // connection.
            get { return "select last_insert_rowid()"; }
        }

        protected override string IdColumn
        {
            get { return "ID integer primary key autoincrement"; }
        }

        /// <summary>
        /// 一个文件即一个库，dbname 不用
        /// </summary>
        public override List<TableClass> GetDbTableList(string dbname)
        {
            // Names starting with sqlite_ are internal tables, such as the sequence table that
            // autoincrement creates.
            return Tables("select name as TableName, name as TableCNName from sqlite_master where type = 'table' and name not like 'sqlite_%'", dbname);
        }

        /// <summary>
        /// integer 主键即 64 位 rowid
        /// </summary>
        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            // pk is 0 for non-key columns and the key position otherwise. An integer key is
            // reported as bigint, so NewField gives long. The query has no @db, so only @tbl is
            // bound.
            return Fields("select name as FieldName, name as FieldCNName, case when pk > 0 and lower(type) = 'integer' then 'bigint' else type end as DbType, pk as IsKey"
                + " from pragma_table_info(@tbl)", dbname, tblname);
        }

        /// <summary>
        /// SQLite 不能改列类型：旧列改名，按新类型加列，复制数据，删旧列（一个事务）
        /// </summary>
        public override ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            string tbl = newField.TableName, f = newField.FieldName, old = f + "_old";
            // All statements are sent as one command text. Values are copied into the new column
            // of the new type before the old column is dropped, and the new column is placed last
            // in the table.
            return ExecuteSQLWithResult("begin; alter table " + tbl + " rename column " + f + " to " + old
                + "; alter table " + tbl + " add column " + f + " " + ColumnType(newField)
                + "; update " + tbl + " set " + f + " = " + old
                + "; alter table " + tbl + " drop column " + old + "; commit;");
        }
    }
}
