/*
 * Resolves stored report element values into "ID#NAME" strings and deletes report structure nodes.
 * Each Set* method takes the first element in the caller's list whose ELEMENTNAME matches, looks
 * up the referenced record or records through _Qy_Dbcontext, and rewrites ELEMENTVALUE in place,
 * so the caller sees the result through the same list objects. The methods that convert the value
 * to an integer need it to still be a bare ID, because "5#Name" fails Convert.ToInt32.
 * SetTabPageKeyList turns tab-page structures into keys. DelReportElemHND runs DelReportElem and
 * writes its Result to the response as JSON.
 */
using Dornelor;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Business
{
    /// <summary>
    /// 报表业务            
    /// </summary>
    public partial class ReportBIZ

    {
        #region 报表模板 公共代码集

        //获取报表所有标签页名称及ID
        public List<Key> SetTabPageKeyList(int rptid)
        {
            List<Key> keyList = new List<Key>();
            // Only structures of this report with TYPE 7 are read, and each one is kept only if it
            // has an element named IBQYMC.
            List<Rpt_reportstructure> structureList = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 7 });
            foreach (Rpt_reportstructure structure in structureList)
            {
                // A structure without an IBQYMC element is skipped, so the returned list can be
                // shorter than structureList.
                Rpt_reportelement structurename = _Qy_Dbcontext.Rpt_reportelement.Fetch(new Rpt_reportelement { STRUCTUREID = structure.ID.ToInt(), ELEMENTNAME = "IBQYMC" });
                if (structurename != null)
                {
                    Key key = new Key();
                    key.Type = "BQY";
                    key.Name = structurename.ELEMENTVALUE;
                    // Code carries the structure ID as text, and Name carries the IBQYMC value,
                    // which is the tab title.
                    key.Code = structure.ID.ToInt().ToString();
                    keyList.Add(key);
                }
            }
            return keyList;
        }

        
        /// <summary>
        /// 报表字典功能元素 格式为 ID#NAME
        /// </summary>
        /// <param name="rpt_reportelement_list">报表功能元素集</param>
        /// <param name="dictypeid">字典类型ID</param>
        /// <param name="fieldname">字段名称</param>
        public void SetReportDicElement(List<Rpt_reportelement> rpt_reportelement_list, int dictypeid, string fieldname)
        {

            Rpt_reportelement rpt_reportelement = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == fieldname);

            if (rpt_reportelement != null)
            {
                if (!string.IsNullOrEmpty(rpt_reportelement.ELEMENTVALUE))
                {
                    // ELEMENTVALUE holds dictionary codes separated by commas, and each code is
                    // matched within the dictionary type dictypeid.
                    string[] vsArray = rpt_reportelement.ELEMENTVALUE.Split(',');

                    string allBZName = "";
                    foreach (string bz in vsArray)
                    {
                        Sz_dic bzdic = _Qy_Dbcontext.Sz_dic.Fetch(new Sz_dic() { TYPEID = dictypeid, CODE = bz });
                        // Codes with no dictionary row are dropped from the names but stay in the
                        // ID part. For example, "01,02,99" with no row for 99 becomes
                        // "01,02,99#NameA,NameB".
                        if (bzdic != null)
                        {
                            if (!string.IsNullOrEmpty(allBZName))
                            {
                                allBZName += ",";
                            }
                            allBZName += bzdic.NAME;
                        }
                    }
                    // If no code matched, the value ends with a bare "#", for example "01,02#".
                    rpt_reportelement.ELEMENTVALUE = rpt_reportelement.ELEMENTVALUE + "#" + allBZName;
                }
            }
        }
        /// <summary>
        /// 报表组织机构功能元素    格式为 ID#NAME
        /// </summary>
        /// <param name="rpt_reportelement_list">报表功能元素集</param>
        /// <param name="fieldname">字段名称</param>
        public void SetReportOrgElement(List<Rpt_reportelement> rpt_reportelement_list, string fieldname)
        {

            Rpt_reportelement rpt_reportelement = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == fieldname);
            if (rpt_reportelement != null)
            {
                if (!string.IsNullOrEmpty(rpt_reportelement.ELEMENTVALUE))
                {
                    // Each comma-separated piece must be an integer. An empty piece, as in "3,,4",
                    // makes Convert.ToInt32 throw, and nothing here catches it.
                    string[] vsArray = rpt_reportelement.ELEMENTVALUE.Split(',');

                    string alldepName = "";
                    foreach (string id in vsArray)
                    {
                        // Departments are fetched one at a time by ID. Missing ones add no name,
                        // and the remaining names are joined with commas.
                        Org_depart orgdepartment = _Qy_Dbcontext.Org_depart.Fetch(Convert.ToInt32(id));

                        if (orgdepartment != null)
                        {
                            if (!string.IsNullOrEmpty(alldepName))
                            {
                                alldepName += ",";
                            }
                            alldepName += orgdepartment.NAME;
                        }
                    }
                    rpt_reportelement.ELEMENTVALUE = rpt_reportelement.ELEMENTVALUE + "#" + alldepName;
                }
            }

        }

        /// <summary>
        /// 报表表功能元素  格式为 ID#NAME 表未选择则选择报表默认表
        /// </summary>
        /// <param name="rpt_reportelement_list">报表功能元素集</param>
        /// <param name="tablename">字段名称</param>
        public Tbl_table SetReportTableElement(List<Rpt_reportelement> rpt_reportelement_list, string tablename, int rptid = 0)
        {
            Rpt_reportelement rpt_reportelement = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == tablename);
            if (rpt_reportelement != null)
            {
                if (!string.IsNullOrEmpty(rpt_reportelement.ELEMENTVALUE))
                {
                    // A stored value is taken as a table ID. If no table has that ID, the method
                    // returns null and the value stays unchanged.
                    Tbl_table tab = _Qy_Dbcontext.Tbl_table.Fetch(Convert.ToInt32(rpt_reportelement.ELEMENTVALUE));

                    if (tab != null)
                    {
                        rpt_reportelement.ELEMENTVALUE = rpt_reportelement.ELEMENTVALUE + "#" + tab.NAME;
                        return tab;
                    }
                }
                else
                {
                    // With no stored value, the table comes from FetchTableByRPTID. rptid defaults
                    // to 0 when the caller omits it.
                    Tbl_table table = FetchTableByRPTID(rptid);
                    if (table != null)
                    {
                        // This branch replaces the empty value with the fallback table's ID and
                        // name, so the element ends up pointing at that table.
                        rpt_reportelement.ELEMENTVALUE = table.ID + "#" + table.NAME;
                        return table;
                    }
                }
            }
            // Null here covers three cases: no matching element, no table found for a stored ID,
            // and no fallback table.
            return null;
        }

        /// <summary>
        /// 报表字段功能元素  格式为 ID#NAME
        /// </summary>
        /// <param name="rpt_reportelement_list">报表功能元素集</param>
        /// <param name="fieldname">字段名称</param>
        public Tbl_field SetReportFieldElement(List<Rpt_reportelement> rpt_reportelement_list, string fieldname)
        {
            Rpt_reportelement rpt_reportelement = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == fieldname);
            if (rpt_reportelement != null)
            {
                if (!string.IsNullOrEmpty(rpt_reportelement.ELEMENTVALUE))
                {
                    // The returned field is also the record whose NAME was appended. Null means
                    // the element was missing, had an empty value, or named no existing field.
                    Tbl_field field = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(rpt_reportelement.ELEMENTVALUE));
                    if (field != null)
                    {
                        rpt_reportelement.ELEMENTVALUE = rpt_reportelement.ELEMENTVALUE + "#" + field.NAME;
                        return field;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 报表字典类型功能元素  格式为 ID#NAME
        /// </summary>
        /// <param name="rpt_reportelement_list">报表功能元素集</param>
        /// <param name="dictypeName">字典类型名称</param>
        public void SetReportDictypeElement(List<Rpt_reportelement> rpt_reportelement_list, string dictypeName)
        {
            Rpt_reportelement rpt_reportelement = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == dictypeName);
            if (rpt_reportelement != null)
            {

                if (!string.IsNullOrEmpty(rpt_reportelement.ELEMENTVALUE))
                {
                    // The dictionary type is looked up with a filter object whose ID is set, not
                    // by a plain key, and the method returns nothing either way.
                    Sz_dictype dictype = _Qy_Dbcontext.Sz_dictype.Fetch(new Sz_dictype() { ID = Convert.ToInt32(rpt_reportelement.ELEMENTVALUE) });
                    if (dictype != null)
                    {
                        rpt_reportelement.ELEMENTVALUE = rpt_reportelement.ELEMENTVALUE + "#" + dictype.NAME;
                    }
                }
            }
        }
        /// <summary>   
        /// 报表依赖报表功能元素  格式为 ID#NAME
        /// </summary>
        /// <param name="rpt_reportelement_list">报表功能元素集</param>
        /// <param name="fieldname">字段名称</param>
        public void SetReportFromListElement(List<Rpt_reportelement> rpt_reportelement_list, string fieldname)
        {
            Rpt_reportelement rpt_reportelement = rpt_reportelement_list.FirstOrDefault(p => p.ELEMENTNAME == fieldname);

            if (rpt_reportelement != null)
            {
                if (!string.IsNullOrEmpty(rpt_reportelement.ELEMENTVALUE))
                {
                    // ELEMENTVALUE is read as a report ID, and the referenced report's NAME is
                    // appended. The value is left as it is when no report has that ID.
                    Rpt_report rptreport = _Qy_Dbcontext.Rpt_report.Fetch(Convert.ToInt32(rpt_reportelement.ELEMENTVALUE));

                    if (rptreport != null)
                    {
                        rpt_reportelement.ELEMENTVALUE = rpt_reportelement.ELEMENTVALUE + "#" + rptreport.NAME;
                    }
                }
            }
        }

        #endregion


        #region 报表元素    handler  

        //删除报表元素handler
        public void DelReportElemHND(HttpContext context)
        {
            // Every outcome, including a caught exception, comes back as a Result, so the client
            // always gets a JSON body.
            Result result = DelReportElem(context);
            string jsonstr = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(jsonstr);
        }

        //删除报表元素
        public Result DelReportElem(HttpContext context)
        {
            Result result = new Result();
            try
            {
                // The structure ID comes from the request's ID value. A missing or empty value
                // fails before any database access.
                string idS = context.Request["ID"];
                if (string.IsNullOrEmpty(idS))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idS);

                Rpt_reportstructure structure = _Qy_Dbcontext.Rpt_reportstructure.Fetch(id);
                if (structure == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                // A structure owned by another user gets the same "not found" reply as a missing
                // one, so the reply does not show that the ID exists.
                if (structure.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                // The structure row is deleted first, and its elements are removed only if that
                // succeeds. If the element delete then fails, the structure is already gone and
                // the failure is reported.
                ExecuteResult execute = _Qy_Dbcontext.Rpt_reportstructure.Delete(id);

                if (execute.Success)
                {
                    execute = _Qy_Dbcontext.Rpt_reportelement.ExecuteSQLWithResult("delete from Rpt_reportelement where STRUCTUREID=" + id);
                }
                // The Result reflects whichever step ran last: the structure delete if it failed,
                // or otherwise the element delete.
                result.Success = execute.Success;
                result.ErrorString = execute.ResultString;
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                // The full exception text, including the stack trace, is returned to the caller as
                // ErrorString.
                result.ErrorString = ex.ToString();
                return result;
            }
        }
        #endregion
    }
}
