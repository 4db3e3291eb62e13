/*
 * Adapts the shared DbManager to Access through OLE DB by supplying the provider, the identity
 * query and the ID column definition. Paging is emulated with top plus a client-side skip in the
 * data adapter. Parameters are bound by position. Tables and columns are read from OLE DB schema
 * rowsets instead of catalog SQL. A table rename is emulated by copying the table and then
 * dropping the old one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using Dornelor;

namespace Fdb.Access
{
    /// <summary>
    /// Access（OLE DB，Jet/ACE）数据库处理对象
    /// </summary>
    public class Manager<T> : DbManager<T>
    {
        public Manager(string connectionString, DatabaseType databaseType)
            : base(connectionString, databaseType)
        {
        }

        protected override DbProviderFactory Factory
        {
            get { return OleDbFactory.Instance; }
        }

        protected override string IdentitySql
        {
            get { return "select @@IDENTITY"; }
        }

        protected override string IdColumn
        {
            // Counter is the Jet auto-numbering type. DbManager.CreateTable puts this string as
            // the first column of a new table.
            get { return "ID counter primary key"; }
        }

        /// <summary>
        /// Jet 无 offset：取前 start+size 行，由适配器跳过前 start 行
        /// </summary>
        protected override string PageSql(string sql, string order, int start, int size)
        {
            // The first six characters of sql are cut off, so sql must begin with "select". For
            // example, start 20 and size 10 turn "select t.* from ..." into "select top 30 t.*
            // from ... order by ...", and ClientSkip then drops the first 20 rows.
            return "select top " + (start + size) + sql.Substring("select".Length) + OrderBy(order);
        }

        protected override int ClientSkip(int start)
        {
            // Returning start makes Fill discard the rows that PageSql fetched in excess. The base
            // dialects return 0 because their SQL already skips those rows.
            return start;
        }

        protected override string ColumnType(FieldClass field)
        {
            // Type 5 (long text) becomes memo. Every other type uses the base mapping.
            return field.FieldType == 5 ? "memo" : base.ColumnType(field);
        }

        protected override bool Positional
        {
            // OLE DB matches parameters by order, not by name, so AddParams must add one parameter
            // for each @name occurrence in SQL order.
            get { return true; }
        }

        /// <summary>
        /// 日期参数用 OleDbType.Date（默认的 DBTimeStamp 带毫秒时 Jet 报类型不符）
        /// </summary>
        protected override void AddParams(DbCommand cmd, NHashtable ht)
        {
            base.AddParams(cmd, ht);
            foreach (OleDbParameter p in cmd.Parameters)
            {
                // This runs after the base call, so every parameter already exists with its value.
                // Only DateTime values are retyped.
                if (p.Value is DateTime) p.OleDbType = OleDbType.Date;
            }
        }

        /// <summary>
        /// Jet SQL 无改表名语句：复制为新表后删除旧表（自增与主键不随之复制）
        /// </summary>
        public override ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            ExecuteResult er = ExecuteSQLWithResult("select * into " + newTableName + " from " + oldTableName);
            // The drop runs only when the copy succeeded. Otherwise the copy's failure is returned
            // and the old table is kept.
            return er.Success ? ExecuteSQLWithResult("drop table " + oldTableName) : er;
        }

        /// <summary>
        /// 目录取自 OLE DB 架构表
        /// </summary>
        DataTable Schema(Guid schema, params object[] restrictions)
        {
            // Execute is given null SQL and parameters, so only its open connection is used. The
            // schema table is fully read before Execute disposes the connection.
            return Execute(null, null, cmd => ((OleDbConnection)cmd.Connection).GetOleDbSchemaTable(schema, restrictions));
        }

        public override List<TableClass> GetDbTableList(string dbname)
        {
            // The restrictions are ordered catalog, schema, table name, table type. Restricting
            // the type to "TABLE" leaves out views and system tables.
            return Schema(OleDbSchemaGuid.Tables, null, null, null, "TABLE").Select()
                .Select(dr => new TableClass { TableName = dr["TABLE_NAME"].ToString(), TableCNName = dr["DESCRIPTION"].ToString() }).ToList();
        }

        public override List<FieldClass> GetTblFieldList(string dbname, string tblname)
        {
            // Primary-key column names are collected first, so each column row can be flagged with
            // a Contains check.
            List<string> keys = Schema(OleDbSchemaGuid.Primary_Keys, null, null, tblname).Select().Select(dr => dr["COLUMN_NAME"].ToString()).ToList();
            // Rows are ordered by ORDINAL_POSITION. DATA_TYPE holds an OleDbType number that is
            // turned into its enum name, so 3 becomes "Integer", which NewField maps to int.
            return Schema(OleDbSchemaGuid.Columns, null, null, tblname, null).Select("", "ORDINAL_POSITION")
                .Select(dr => NewField(tblname, dr["COLUMN_NAME"].ToString(), dr["DESCRIPTION"].ToString(),
                    ((OleDbType)Convert.ToInt32(dr["DATA_TYPE"])).ToString(), keys.Contains(dr["COLUMN_NAME"].ToString()))).ToList();
        }
    }
}
