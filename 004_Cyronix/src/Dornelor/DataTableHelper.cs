/*
 * Reshapes DataTables, either into a list of per-row dictionaries for JSON output or side by side
 * into one new table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Dornelor
{
    public static class DataTableHelper
    {
        /// <summary>
        /// 每行转为 列名→值 的字典（DBNull 转 null），便于序列化为 JSON 对象数组
        /// </summary>
        public static ArrayList DataTableToArrayList(DataTable dt)
        {
            ArrayList list = new ArrayList();
            foreach (DataRow dr in dt.Rows)
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                foreach (DataColumn column in dt.Columns)
                {
                    // Keys follow column order, and a NULL cell is stored as a C# null.
                    row[column.ColumnName] = dr[column] == DBNull.Value ? null : dr[column];
                }
                list.Add(row);
            }
            return list;
        }

        /// <summary>
        /// 横向合并两个表：a 的列在前、b 的列在后，按行号对齐，行数取较多者
        /// </summary>
        public static DataTable UniteDataTable(DataTable a, DataTable b, string tableName)
        {
            // Clone copies a's columns but no rows, so a's columns keep indexes 0 to
            // a.Columns.Count-1.
            DataTable dt = a.Clone();
            dt.TableName = tableName;
            foreach (DataColumn column in b.Columns)
            {
                dt.Columns.Add(dt.Columns.Contains(column.ColumnName) ? null : column.ColumnName, column.DataType); //重名列自动命名（Column1…）
            }
            // For example, if a has 3 rows and b has 5, the result has 5 rows. In rows 3 and 4 the
            // a-side cells are never assigned and keep the new row's defaults.
            for (int i = 0; i < Math.Max(a.Rows.Count, b.Rows.Count); i++)
            {
                DataRow dr = dt.NewRow();
                for (int j = 0; j < a.Columns.Count && i < a.Rows.Count; j++)
                {
                    dr[j] = a.Rows[i][j];
                }
                for (int j = 0; j < b.Columns.Count && i < b.Rows.Count; j++)
                {
                    // b's column j lands at a.Columns.Count + j, which matches the order in which
                    // b's columns were appended.
                    dr[a.Columns.Count + j] = b.Rows[i][j];
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }
    }
}
