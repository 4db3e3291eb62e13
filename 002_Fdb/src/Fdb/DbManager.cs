/*
 * Implements the DBHandler operations once over ADO.NET. Subclasses supply only the dialect: the
 * provider factory, identity query, ID column, paging SQL, client-side skip, positional binding
 * and column types. Every command goes through Execute, which opens a connection per call unless a
 * transaction was given. Execute also lets AddParams rewrite the @names to the hashtable keys,
 * then hands the command to a callback. Writes go through Write, which turns exceptions into
 * failed results and, for inserts, reads the new ID on the same connection. Entity methods build
 * their SQL from the base class's _TableName, _KeyProper and CreateContentValues.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Dornelor;

namespace Fdb
{
    /// <summary>
    /// 各数据库 Manager 共用的 ADO.NET 实现（连接、带 @参数 的命令、数据适配器、按实体查询）。
    /// 子类只给出方言：提供程序、分页、新增行的ID、DDL、目录查询。
    /// </summary>
    public abstract class DbManager<T> : DBHandler<T>
    {
        /// <summary>
        /// When dbTransaction is null, each call opens and closes its own connection.
        /// </summary>
        protected DbManager(string connectionString, DatabaseType databaseType, DbTransaction dbTransaction = null)
            : base(databaseType, dbTransaction)
        {
            this.connectionString = connectionString;
        }

        #region 方言

        /// <summary>
        /// ADO.NET 提供程序工厂
        /// </summary>
        protected abstract DbProviderFactory Factory { get; }

        /// <summary>
        /// 在同一连接上取刚插入行的自增ID的 SQL
        /// </summary>
        protected abstract string IdentitySql { get; }

        /// <summary>
        /// 新建表的自增主键列 ID 的定义
        /// </summary>
        protected abstract string IdColumn { get; }

        /// <summary>
        /// 分页语句：取 sql 按 order 排序后从第 start 行起的 size 行（MySQL、SQLite 的 limit/offset）
        /// </summary>
        protected virtual string PageSql(string sql, string order, int start, int size)
        {
            // For example, start 20, size 10 and order "ID" append " order by ID limit 10 offset
            // 20".
            return sql + OrderBy(order) + " limit " + size + " offset " + start;
        }

        /// <summary>
        /// 分页时由适配器在客户端跳过的行数（数据库不能在 SQL 中跳过时用）
        /// </summary>
        protected virtual int ClientSkip(int start)
        {
            // Returns 0 because limit/offset already skips the rows in SQL. A dialect that cannot
            // skip in SQL returns start instead.
            return 0;
        }

        /// <summary>
        /// 参数按位置绑定（OLE DB）时为 true：SQL 中 @名称 每出现一次加一个参数
        /// </summary>
        protected virtual bool Positional
        {
            get { return false; }
        }

        /// <summary>
        /// 字段类型（同 Tbl_field.TYPE）对应的列类型：1 整数，2 小数，3 字符串，4 日期时间，5 长文本
        /// </summary>
        protected virtual string ColumnType(FieldClass field)
        {
            switch (field.FieldType)
            {
                case 1: return "int";
                // Precision defaults to 18 when the length is not positive, so length 0 with scale
                // 2 gives "decimal(18,2)".
                case 2: return "decimal(" + (field.FieldLength > 0 ? field.FieldLength : 18) + "," + field.FieldScale + ")";
                case 4: return "datetime";
                case 5: return "text";
                // Type 3 and any unlisted type land here, and a length of 0 gives varchar(50).
                default: return "varchar(" + (field.FieldLength > 0 ? field.FieldLength : 50) + ")";
            }
        }

        #endregion

        #region ADO.NET

        /// <summary>
        /// 打开连接（有事务时用事务的连接），建带参数的命令交给 work 执行
        /// </summary>
        protected R Execute<R>(string sql, NHashtable ht, Func<DbCommand, R> work, string conn = null)
        {
            // A transaction's connection is reused as it is, expected to be open already, and is
            // never opened or disposed here.
            DbConnection connection = _DbTransaction != null ? _DbTransaction.Connection : Factory.CreateConnection();
            try
            {
                if (_DbTransaction == null)
                {
                    // A non-null conn replaces the stored connection string for this call only;
                    // ExecuteSQLWithConn uses this.
                    connection.ConnectionString = conn ?? connectionString;
                    connection.Open();
                }
                using (DbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Transaction = _DbTransaction;
                    AddParams(cmd, ht);
                    // The command is disposed once work returns, so work must finish reading its
                    // results (filling a table, reading a scalar) before returning.
                    return work(cmd);
                }
            }
            finally
            {
                // Only a connection created by this call is disposed. A transaction's connection
                // stays open for later calls.
                if (_DbTransaction == null) connection.Dispose();
            }
        }

        /// <summary>
        /// SQL 中的 @名称 按哈希表的键（不区分大小写）统一写法，成为参数；null 写作 DBNull
        /// </summary>
        protected virtual void AddParams(DbCommand cmd, NHashtable ht)
        {
            if (ht == null) return;
            List<string> used = new List<string>();
            // Each @word is matched to a key without regard to case and rewritten to the key's
            // spelling, so with key "Name", "@NAME" becomes "@Name". An @word with no matching key
            // is left as it is and gets no parameter.
            cmd.CommandText = Regex.Replace(cmd.CommandText, @"@(\w+)", m =>
            {
                string key = ht.Keys.Cast<string>().FirstOrDefault(k => k.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                if (key == null) return m.Value;
                used.Add(key);
                return "@" + key;
            });
            // Named providers get one parameter per distinct name. Positional providers get one
            // per occurrence in SQL order, so "@a ... @b ... @a" adds a, b, a. Keys that the SQL
            // never mentions get no parameter.
            foreach (string key in Positional ? used : used.Distinct())
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@" + key;
                // A null value is sent as DBNull.Value, which is how ADO.NET represents SQL NULL.
                p.Value = ht[key] ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
        }

        /// <summary>
        /// 用数据适配器填充表；max 为 0 时取全部
        /// </summary>
        DataTable Fill(DbCommand cmd, int skip, int max)
        {
            DataTable dt = new DataTable();
            using (DbDataAdapter da = Factory.CreateDataAdapter())
            {
                da.SelectCommand = cmd;
                // The adapter reads and discards the first skip rows and then stores at most max
                // rows, where 0 means no limit.
                da.Fill(skip, max, dt);
            }
            return dt;
        }

        /// <summary>
        /// 执行写操作；insert 时在同一连接上取新增行的ID。异常转为失败结果
        /// </summary>
        protected ExecuteResult Write(string sql, NHashtable ht, bool insert = false, string conn = null)
        {
            ExecuteResult er = new ExecuteResult();
            try
            {
                // For statements that are not inserts, ID ends up 0.
                er.ID = Execute(sql, ht, cmd =>
                {
                    cmd.ExecuteNonQuery();
                    if (!insert) return 0;
                    // The insert's parameters are cleared before the identity query runs. That
                    // query shares the command, and so the connection, because identity functions
                    // report the last insert of that connection.
                    cmd.Parameters.Clear();
                    cmd.CommandText = IdentitySql;
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }, conn);
                er.Success = true;
            }
            catch (Exception e)
            {
                // On any exception only the message is recorded, and Success is not set to true.
                er.ResultString = e.Message;
            }
            return er;
        }

        protected static NHashtable Param(string name, object value)
        {
            NHashtable ht = new NHashtable();
            ht.Add(name, value);
            return ht;
        }

        protected static string OrderBy(string order)
        {
            // A null or empty order adds nothing to the SQL.
            return string.IsNullOrEmpty(order) ? "" : " order by " + order;
        }

        /// <summary>
        /// 非空条件各加括号后以 and 连接，成为 where 子句
        /// </summary>
        static string Where(params string[] terms)
        {
            // Where("a=1", null, "b=2 or c=3") gives " where (a=1) and (b=2 or c=3)". The
            // parentheses keep an "or" inside its own term. If every term is empty the result is
            // "".
            string where = string.Join(" and ", terms.Where(s => !string.IsNullOrEmpty(s)).Select(s => "(" + s + ")"));
            return where.Length == 0 ? "" : " where " + where;
        }

        /// <summary>
        /// 分页查询的 from 部分：表别名 t、关联、临时条件
        /// </summary>
        static string PagedFrom(PagedQuery q)
        {
            // The alias t lets FieldIDS, JoinStr and the sort refer to the main table. The paged
            // query and GetCount share this text, so the count uses the same rows as the page.
            return " from " + q.TableName + " t " + q.JoinStr + Where(q.TMPWhereClause);
        }

        #endregion

        #region SQL 与数据表

        public override ExecuteResult TestConnnection()
        {
            // Success shows whether a connection opened and a trivial statement ran on it.
            return Write("select 1", null);
        }

        public override DataTable GetDataTable(string sql)
        {
            return GetDataTable(sql, null);
        }

        public override DataTable GetDataTable(string sql, NHashtable ht)
        {
            return Execute(sql, ht, cmd => Fill(cmd, 0, 0));
        }

        public override object GetDataObject(string sql)
        {
            return GetDataObject(sql, null);
        }

        public override object GetDataObject(string sql, NHashtable ht)
        {
            return Execute(sql, ht, cmd => cmd.ExecuteScalar());
        }

        public override ExecuteResult ExecuteSQLWithResult(string sql)
        {
            return Write(sql, null);
        }

        public override ExecuteResult ExecuteSQLWithResult(string sql, NHashtable ht)
        {
            return Write(sql, ht);
        }

        public override ExecuteResult ExecuteSQLWithConn(string conn, string sql)
        {
            return Write(sql, null, false, conn);
        }

        /// <summary>
        /// 分页取数：select FieldIDS from TableName t JoinStr where TMPWhereClause order by SortClause（无则 IdField）
        /// </summary>
        public override DataTable GetDataTable(PagedQuery pagedQuery)
        {
            // PageIndex counts from 1, so page 3 with size 10 gives start 20.
            int start = (pagedQuery.PageIndex - 1) * pagedQuery.PageSize;
            string sql = "select " + (string.IsNullOrEmpty(pagedQuery.FieldIDS) ? "t.*" : pagedQuery.FieldIDS) + PagedFrom(pagedQuery);
            // Without a SortClause the page is ordered by IdField.
            sql = PageSql(sql, string.IsNullOrEmpty(pagedQuery.SortClause) ? pagedQuery.IdField : pagedQuery.SortClause, start, pagedQuery.PageSize);
            // ClientSkip is 0 for limit/offset dialects and start for Access. In both cases Fill
            // keeps at most PageSize rows.
            DataTable dt = Execute(sql, pagedQuery.TMPParamList, cmd => Fill(cmd, ClientSkip(start), pagedQuery.PageSize));
            // This is the row count of this page only. GetCount gives the total.
            pagedQuery.PageRecordCount = dt.Rows.Count;
            return dt;
        }

        public override int GetCount(PagedQuery pagedQuery)
        {
            return Convert.ToInt32(GetDataObject("select count(1)" + PagedFrom(pagedQuery), pagedQuery.TMPParamList));
        }

        public override ExecuteResult Insert(string tableName, NHashtable ht)
        {
            List<string> keys = ht.Keys.Cast<string>().ToList();
            // The keys serve as both column and parameter names, so keys A and B give "insert into
            // X (A,B) values (@A,@B)". insert=true makes Write return the new ID.
            return Write("insert into " + tableName + " (" + string.Join(",", keys) + ") values (" + string.Join(",", keys.Select(k => "@" + k)) + ")", ht, true);
        }

        /// <summary>
        /// 修改：where 为含 where 关键字的条件
        /// </summary>
        public override ExecuteResult Update(string tableName, NHashtable ht, string where)
        {
            // Every key is set, including a key column if the hashtable has one. where must carry
            // its own where keyword.
            return Write("update " + tableName + " set " + SetList(ht, null) + " " + where, ht);
        }

        static string SetList(NHashtable ht, string except)
        {
            // except keeps one key, the primary key in Update(T), out of the set list, so
            // "A=@A,B=@B" skips the excepted name.
            return string.Join(",", ht.Keys.Cast<string>().Where(k => k != except).Select(k => k + "=@" + k));
        }

        /// <summary>
        /// 执行存储过程，返回受影响的行数；输出参数的值写回 parameters
        /// </summary>
        public override int RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            // ht is null, so AddParams leaves the procedure name unchanged. The caller's own
            // parameter objects are added, so they are the ones the provider updates.
            return Execute(storedProcName, null, cmd =>
            {
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (IDataParameter p in parameters)
                {
                    cmd.Parameters.Add(p);
                }
                return cmd.ExecuteNonQuery();
            });
        }

        #endregion

        #region 实体

        /// <summary>
        /// 新增实体：值为 null 的属性不写，MinValue 写作 NULL，主键为 0 时由数据库生成并写回实体的主键
        /// </summary>
        public override ExecuteResult Insert(T t)
        {
            NHashtable ht = CreateContentValues(t);
            // The key is compared as text, so a zero of any numeric type matches. Removing it lets
            // the database generate the key.
            if (Convert.ToString(ht[_KeyProper.Name]) == "0")
            {
                ht.Remove(_KeyProper.Name);
            }
            // This is also true when CreateContentValues left out a null key.
            bool generated = !ht.ContainsKey(_KeyProper.Name);
            ExecuteResult er = Insert(_TableName, ht);
            if (er.Success && generated)
            {
                // Write returns the ID as an int, which is converted to the key's type with
                // Nullable unwrapped, so a long? key receives a long.
                _KeyProper.SetValue(t, Convert.ChangeType(er.ID, Nullable.GetUnderlyingType(_KeyProper.PropertyType) ?? _KeyProper.PropertyType), null);
            }
            return er;
        }

        /// <summary>
        /// 按主键修改实体：值为 null 的属性不改，MinValue 写作 NULL
        /// </summary>
        public override ExecuteResult Update(T t)
        {
            NHashtable ht = CreateContentValues(t);
            string key = _KeyProper.Name;
            // The key is left out of the set list and used in the where clause. The same hashtable
            // supplies the value for @key.
            return Write("update " + _TableName + " set " + SetList(ht, key) + " where " + key + "=@" + key, ht);
        }

        public override ExecuteResult Delete(long id)
        {
            return DeleteBy(_KeyProper.Name, id);
        }

        public override ExecuteResult Delete(Guid guid)
        {
            // This expects a column named GUID and matches it against the string form of the Guid.
            return DeleteBy("GUID", guid.ToString());
        }

        /// <summary>
        /// 按实体的主键删除
        /// </summary>
        public override ExecuteResult Delete(T t)
        {
            // The key value is read from the entity by reflection, so it can be of any type the
            // column accepts.
            return DeleteBy(_KeyProper.Name, _KeyProper.GetValue(t, null));
        }

        ExecuteResult DeleteBy(string field, object value)
        {
            return Write("delete from " + _TableName + " where " + field + "=@" + field, Param(field, value));
        }

        public override T Fetch(long id)
        {
            return Fetch("select * from " + _TableName + " where " + _KeyProper.Name + "=@" + _KeyProper.Name, Param(_KeyProper.Name, id));
        }

        public override T Fetch(Guid guid)
        {
            return Fetch("select * from " + _TableName + " where GUID=@GUID", Param("GUID", guid.ToString()));
        }

        public override T Fetch(string sql)
        {
            return Fetch(sql, null);
        }

        public override T Fetch(string sql, NHashtable ht)
        {
            return Fetch(GetDataRow(sql, ht));
        }

        /// <summary>
        /// 按实体条件（BuildWhere）取第一条
        /// </summary>
        public override T Fetch(T t)
        {
            // The full matching list is loaded and then only its first entity is kept.
            return FetchList(t).FirstOrDefault();
        }

        public override List<T> FetchList()
        {
            return FetchList("select * from " + _TableName);
        }

        public override List<T> FetchList(string sql)
        {
            return FetchList(sql, null);
        }

        public override List<T> FetchList(string sql, NHashtable ht)
        {
            return FetchList(GetDataTable(sql, ht).Select());
        }

        public override List<T> FetchList(T t)
        {
            return FetchList(t, null);
        }

        /// <summary>
        /// 按实体条件（BuildWhere）并上 whereClause 查询
        /// </summary>
        public override List<T> FetchList(T t, string whereClause)
        {
            // The BuildWhere terms and whereClause are each wrapped in parentheses and joined with
            // and, so whereClause must not begin with where. BuildParams supplies the values for
            // the @names in BuildWhere.
            return FetchList("select * from " + _TableName + Where(BuildWhere(t), whereClause), BuildParams(t));
        }

        public override List<T> FetchList(DataRow[] drs)
        {
            return drs.Select(dr => Fetch(dr)).ToList();
        }

        public override List<T> FetchPageList(T t, PagedQuery pagedQuery)
        {
            InitPagedQuery(t, pagedQuery);
            return FetchList(GetDataTable(pagedQuery).Select());
        }

        public override int FetchCount(T t, PagedQuery pagedQuery)
        {
            InitPagedQuery(t, pagedQuery);
            return GetCount(pagedQuery);
        }

        public override int FetchCount(T t)
        {
            return Convert.ToInt32(GetDataObject("select count(1) from " + _TableName + Where(BuildWhere(t)), BuildParams(t)));
        }

        #endregion

        #region 表结构

        public override bool IsTableExist(string tableName)
        {
            // dbname null means the connection's current database in every dialect here. Names are
            // compared without regard to case.
            return GetDbTableList(null).Exists(p => p.TableName.Equals(tableName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 新建用户表：自增主键 ID 和业务代码读写的公共列
        /// </summary>
        public override ExecuteResult CreateTable(string tableName)
        {
            // IdColumn comes first. With SQLite this gives "create table X (ID integer primary key
            // autoincrement, GUID varchar(50), ...)".
            return Write("create table " + tableName + " (" + IdColumn + ", GUID varchar(50), ADDUSERID int, ADDTIME datetime, EDITUSERID int, EDITTIME datetime, VER int)", null);
        }

        public override ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            // MySQL and SQLite use this form. SQL Server and Access override it.
            return Write("alter table " + oldTableName + " rename to " + newTableName, null);
        }

        public override bool IsFieldExist(FieldClass field)
        {
            return GetTblFieldList(null, field.TableName).Exists(p => p.FieldName.Equals(field.FieldName, StringComparison.OrdinalIgnoreCase));
        }

        public override ExecuteResult CreateField(FieldClass field)
        {
            // SQL Server overrides this, because T-SQL leaves out the word column.
            return Write("alter table " + field.TableName + " add column " + field.FieldName + " " + ColumnType(field), null);
        }

        public override ExecuteResult DeleteField(FieldClass field)
        {
            return Write("alter table " + field.TableName + " drop column " + field.FieldName, null);
        }

        public override ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            // SQL Server and Access use this alter column form. MySQL and SQLite override it.
            return Write("alter table " + newField.TableName + " alter column " + newField.FieldName + " " + ColumnType(newField), null);
        }

        /// <summary>
        /// 目录查询结果（列 TableName、TableCNName）转为表信息
        /// </summary>
        protected List<TableClass> Tables(string sql, string dbname)
        {
            // dbname is passed as @db. A query that has no @db, such as SQLite's, gets no
            // parameter for it.
            return GetDataTable(sql, Param("db", dbname)).Select()
                .Select(dr => new TableClass { TableName = dr["TableName"].ToString(), TableCNName = dr["TableCNName"].ToString() }).ToList();
        }

        /// <summary>
        /// 目录查询结果（列 FieldName、FieldCNName、DbType、IsKey；参数 @db、@tbl）转为字段信息
        /// </summary>
        protected List<FieldClass> Fields(string sql, string dbname, string tblname)
        {
            NHashtable ht = Param("db", dbname);
            ht.Add("tbl", tblname);
            return GetDataTable(sql, ht).Select()
                .Select(dr => NewField(tblname, dr["FieldName"].ToString(), dr["FieldCNName"].ToString(), dr["DbType"].ToString(), Convert.ToInt32(dr["IsKey"]) > 0)).ToList();
        }

        /// <summary>
        /// 字段信息，FieldTypeName 为列类型对应的 C# 类型（非主键的值类型可空）
        /// </summary>
        protected static FieldClass NewField(string tblname, string name, string cnName, string dbType, bool isKey)
        {
            // Only the leading letters are kept, in lower case, so "varchar(50)" gives "varchar"
            // and "Integer" gives "integer".
            string t = Regex.Match(dbType.ToLower(), "^[a-z]+").Value;
            // For example "bigint" maps to long, "datetime" to DateTime and "varchar" to string.
            // Unrecognised types become string.
            string cs = t == "bigint" ? "long"
                : new[] { "int", "integer", "smallint", "tinyint", "mediumint" }.Contains(t) ? "int"
                : new[] { "decimal", "numeric", "money", "currency" }.Contains(t) ? "decimal"
                : new[] { "double", "float", "real", "single" }.Contains(t) ? "double"
                : t.Contains("date") || t == "timestamp" ? "DateTime"
                : "string";
            // Value types get "?" unless the column is a key, so a non-key int column gives "int?"
            // and a key column gives "int".
            return new FieldClass
            {
                TableName = tblname,
                FieldName = name,
                FieldCNName = cnName,
                FieldTypeName = cs == "string" || isKey ? cs : cs + "?",
                IsPrimaryKey = isKey
            };
        }

        #endregion
    }
}
