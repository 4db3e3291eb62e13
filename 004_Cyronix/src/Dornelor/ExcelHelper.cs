/*
 * Reads and writes Excel files through NPOI at the path given to the constructor. DataTableToExcel
 * builds a new workbook with one sheet: optional merged header rows from WriteTitle, an optional
 * column-name row, then one text row per data row. It then overwrites the file. ExcelToDataTable
 * loads the file, picks a sheet, and returns all-string columns of displayed cell text. Both calls
 * keep the workbook in a field so that Dispose can close it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Dornelor
{
    /// <summary>
    /// Excel 读写（NPOI）：.xlsx 用 XSSF，其余（.xls）用 HSSF
    /// </summary>
    public class ExcelHelper : IDisposable
    {
        private readonly string fileName;

        private IWorkbook workbook;

        public ExcelHelper(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// 把 DataTable 写成只有一个工作表的新文件
        /// </summary>
        /// <param name="isColumnWritten">是否把列名写为第一行</param>
        /// <returns>写入的行数（含列名行）</returns>
        public int DataTableToExcel(DataTable data, string sheetName, bool isColumnWritten)
        {
            return DataTableToExcel(data, sheetName, null, isColumnWritten);
        }

        /// <summary>
        /// 同上，先写表头 title：'#' 分隔各表头单元格，"名称 子项1,子项2" 表示该单元格横跨其子项列、子项写在第二行
        /// </summary>
        /// <returns>写入的行数（含表头行）</returns>
        public int DataTableToExcel(DataTable data, string sheetName, string title, bool isColumnWritten)
        {
            // On write, only the extension decides the format: ".xlsx" in any case gives XSSF, and
            // anything else gives the older HSSF binary format.
            workbook = fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            // CreateSafeSheetName replaces characters that Excel forbids in sheet names and cuts
            // the name to Excel's 31-character limit.
            ISheet sheet = workbook.CreateSheet(WorkbookUtil.CreateSafeSheetName(sheetName));
            int count = string.IsNullOrEmpty(title) ? 0 : WriteTitle(sheet, title);
            if (isColumnWritten)
            {
                WriteRow(sheet.CreateRow(count++), 0, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            }
            foreach (DataRow dr in data.Rows)
            {
                // Every cell is written as text through ToString, so numbers and dates lose their
                // type and DBNull becomes an empty string.
                WriteRow(sheet.CreateRow(count++), 0, dr.ItemArray.Select(v => v.ToString()));
            }
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fs);
            }
            // Example: a two-row title, a column-name row and 10 data rows return 13.
            return count;
        }

        /// <summary>
        /// 读取工作表（sheetName 为空或不存在时取第一个）为全字符串列的 DataTable，单元格取显示文本，跳过空行
        /// </summary>
        /// <param name="isFirstRowColumn">第一行是否为列名</param>
        public DataTable ExcelToDataTable(string sheetName, bool isFirstRowColumn)
        {
            using (FileStream fs = File.OpenRead(fileName))
            {
                // WorkbookFactory chooses XSSF or HSSF from the file content, not from the
                // extension.
                workbook = WorkbookFactory.Create(fs);
            }
            ISheet sheet = (string.IsNullOrEmpty(sheetName) ? null : workbook.GetSheet(sheetName)) ?? workbook.GetSheetAt(0);
            DataFormatter formatter = new DataFormatter();
            IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            // Because of the evaluator, formula cells yield their computed value as Excel would
            // show it, not the formula text. A missing cell yields "".
            Func<IRow, int, string> text = (row, j) => row.GetCell(j) == null ? string.Empty : formatter.FormatCellValue(row.GetCell(j), evaluator);

            DataTable dt = new DataTable();
            IRow first = sheet.GetRow(sheet.FirstRowNum);
            if (first == null)
            {
                return dt;
            }
            // LastCellNum is one past the last cell index, so the first row alone fixes the column
            // count. Cells further right are never read in any row.
            for (int j = 0; j < first.LastCellNum; j++)
            {
                // A null name lets the collection assign Column1, Column2 and so on. This happens
                // for every column when there is no header row.
                dt.Columns.Add(isFirstRowColumn && !dt.Columns.Contains(text(first, j)) ? text(first, j) : null, typeof(string)); //重名的列取默认列名
            }
            for (int i = sheet.FirstRowNum + (isFirstRowColumn ? 1 : 0); i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                string[] values = Enumerable.Range(0, dt.Columns.Count).Select(j => row == null ? string.Empty : text(row, j)).ToArray();
                // Rows whose cell texts are all empty, including missing rows, are dropped, so
                // DataTable row numbers can differ from sheet row numbers.
                if (values.Any(v => v.Length > 0))
                {
                    dt.Rows.Add(values);
                }
            }
            return dt;
        }

        private static void WriteRow(IRow row, int startColumn, IEnumerable<string> values)
        {
            int j = startColumn;
            foreach (string v in values)
            {
                row.CreateCell(j++).SetCellValue(v);
            }
        }

        /// <summary>
        /// Example: "No#Score Math,Art#Note" writes No, Score and Note in row 0 at columns 0, 1 and
        /// 3, and Math and Art in row 1 at columns 1 and 2. Score is merged across columns 1–2, No
        /// and Note are merged down both rows, and the method returns 2.
        /// </summary>
        private static int WriteTitle(ISheet sheet, string title)
        {
            string[] cells = title.Split('#');
            bool twoRows = cells.Any(c => c.Contains(" "));
            IRow top = sheet.CreateRow(0);
            IRow sub = twoRows ? sheet.CreateRow(1) : null;
            int col = 0;
            foreach (string cell in cells)
            {
                int sp = cell.IndexOf(' ');
                string[] children = sp < 0 ? new string[0] : cell.Substring(sp + 1).Split(',');
                top.CreateCell(col).SetCellValue(sp < 0 ? cell : cell.Substring(0, sp));
                if (children.Length > 0)
                {
                    WriteRow(sub, col, children);
                }
                // A single child gets no horizontal merge but still sits in row 1. A cell without
                // children is merged downward only when a second row exists.
                if (children.Length > 1)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(0, 0, col, col + children.Length - 1));
                }
                else if (twoRows && children.Length == 0)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(0, 1, col, col));
                }
                col += Math.Max(children.Length, 1);
            }
            return twoRows ? 2 : 1;
        }

        public void Dispose()
        {
            if (workbook != null)
            {
                workbook.Close();
            }
        }
    }
}
