/*
 * Extends a Tbl_table with a field count and an application name, and builds itself by copying an
 * existing Tbl_table instance.
 */
namespace Model
{
    public class Tbl_table_Ex : Tbl_table
    {
        /// <summary>
        /// 表字段数量
        /// </summary>
        public int FieldCount { get; set; }
        /// <summary>
        /// 应用名称
        /// </summary>
        public string APPNAME { get; set; }

        /// <summary>
        /// Assigns each of the base class's ten properties from the source. FieldCount stays 0 and
        /// APPNAME stays null until set, and a null source throws NullReferenceException at the
        /// first read.
        /// </summary>
        public Tbl_table_Ex(Tbl_table tbl_Table)
        {
            this.ID = tbl_Table.ID;
            this.NAME = tbl_Table.NAME;
            this.CODE = tbl_Table.CODE;
            this.PID = tbl_Table.PID;
            this.SORT = tbl_Table.SORT;
            this.NOTE = tbl_Table.NOTE;
            this.ADDTIME = tbl_Table.ADDTIME;
            this.EDITTIME = tbl_Table.EDITTIME;
            this.USERID = tbl_Table.USERID;
            this.GUID = tbl_Table.GUID;
        }
    }
}
