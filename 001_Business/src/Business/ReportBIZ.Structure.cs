/*
 * Imports the rows of an uploaded Excel sheet into the database table behind a report, and loads a
 * report's configuration records into typed objects. ImportData checks the request's report id and
 * permission, then finds the target table and the TYPE 1 report built on it. It matches each sheet
 * column to a field definition, then validates and converts every cell by the field's TYPE. Rows
 * are inserted only after every row has passed. The other methods come in pairs: a list method
 * loads one TYPE of Rpt_reportstructure rows for a report and calls the single method for each
 * structure id, which copies that structure's Rpt_reportelement values into properties by element
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dornelor;
using Fdb;
using Model;
using System.Web;
using System.Data;
using System.Data.OleDb;

namespace Business
{
    public partial class ReportBIZ
    {
        #region 导入Excel数据

        /// <summary>
        /// 导入Excel数据
        /// </summary>
        public Dornelor.Result ImportData(HttpContext context, FileURL fileURL)
        {
            // Each early exit below sets Success to false with a message and returns at once. Any
            // exception, such as a non-numeric RPTID or a date cell that cannot be parsed, is
            // caught at the end and returned as a failed result.
            Dornelor.Result result = new Dornelor.Result();
            try
            {
                // The report id comes from the request values. An absent or empty value stops the
                // import before any database access.
                string RPTID = context.Request["RPTID"];
                if (string.IsNullOrEmpty(RPTID))
                {
                    result.Success = false;
                    result.ErrorString = "导入失败！无 rptid";
                    return result;
                }
                int nRPTID = Convert.ToInt32(RPTID);
                //权限判断
                Dornelor.Result<Org_resource> permitResult = _OrgBIZ.ResourceIsPermit(context);
                if (!permitResult.Success)
                {
                    result.Success = false;
                    result.ErrorString = "    无权！";
                    return result;
                }

                // The table resolved from the report id is the one every row is inserted into,
                // through its CODE.
                Tbl_table tableObj = FetchTableByRPTID(nRPTID);
                if (tableObj == null)
                {
                    result.Success = false;
                    result.ErrorString = "导入失败！无 tbl";
                    return result;
                }

                DataTable dt = new DataTable();
                // The report of TYPE 1 built over the same table supplies the ID used to load the
                // field list, so columns are matched against that report's fields rather than
                // against nRPTID.
                Rpt_report reportObj = _Qy_Dbcontext.Rpt_report.Fetch("select * from Rpt_report where TYPE = 1 and TABLEID = " + Dornelor.ConvertExt.ToInt(tableObj.ID));
                if (reportObj == null)
                {
                    result.Success = false;
                    result.ErrorString = "导入失败！无 表单";
                    return result;
                }

                // When the caller passes no file, the file in the current request is uploaded
                // first. Its app-relative url is then prefixed with "~" and mapped to a physical
                // path on the server.
                if (fileURL == null)
                {
                    fileURL = _AffixBIZ.Upload(context);
                }
                string strInExcelFullName = context.Server.MapPath("~" + fileURL.url);

                // The using block disposes the helper when the import finishes, including on every
                // early return inside it.
                using (ExcelHelper helper = new ExcelHelper(strInExcelFullName))
                {
                    // These field definitions are the only ones a sheet column can map to. A
                    // header whose code is not among them fails the whole import.
                    List<Tbl_field> fieldList = FetchFieldListByRPTID(Dornelor.ConvertExt.ToInt(reportObj.ID), "HBDZD");
                    // cnt keeps the number of sheet rows read, and the final success message
                    // reports it.
                    DataTable dtExcel = helper.ExcelToDataTable(string.Empty, true);
                    int cnt = dtExcel.Rows.Count;
                    // Error messages number the first data row as 2 and each later row one higher.
                    // The counter advances only after a row has been fully converted.
                    int nRows = 2;
                    // Every row is validated and converted into this list before any insert runs.
                    // A bad cell anywhere therefore stops the import with nothing written, while a
                    // failed insert in the second loop leaves the earlier rows in place.
                    List<NHashtable> htList = new List<NHashtable>();
                    foreach (DataRow dr in dtExcel.Rows)
                    {
                        NHashtable ht = new NHashtable();
                        foreach (DataColumn column in dtExcel.Columns)
                        {
                            // The field code is taken from the second and third parts of the
                            // header. For example, "Name_user_name" splits into ["Name", "user",
                            // "name"] and gives "user_name"; any parts after the third are
                            // ignored, and fewer than three parts fail the import.
                            string[] arrs = column.ColumnName.Split('_');
                            if (arrs.Length < 3)
                            {
                                result.Success = false;
                                result.ErrorString = "导入失败！" + column.ColumnName + "列不合规范，正确格式：姓名_name。";
                                return result;
                            }
                            string fieldCode = arrs[1] + "_" + arrs[2];

                            // The match ignores case because both sides are upper-cased. If two
                            // fields share a code, the first one in the list is used.
                            Tbl_field fieldObj = fieldList.FirstOrDefault(p => Dornelor.ConvertExt.ToStringEx(p.CODE).ToUpper() == fieldCode.ToUpper());
                            if (fieldObj == null)
                            {
                                result.Success = false;
                                result.ErrorString = "导入失败！无 " + fieldCode
                                    + "字段";
                                return result;
                            }

                            // The cell is read by column name and then replaced step by step with
                            // its converted value.
                            object val = dr[column.ColumnName];
                            
                            //校验必填
                            if (fieldObj.REQUIRED == 1)
                            {
                                // An empty Excel cell usually arrives as DBNull, whose ToString is
                                // empty, so it counts as missing here just like null or "".
                                if (val == null || string.IsNullOrEmpty(val.ToString()))
                                {
                                    result.Success = false;
                                    result.ErrorString = "导入失败！第" + nRows + "行  " + "字段"
                                        + column.ColumnName + "值不能为空！";
                                    return result;
                                }
                            }

                            //非空常规校验
                            if (val != null && !string.IsNullOrEmpty(val.ToString()))
                            {
                                //字段类型：1内部关联字段,2数值字段,3下拉框字段,4日期字段
                                switch (Dornelor.ConvertExt.ToInt(fieldObj.TYPE))
                                {
                                    // Type 1 has three branches tried in order: a foreign table
                                    // lookup, a department lookup, and plain integer parsing. Any
                                    // TYPE value outside 1 to 4 leaves the cell's value as read.
                                    case 1:
                                        {
                                            // A positive FTABLEID means the cell holds the
                                            // identifying value of a row in another table, and
                                            // that row's id is stored in its place.
                                            if (fieldObj.FTABLEID > 0)
                                            {
                                                //判断外键表是否存在
                                                Tbl_table tableObj2 = _Qy_Dbcontext.Tbl_table.Fetch(Dornelor.ConvertExt.ToInt(fieldObj.FTABLEID));
                                                // The foreign table must exist and must declare an
                                                // identifying field with isdatacode=1, or the import
                                                // stops at this row.
                                                if (tableObj2 == null)
                                                {
                                                    result.Success = false;
                                                    result.ErrorString = "导入失败！第" + nRows + "行  "
                                                        + "字段" + column.ColumnName
                                                        + "值对应的外键表不存在！";
                                                    return result;
                                                }
                                                //获取外键表数据标识字段
                                                Tbl_field fieldObj2 = _Qy_Dbcontext.Tbl_field.Fetch("select * from Tbl_field where tableid=" + fieldObj.FTABLEID + " and isdatacode=1");
                                                if (fieldObj2 == null)
                                                {
                                                    result.Success = false;
                                                    result.ErrorString = "导入失败！第" + nRows + "行  "
                                                        + "字段" + column.ColumnName
                                                        + "值对应的外键表未定义数据标识字段！";
                                                    return result;
                                                }

                                                // The cell text is bound as a parameter named after
                                                // the identifying field's code. For example, with
                                                // field CODE "NO" and cell "A01", the query becomes
                                                // "select id from <table> where NO=@NO" with @NO set
                                                // to "A01".
                                                NHashtable parms = new NHashtable();
                                                parms.Add(fieldObj2.CODE, val.ToString());
                                                object outVal = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select id from " + tableObj2.CODE + " where " + fieldObj2.CODE + "=@" + fieldObj2.CODE, parms);
                                                // A missing or empty id means no row carries that
                                                // identifying value, so the whole import fails
                                                // rather than storing the unresolved text.
                                                if (outVal == null || string.IsNullOrEmpty(outVal.ToString()))
                                                {
                                                    result.Success = false;
                                                    result.ErrorString = "导入失败！第" + nRows + "行  "
                                                        + "字段" + column.ColumnName
                                                        + "值对应的外键表数据标识不存在！";
                                                    return result;
                                                }
                                                val = outVal; //替换为id
                                            }
                                            else if (fieldObj.ORGKEY == 1)
                                            {
                                                // The department is looked up by an exact NAME
                                                // match, and its ID replaces the name in the row.
                                                Org_depart objDepart = _Qy_Dbcontext.Org_depart.Fetch(new Org_depart() { NAME = val.ToString() });
                                                if (objDepart == null)
                                                {
                                                    result.Success = false;
                                                    result.ErrorString = "导入失败！第" + nRows + "行  "
                                                        + "字段" + column.ColumnName
                                                        + "值对应的部门不存在！";
                                                    return result;
                                                }
                                                val = Dornelor.ConvertExt.ToInt(objDepart.ID);
                                            }
                                            else
                                            {
                                                // With neither a foreign table nor an org key, the
                                                // cell must be integer text. It is stored as an
                                                // Int32.
                                                if (!ValidateHelper.IsInt(val.ToString()))
                                                {
                                                    result.Success = false;
                                                    result.ErrorString = "导入失败！第" + nRows + "行  "
                                                        + "字段" + column.ColumnName
                                                        + "值不是整数！";
                                                    return result;
                                                }

                                                val = Convert.ToInt32(val.ToString());
                                            }
                                        }
                                        break;
                                    case 2:
                                        {
                                            // The cell must pass the numeric check first, so
                                            // Convert.ToDecimal receives only text that IsNumber
                                            // accepts.
                                            if (!ValidateHelper.IsNumber(val.ToString()))
                                            {
                                                result.Success = false;
                                                result.ErrorString = "导入失败！第" + nRows + "行  "
                                                    + "字段" + column.ColumnName
                                                    + "值不是数字！";
                                                return result;
                                            }
                                            val = Convert.ToDecimal(val.ToString());
                                        }
                                        break;
                                    case 3:
                                        {
                                            // With a dictionary type set, the cell holds an item's
                                            // NAME within that type, and the item's CODE is stored
                                            // instead. Without one, the text is stored unchanged.
                                            if (fieldObj.DICTYPEID > 0)
                                            {
                                                Sz_dic objDic = _Qy_Dbcontext.Sz_dic.Fetch(new Sz_dic() { TYPEID = Dornelor.ConvertExt.ToInt(fieldObj.DICTYPEID), NAME = val.ToString() });
                                                if (objDic == null)
                                                {
                                                    result.Success = false;
                                                    result.ErrorString = "导入失败！第" + nRows + "行  "
                                                        + "字段" + column.ColumnName
                                                        + "值对应的字典项不存在！";
                                                    return result;
                                                }
                                                val = objDic.CODE;
                                            }
                                            else
                                            {
                                                val = val.ToString();
                                            }
                                        }
                                        break;
                                    case 4:
                                        // Date cells have no separate check. Text that
                                        // Convert.ToDateTime cannot parse throws, and the outer
                                        // catch returns the exception text.
                                        val = Convert.ToDateTime(val.ToString());
                                        break;
                                }
                            }

                            // The key is the field's CODE as defined, not the header's casing.
                            // Optional blank cells reach this point unconverted and are stored as
                            // read.
                            ht.Add(fieldObj.CODE, val);
                        }
                        // Each row gets its own GUID. The same current user is recorded as both
                        // adder and editor, with add and edit times taken from now, and the
                        // version starts at 1.
                        ht.Add("GUID", Guid.NewGuid().ToString());
                        ht.Add("ADDUSERID", Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID));
                        ht.Add("ADDTIME", DateTime.Now);
                        ht.Add("EDITUSERID", Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID));
                        ht.Add("EDITTIME", DateTime.Now);
                        ht.Add("VER", 1);

                        htList.Add(ht);

                        nRows++;
                    }
                    // The counter restarts at 1, so insert errors count data rows from 1 rather
                    // than using the sheet row numbers from the validation pass.
                    nRows = 1;
                    foreach (NHashtable iht in htList)
                    {
                        // Rows are inserted one at a time in sheet order into the table named by
                        // tableObj.CODE. The first failure returns its ResultString and skips the
                        // remaining rows.
                        ExecuteResult rs = _Qy_Dbcontext.FetchBaseDbLogic().Insert(tableObj.CODE, iht);
                        if (!rs.Success)
                        {
                            result.Success = false;
                            result.ErrorString = "导入失败！导入异常！第" + nRows + "行"
                               + rs.ResultString;
                            return result;
                        }
                        nRows++;
                    }

                    result.Success = true;
                    // The count reported here is the number of sheet rows read, which equals the
                    // number inserted when this line is reached.
                    result.ErrorString = "导入完成！共计" + cnt + "条记录！";
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                // ex.ToString carries the exception type, message and stack trace into
                // ErrorString.
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        #endregion

        #region 扩展处理PKZ

        #region Fetch_ExtendPro_List

        /// <summary>
        /// 列表
        /// </summary>
        public List<ExtendPro> Fetch_ExtendPro_List(int rptid)
        {
            // Loads the TYPE 14 structures of the report and builds one ExtendPro per structure,
            // in the order FetchList returns them. Each structure costs one more element query.
            List<ExtendPro> objList = new List<ExtendPro>();
            List<Rpt_reportstructure> structureList = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 14 });
            foreach (var structureObj in structureList)
            {
                ExtendPro obj = Fetch_ExtendPro(Dornelor.ConvertExt.ToInt(structureObj.ID));
                objList.Add(obj);
            }
            return objList;
        }

        #endregion

        #region Fetch_ExtendPro

        /// <summary>
        /// 单个
        /// </summary>
        public ExtendPro Fetch_ExtendPro(int structureid)
        {
            // The structure id becomes the object's ID. Properties whose element is missing keep
            // their default values.
            ExtendPro obj = new ExtendPro();
            obj.ID = structureid;
            List<Rpt_reportelement> elementList = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = structureid });
            Rpt_reportelement reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "PKZGCMC");
            if (reportElementObj != null)
            {
                obj.NAME = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "PKZTRIGGER");
            if (reportElementObj != null)
            {
                // The TRIGGER element's text is converted with ConvertExt.ToInt, not
                // Convert.ToInt32.
                obj.TRIGGER = Dornelor.ConvertExt.ToInt(reportElementObj.ELEMENTVALUE);
            }
            return obj;
        }

        #endregion

        #endregion

        #region 扩展处理QKZ

        #region Fetch_ExtendPlugin_List

        /// <summary>
        /// 列表
        /// </summary>
        public List<ExtendPlugin> Fetch_ExtendPlugin_List(int rptid)
        {
            // Loads the TYPE 15 structures of the report and builds one ExtendPlugin per structure
            // through Fetch_ExtendPlugin.
            List<ExtendPlugin> objList = new List<ExtendPlugin>();
            List<Rpt_reportstructure> structureList = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 15 });
            foreach (var structureObj in structureList)
            {
                ExtendPlugin obj = Fetch_ExtendPlugin(Dornelor.ConvertExt.ToInt(structureObj.ID));
                objList.Add(obj);
            }
            return objList;
        }

        #endregion

        #region Fetch_ExtendPlugin

        /// <summary>
        /// 单个
        /// </summary>
        public ExtendPlugin Fetch_ExtendPlugin(int structureid)
        {
            // Reads three elements of the structure: the DLL name, the NAME and the TRIGGER. Only
            // TRIGGER is converted to an int; the other two are copied as text.
            ExtendPlugin obj = new ExtendPlugin();
            obj.ID = structureid;
            List<Rpt_reportelement> elementList = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = structureid });
            Rpt_reportelement reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "QKZDLLMC");
            if (reportElementObj != null)
            {
                obj.DLLNAME = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "QKZLXMC");
            if (reportElementObj != null)
            {
                obj.NAME = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "QKZTRIGGER");
            if (reportElementObj != null)
            {
                obj.TRIGGER = Dornelor.ConvertExt.ToInt(reportElementObj.ELEMENTVALUE);
            }
            return obj;
        }

        #endregion

        #endregion

        #region 扩展处理RGZAN

        #region Fetch_MountButton_List

        /// <summary>
        /// 列表
        /// </summary>
        public List<MountButton> Fetch_MountButton_List(int rptid)
        {
            // Loads the TYPE 16 structures of the report and builds one MountButton per structure
            // through Fetch_MountButton.
            List<MountButton> objList = new List<MountButton>();
            List<Rpt_reportstructure> structureList = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 16 });
            foreach (var structureObj in structureList)
            {
                MountButton obj = Fetch_MountButton(Dornelor.ConvertExt.ToInt(structureObj.ID));
                objList.Add(obj);
            }
            return objList;
        }

        #endregion

        #region Fetch_MountButton

        /// <summary>
        /// 单个
        /// </summary>
        public MountButton Fetch_MountButton(int structureid)
        {
            // Five elements are copied as raw text into properties of the same names. A missing
            // element leaves its property at the default.
            MountButton obj = new MountButton();
            obj.ID = structureid;
            List<Rpt_reportelement> elementList = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = structureid });
            Rpt_reportelement reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "RGZANMC");
            if (reportElementObj != null)
            {
                obj.RGZANMC = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "RMBYSXH");
            if (reportElementObj != null)
            {
                obj.RMBYSXH = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "RMBWJMC");
            if (reportElementObj != null)
            {
                obj.RMBWJMC = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "RMBID");
            if (reportElementObj != null)
            {
                obj.RMBID = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "RFUNNAME");
            if (reportElementObj != null)
            {
                obj.RFUNNAME = reportElementObj.ELEMENTVALUE;
            }
            return obj;
        }

        #endregion

        #endregion

        #region 扩展处理表头JH_TITLE

        #region Fetch_JH_TITLE_List

        /// <summary>
        /// 列表
        /// </summary>
        public List<JH_TITLE> Fetch_JH_TITLE_List(int rptid)
        {
            // Loads the TYPE 10 structures of the report and builds one JH_TITLE per structure.
            List<JH_TITLE> objList = new List<JH_TITLE>();
            List<Rpt_reportstructure> structureList = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 10 });
            foreach (var structureObj in structureList)
            {
                JH_TITLE obj = Fetch_JH_TITLE(Dornelor.ConvertExt.ToInt(structureObj.ID));
                objList.Add(obj);
            }
            return objList;
        }

        #endregion

        #region Fetch_JH_TITLE

        /// <summary>
        /// 单个
        /// </summary>
        public JH_TITLE Fetch_JH_TITLE(int structureid)
        {
            // NAME is copied as text. The table id and group field id are converted with
            // Convert.ToInt32 only when their text is non-empty, and otherwise stay at the
            // default.
            JH_TITLE obj = new JH_TITLE();
            obj.ID = structureid;
            List<Rpt_reportelement> elementList = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = structureid });
            Rpt_reportelement reportElementObj= elementList.FirstOrDefault(p=>p.ELEMENTNAME == "LBTMC");
            if (reportElementObj != null)
            {
                obj.NAME = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "LLYSJB");
            if (reportElementObj != null)
            {
                if (!string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
                {
                    obj.FROM_TABLEID = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
                }
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "LFZZD");
            if (reportElementObj != null
                && !string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
            {
                if (!string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
                {
                    obj.GROUP_FIELDID = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
                }
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "LFZZ");
            if (reportElementObj != null
                && !string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
            {
                // GROUP_VALS is copied as stored, with no parsing or splitting.
                obj.GROUP_VALS = reportElementObj.ELEMENTVALUE;
            }

            return obj;
        }

        #endregion

        #endregion

        #region 扩展处理明细表头FH_TITLE

        #region Fetch_FH_TITLE_List

        /// <summary>
        /// 列表
        /// </summary>
        public List<FH_TITLE> Fetch_FH_TITLE_List(int rptid)
        {
            // Loads the TYPE 11 structures of the report and builds one FH_TITLE per structure.
            List<FH_TITLE> objList = new List<FH_TITLE>();
            List<Rpt_reportstructure> structureList = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 11 });
            foreach (var structureObj in structureList)
            {
                FH_TITLE obj = Fetch_FH_TITLE(Dornelor.ConvertExt.ToInt(structureObj.ID));
                objList.Add(obj);
            }
            return objList;
        }

        #endregion

        #region Fetch_FH_TITLE

        /// <summary>
        /// 单个
        /// </summary>
        public FH_TITLE Fetch_FH_TITLE(int structureid)
        {
            // fieldObj starts as an empty Tbl_field, so when no group field is configured, the
            // later checks on DICTYPEID and TYPE see that object's default values.
            FH_TITLE obj = new FH_TITLE();
            obj.ID = structureid;
            Tbl_field fieldObj = new Tbl_field();
            List<Rpt_reportelement> elementList = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = structureid });
            Rpt_reportelement reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "MFZZD");
            if (reportElementObj != null
                && !string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
            {
                if (!string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
                {
                    obj.GROUP_FIELDID = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
                    // The group field definition is loaded here so its dictionary type and TYPE
                    // can steer the steps below. A null result is checked before use.
                    fieldObj = _Qy_Dbcontext.Tbl_field.Fetch(obj.GROUP_FIELDID);
                }
            }

            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "MFZZ");
            if (reportElementObj != null
                && !string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
            {
                obj.GROUP_VALS = reportElementObj.ELEMENTVALUE;
            }
            // When no explicit group values are stored, they are built from the group field's
            // dictionary. All item codes of its type are taken in ascending code order and joined
            // with commas, so codes 01, 02 and 03 give "01,02,03".
            if (string.IsNullOrEmpty(obj.GROUP_VALS))
            {
                if (obj.GROUP_FIELDID > 0)
                { 
                    if (fieldObj != null)
                    {
                        if (fieldObj.DICTYPEID > 0)
                        {
                            //如果为项目分组时，直接返回项目值
                            List<Sz_dic> objDicList = _Qy_Dbcontext.Sz_dic.FetchList("select * from Sz_dic where typeid=" + fieldObj.DICTYPEID + " order by code asc");
                            obj.GROUP_VALS = string.Empty;
                            foreach (Sz_dic objDic in objDicList)
                            {
                                if (!string.IsNullOrEmpty(obj.GROUP_VALS))
                                {
                                    obj.GROUP_VALS += ",";
                                }
                                obj.GROUP_VALS += objDic.CODE;
                            }
                        }
                    }
                }
            }

            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "MLYSJB");
            if (reportElementObj != null)
            {
                if (!string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
                {
                    obj.FROM_TABLEID = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
                }
            }
            // The relation table id is read the same way as the source table id: converted only
            // when its text is non-empty.
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "MDDDGXB");
            if (reportElementObj != null)
            {
                if (!string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
                {
                    obj.RELATION_TABLEID = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
                }
            }
            // The grouping mode is read only when the group field has TYPE 4, the value the import
            // treats as a date field. For any other field it stays at the default.
            if (fieldObj != null && fieldObj.TYPE == 4)
            {
                reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "MFZFS");
                if (reportElementObj != null)
                {
                    if (!string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
                    {
                        obj.GROUP_TYPE = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
                    }
                }
            }

            return obj;
        }

        #endregion

        #endregion

        #region 扩展处理小计SUM_ELEM

        #region Fetch_SUM_ELEM_List

        /// <summary>
        /// 列表
        /// </summary>
        public List<SUM_ELEM> Fetch_SUM_ELEM_List(int rptid)
        {
            // Loads the TYPE 13 structures of the report. Each structure's PID is passed along, so
            // every SUM_ELEM records its parent structure.
            List<SUM_ELEM> objList = new List<SUM_ELEM>();

            List<Rpt_reportstructure> structureList = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 13 });
            foreach (var structureObj in structureList)
            {
                SUM_ELEM obj = Fetch_SUM_ELEM(Dornelor.ConvertExt.ToInt(structureObj.ID), Dornelor.ConvertExt.ToInt(structureObj.PID));
                objList.Add(obj);
            }
            return objList;
        }

        #endregion

        #region Fetch_SUM_ELEM

        /// <summary>
        /// 单个
        /// </summary>
        public SUM_ELEM Fetch_SUM_ELEM(int structureid, int p_structureid)
        {
            // TYPE and FIELDID are converted with Convert.ToInt32 only when their element text is
            // non-empty. Otherwise they keep their defaults.
            SUM_ELEM obj = new SUM_ELEM();
            obj.ID = structureid;
            obj.PID = p_structureid;
            List<Rpt_reportelement> elementList = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = structureid });
            Rpt_reportelement reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "OHZFS");
            if (reportElementObj != null
                && !string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
            {
                obj.TYPE = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
            }

            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "OHZZD");
            if (reportElementObj != null
                && !string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
            {
                obj.FIELDID = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
            }

            return obj;
        }

        #endregion

        #endregion

        #region 扩展处理公式CALCU_TITLE

        #region Fetch_CALCU_TITLE_List

        /// <summary>
        /// 列表
        /// </summary>
        public List<CALCU_TITLE> Fetch_CALCU_TITLE_List(int rptid)
        {
            // Loads the TYPE 3 structures of the report and builds one CALCU_TITLE per structure.
            List<CALCU_TITLE> objList = new List<CALCU_TITLE>();

            List<Rpt_reportstructure> structureList = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 3 });
            foreach (var structureObj in structureList)
            {
                CALCU_TITLE obj = Fetch_CALCU_TITLE(Dornelor.ConvertExt.ToInt(structureObj.ID));
                objList.Add(obj);
            }
            return objList;
        }

        #endregion

        #region Fetch_CALCU_TITLE

        /// <summary>
        /// 单个
        /// </summary>
        public CALCU_TITLE Fetch_CALCU_TITLE(int structureid)
        {
            // NAME is copied even when empty. TYPE and SORT are parsed as integers, and EXP is
            // kept as text, each only when its element text is non-empty.
            CALCU_TITLE obj = new CALCU_TITLE();
            obj.ID = structureid;
            List<Rpt_reportelement> elementList = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = structureid });
            Rpt_reportelement reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "CBTMC");
            if (reportElementObj != null)
            {
                obj.NAME = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "CJSFS");
            if (reportElementObj != null
                && !string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
            {
                obj.TYPE = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
            }

            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "CJSEXP");
            if (reportElementObj != null
                && !string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
            {
                obj.EXP = reportElementObj.ELEMENTVALUE;
            }
            reportElementObj = elementList.FirstOrDefault(p => p.ELEMENTNAME == "CSORT");
            if (reportElementObj != null
                && !string.IsNullOrEmpty(reportElementObj.ELEMENTVALUE))
            {
                obj.SORT = Convert.ToInt32(reportElementObj.ELEMENTVALUE);
            }

            return obj;
        }

        #endregion

        #endregion
    }
}
