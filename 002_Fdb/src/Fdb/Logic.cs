/*
 * Wraps the data operations of one table for entity type T. Set ConnectionString and DatabaseType
 * first; after that, each public member forwards to a DBHandler<T> from DBHandlerFactory and
 * returns its result unchanged. The only exception is FetchCount(sql, ht), which converts a scalar
 * to int. The two ...ByConnString methods instead treat ConnectionString as the connection string
 * itself, take the database type as a text name, and go through GetHandlerByConnString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dornelor;

namespace Fdb
{
    /// <summary>
    /// 表的逻辑对象：按连接配置项名和数据库类型取得 DBHandler，把每项数据操作交给它
    /// </summary>
    public class Logic<T>
    {
        /// <summary>
        /// 连接串的配置项名（appSettings），如 "fyydbconn"
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Read on every Handler access together with ConnectionString, so both must be set before
        /// any data call.
        /// </summary>
        public DatabaseType DatabaseType { get; set; }

        /// <summary>
        /// Asks the factory on each access, so a change to ConnectionString or DatabaseType takes
        /// effect on the very next call. Whether the handler object is reused is up to
        /// DBHandlerFactory.
        /// </summary>
        DBHandler<T> Handler
        {
            get { return DBHandlerFactory.GetHandler<T>(ConnectionString, DatabaseType); }
        }

        public T Fetch(long id)
        {
            return Handler.Fetch(id);
        }

        public T Fetch(T t)
        {
            return Handler.Fetch(t);
        }

        public T Fetch(string sql)
        {
            return Handler.Fetch(sql);
        }

        public List<T> FetchList()
        {
            return Handler.FetchList();
        }

        public List<T> FetchList(T t)
        {
            return Handler.FetchList(t);
        }

        public List<T> FetchList(string sql)
        {
            return Handler.FetchList(sql);
        }

        public List<T> FetchList(string sql, NHashtable ht)
        {
            return Handler.FetchList(sql, ht);
        }

        public List<T> FetchPageList(T t, PagedQuery pagedQuery)
        {
            return Handler.FetchPageList(t, pagedQuery);
        }

        /// <summary>
        /// Forwards to the handler's GetCount, which is a different method from the FetchCount that
        /// the entity-based overloads use.
        /// </summary>
        public int FetchCount(PagedQuery pagedQuery)
        {
            return Handler.GetCount(pagedQuery);
        }

        public int FetchCount(T t)
        {
            return Handler.FetchCount(t);
        }

        public int FetchCount(T t, PagedQuery pagedQuery)
        {
            return Handler.FetchCount(t, pagedQuery);
        }

        /// <summary>
        /// 执行 select count(...) 语句
        /// </summary>
        public int FetchCount(string sql, NHashtable ht)
        {
            // Convert.ToInt32 turns a null scalar into 0 and narrows a count returned as long or
            // decimal to int. A value above int.MaxValue throws OverflowException.
            return Convert.ToInt32(Handler.GetDataObject(sql, ht));
        }

        public object FetchDataObject(string sql)
        {
            return Handler.GetDataObject(sql);
        }

        public object FetchDataObject(string sql, NHashtable ht)
        {
            return Handler.GetDataObject(sql, ht);
        }

        public DataTable FetchDataTable(string sql)
        {
            return Handler.GetDataTable(sql);
        }

        public DataTable FetchDataTable(string sql, NHashtable ht)
        {
            return Handler.GetDataTable(sql, ht);
        }

        public DataTable FetchDataTable(PagedQuery pagedQuery)
        {
            return Handler.GetDataTable(pagedQuery);
        }

        public ExecuteResult Insert(T t)
        {
            return Handler.Insert(t);
        }

        public ExecuteResult Insert(string tableName, NHashtable ht)
        {
            return Handler.Insert(tableName, ht);
        }

        public ExecuteResult Update(T t)
        {
            return Handler.Update(t);
        }

        public ExecuteResult Update(string tableName, NHashtable ht, string where)
        {
            return Handler.Update(tableName, ht, where);
        }

        public ExecuteResult Delete(long id)
        {
            return Handler.Delete(id);
        }

        public ExecuteResult WriteToDb(T t)
        {
            return Handler.WriteToDb(t);
        }

        public ExecuteResult ExecuteSQLWithResult(string sql)
        {
            return Handler.ExecuteSQLWithResult(sql);
        }

        public int RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            return Handler.RunProcedure(storedProcName, parameters);
        }

        public ExecuteResult CreateTable(string tableName)
        {
            return Handler.CreateTable(tableName);
        }

        public ExecuteResult ModifyTable(string oldTableName, string newTableName)
        {
            return Handler.ModifyTable(oldTableName, newTableName);
        }

        public bool IsTableExist(string tableName)
        {
            return Handler.IsTableExist(tableName);
        }

        public bool IsFieldExist(FieldClass field)
        {
            return Handler.IsFieldExist(field);
        }

        public ExecuteResult CreateField(FieldClass field)
        {
            return Handler.CreateField(field);
        }

        public ExecuteResult DeleteField(FieldClass field)
        {
            return Handler.DeleteField(field);
        }

        public ExecuteResult ModifyField(FieldClass oldField, FieldClass newField)
        {
            return Handler.ModifyField(oldField, newField);
        }

        /// <summary>
        /// ConnectionString 为连接串本身、dbType 为 DbInfo.DatabaseType 时列出库中的表
        /// </summary>
        public List<TableClass> GetDbTableListByConnString(string dbName, string dbType)
        {
            return HandlerByConnString(dbType).GetDbTableList(dbName);
        }

        public List<FieldClass> GetTblFieldListByConnString(string dbName, string dbType, string tableName)
        {
            // Uses the same handler choice as the table list and returns the columns of tableName
            // in dbName as FieldClass items.
            return HandlerByConnString(dbType).GetTblFieldList(dbName, tableName);
        }

        /// <summary>
        /// "mysql"、"sqlite"、"sqlserver"、"oracle" 同名枚举，"access" 为 OLEDB
        /// </summary>
        DBHandler<T> HandlerByConnString(string dbType)
        {
            // Enum.Parse ignores case, so "Access" gives OLEDB and "SQLite" or "sqlite" gives
            // SQLite. A name that matches no enum member makes Enum.Parse throw ArgumentException,
            // and a null dbType throws at ToLower.
            DatabaseType type = dbType.ToLower() == "access" ? DatabaseType.OLEDB : (DatabaseType)Enum.Parse(typeof(DatabaseType), dbType, true);
            // Unlike Handler, this passes ConnectionString as the connection string itself rather
            // than as a configuration key.
            return DBHandlerFactory.GetHandlerByConnString<T>(ConnectionString, type);
        }
    }
}
