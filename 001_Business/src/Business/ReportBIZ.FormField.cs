/*
 * Builds the JSON description of a custom report's input form and writes it to the HTTP response.
 * FetchFormFieldList checks the caller's permission on the report and, when a record ID is given,
 * checks view rights and loads that row. It then reads the report's structure rows in three
 * groups: tab pages (TYPE 7), pop-up lists (TYPE 9) and form fields (TYPE 6). Each field gets its
 * current value and its dictionary or attachment keys. FetchTableByRPTID maps a report ID to its
 * data table and is used both here and for the parent-record prefill, while AddFormHND wraps
 * AddForm the same way the form loader wraps its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Fdb;
using Model;
using Dornelor;
using System.Web;

namespace Business
{
    public partial class ReportBIZ
    {

        /// <summary>
        /// 获取自定义报表项
        /// </summary>
        /// <param name="context"></param>
        public void FetchFormFieldList(HttpContext context)
        {
            string id = context.Request["ID"];
            string rptid = context.Request["RPTID"];
            int rptid_int ;
            int nav_reportid = 0; //当前对象关联的导航报表
            bool isshow_sendcompany = false;
            // Without RPTID the method returns before anything is written, so the client gets an
            // empty response rather than JSON. A non-numeric RPTID makes Convert.ToInt32 throw
            // outside the try block, so no JSON is written then either.
            if (string.IsNullOrEmpty(rptid))
            {
                return;
            }
            else
            {
                rptid_int = Convert.ToInt32(rptid);
            }
            Result<FormField> o = new Result<FormField>();
            o.Data = new List<FormField>();
            try
            {
                // Stays at 1 when no ID is given and becomes 2 when an existing record is opened.
                int action_type = 1;
                Result<Model.Org_resource> r = _OrgBIZ.ResourceIsPermit(context);
                if (!r.Success)
                {
                    //当前用户对此资源不具备访问权限
                    o.Success = false;
                    o.ErrorString = "    无权！";
                    HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(o));
                    return;
                }
                if (!string.IsNullOrEmpty(id))
                {
                    action_type = 2; //这个是编辑界面
                }
                // A permission row matches when its ACTIONTYPE equals action_type or action_type +
                // 2. With no ID (action_type 1), ACTIONTYPE 1 or 3 is accepted; with an ID
                // (action_type 2), ACTIONTYPE 2 or 4 is accepted. Every other value, such as 5 or
                // 6, is rejected here.
                if (r.Data.Count(p => p.REPORTID == rptid_int && p.RESOURCETYPE == 4 && (p.ACTIONTYPE - action_type == 0 || p.ACTIONTYPE - action_type == 2)) == 0)
                {
                    //当前用户对此资源不具备访问权限
                    o.Success = false;
                    o.ErrorString = "    无权！";
                    HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(o));
                    return;
                }
                // The navigation report ID comes from the permission result's Reserve3. It is used
                // both for the send-company check and for finding the workflow.
                nav_reportid = ConvertExt.ToInt(r.Reserve3);

                // Obj4 is true only when the user has a type-4 permission with ACTIONTYPE 5 or 6
                // on the navigation report rather than on the form's own report.
                if (r.Data.Count(p => p.RESOURCETYPE == 4 && (p.ACTIONTYPE == 5 || p.ACTIONTYPE == 6) && p.REPORTID == nav_reportid) > 0)
                {
                    isshow_sendcompany = true;
                }



                Tbl_table table = FetchTableByRPTID(rptid_int);
                // A report with no resolvable table also ends the request without writing a
                // response.
                if (table == null)
                {
                    return;
                }
                DataRow dr = null;

                #region 获取数据记录
                if (!string.IsNullOrEmpty(id))
                {

                    object adduserid = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select adduserid from " + table.CODE + " where id=" + Convert.ToInt32(id));
                    // The view check runs only when the record has a non-empty adduserid. The
                    // creator always passes, because both IDs are compared as integer strings.
                    if (adduserid != null && !string.IsNullOrEmpty(adduserid.ToString()))
                    {

                        if (adduserid.ToString() != SessionBIZ.FetchCurrUser().ID.ToInt().ToString())
                        {
                            // When the navigation report has no workflow, or the record has no
                            // workflow entry, the non-creator is allowed through.
                            Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(new Model.Fw_flow() { REPORTID = nav_reportid });
                            if (flow != null)
                            {
                                Fw_flowcurrent flowcurrent = _Qy_Dbcontext.Fw_flowcurrent.Fetch(new Model.Fw_flowcurrent() { FLOWID = flow.ID.ToInt(), BIZID = Convert.ToInt32(id) });
                                if (flowcurrent != null)
                                {
                                    // The database function IS_VIEWABLE receives the user ID, role
                                    // IDs, the creator, the workflow ID, the next step number and
                                    // the business status. A null BIZSTATUS is sent as 1. Only a
                                    // result of -1 denies access; any other value, or no value,
                                    // lets the request continue.
                                    object obj = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select IS_VIEWABLE(" + SessionBIZ.FetchCurrUser().ID.ToInt() + ",'" + SessionBIZ.FetchCurrUser().ROLEIDS + "'," + adduserid + "," + flow.ID.ToInt() + "," + flowcurrent.NEXTSN + "," + (flowcurrent.BIZSTATUS ?? 1) + ")");
                                    if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                                    {
                                        int is_viewable = Convert.ToInt32(obj);
                                        if (is_viewable == -1)
                                        {
                                            //当前用户对此资源不具备访问权限
                                            o.Success = false;
                                            o.ErrorString = "    无权！";
                                            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(o));
                                            return;
                                        }
                                    }

                                }
                            }


                        }
                    }

                    DataTable dt = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataTable("select * from " + table.CODE + " where ID=" + Convert.ToInt32(id));
                    // An ID that matches no row leaves dr null, and the form is then built as if
                    // it were a new record.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        dr = dt.Rows[0];
                    }
                }
                #endregion

                #region 获取表单分组列表
                List<Tabpage> tablist = new List<Tabpage>();
                // Tab pages are the report structures of TYPE 7. A structure is skipped unless its
                // IBQYMC element has a value, which becomes the tab name.
                List<Rpt_reportstructure> tabstructurelist = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid_int, TYPE = 7 });
                foreach (var item in tabstructurelist)
                {
                    List<Rpt_reportelement> elementlist = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = item.ID.ToInt() });
                    Rpt_reportelement element = elementlist.FirstOrDefault(p => p.ELEMENTNAME == "IBQYMC" );
                    if (element == null || string.IsNullOrEmpty(element.ELEMENTVALUE))
                    {
                        continue;
                    }
                    Tabpage tab = new Tabpage();
                    tab.ID = item.ID.ToInt();
                    tab.NAME = element.ELEMENTVALUE;
                    element = elementlist.FirstOrDefault(p => p.ELEMENTNAME == "ISORT");
                    if (element != null && !string.IsNullOrEmpty(element.ELEMENTVALUE))
                    {
                        tab.SORT = Convert.ToInt32(element.ELEMENTVALUE);
                    }
                    tablist.Add(tab);
                }
                // Tabs with no ISORT keep their default SORT. OrderBy is stable, so tied tabs stay
                // in database order. This order decides which tab is first, and the first tab is
                // the fallback for fields without a group.
                tablist = tablist.OrderBy(p => p.SORT).ToList();
                o.Obj = tablist;
                #endregion

                #region 获取自定义弹出层的列表
                List<FromList> FromListlist = new List<FromList>();
                // Pop-up lists are TYPE 9 structures: JCLBXZ gives the report ID to open and the
                // optional JSZBQY gives the tab to place it on. A non-numeric value in either one
                // throws and fails the whole request.
                List<Rpt_reportstructure> structurelist = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid_int, TYPE = 9 });
                foreach (var item in structurelist)
                {
                    List<Rpt_reportelement> elementlist = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = item.ID.ToInt() });
                    Rpt_reportelement element = elementlist.FirstOrDefault(p => p.ELEMENTNAME == "JCLBXZ");
                    if (element == null || string.IsNullOrEmpty(element.ELEMENTVALUE))
                    {
                        continue;
                    }
                    FromList fromlist = new FromList();
                    fromlist.RPTID = Convert.ToInt32(element.ELEMENTVALUE);
                    element = elementlist.FirstOrDefault(p => p.ELEMENTNAME == "JSZBQY");
                    if (element != null && !string.IsNullOrEmpty(element.ELEMENTVALUE))
                    {
                        fromlist.TABPAGEID = Convert.ToInt32(element.ELEMENTVALUE);
                    }
                    FromListlist.Add(fromlist);
                }
                o.Obj2 = FromListlist;
                #endregion


                // Form fields are TYPE 6 structures. A field is skipped if its HBDZD element is
                // empty, names no Tbl_field, or if its HKJBXXS element gives no control type.
                structurelist = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid_int, TYPE = 6 });
                foreach (var item in structurelist)
                {
                    List<Rpt_reportelement> elementlist = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = item.ID.ToInt() });
                    Rpt_reportelement el_fieldID = elementlist.FirstOrDefault(p => p.ELEMENTNAME == "HBDZD");
                    if (el_fieldID == null || string.IsNullOrEmpty(el_fieldID.ELEMENTVALUE))
                    {
                        continue;
                    }
                    Tbl_field field = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(el_fieldID.ELEMENTVALUE));
                    if (field == null)
                    {
                        continue;
                    }
                    Rpt_reportelement el_controltype = elementlist.FirstOrDefault(p => p.ELEMENTNAME == "HKJBXXS");
                    if (el_controltype == null || string.IsNullOrEmpty(el_controltype.ELEMENTVALUE))
                    {
                        continue;
                    }

                    FormField ff = new FormField();
                    ff.FIELDCODE = field.CODE;
                    ff.FIELDNAME = field.NAME;
                    ff.CONTROLTYPE = Convert.ToInt32(el_controltype.ELEMENTVALUE);
                    ff.FTABLEID = field.FTABLEID.ToInt();
                    ff.REQUIRED = field.REQUIRED == 1;
                    ff.SORT = field.SORT.ToInt();

                    #region 取得值
                    // A missing column makes the DataRow indexer throw, which fails the whole
                    // request. A database NULL arrives as DBNull, whose ToString is empty, so it
                    // is handled like an empty value below.
                    if (dr != null && dr[field.CODE] != null)
                    {
                        ff.FIELDVALUE = dr[field.CODE].ToString();
                        // For control types 6 and 10 the stored value is a GUID that groups
                        // Ot_Affix rows. Each attachment becomes a key whose Name is
                        // "CURNAME#ORINAME", whose Code is the attachment ID and whose Type is the
                        // file extension of ORINAME, for example ".pdf".
                        if (ff.CONTROLTYPE == 6 || ff.CONTROLTYPE == 10)
                        {
                            ff.KEYS = new List<Key>();
                            if (!string.IsNullOrEmpty(ff.FIELDVALUE))
                            {
                                List<Ot_Affix> list = _Qy_Dbcontext.Ot_Affix.FetchList(new Ot_Affix() { AFFIXGUID = ff.FIELDVALUE });
                                if (ff.CONTROLTYPE == 10)
                                {
                                    //附件上传的需要倒序
                                    list = list.OrderByDescending(p => (p.ADDTIME).ToDateTime()).ToList();
                                }
                                foreach (var fj in list)
                                {
                                    Key key = new Key();
                                    key.Name = fj.CURNAME + "#" + fj.ORINAME;
                                    key.Code = fj.ID.ToInt().ToString();
                                    key.Type = System.IO.Path.GetExtension(fj.ORINAME);
                                    ff.KEYS.Add(key);
                                }
                            }
                            else
                            {
                                // An empty GUID is replaced by a fresh one so the client has a
                                // group to attach new files to. The same thing happens for new
                                // records further down.
                                ff.FIELDVALUE = Guid.NewGuid().ToString();
                            }

                        }
                        else if (ff.CONTROLTYPE == 7 && !string.IsNullOrEmpty(ff.FIELDVALUE))
                        {
                            //子窗体选择返回相应名称
                            Tbl_table ftable = _Qy_Dbcontext.Tbl_table.Fetch(ff.FTABLEID);
                            if (ftable != null)
                            {
                                List<Tbl_field> flist_ = _Qy_Dbcontext.Tbl_field.FetchList(new Tbl_field() { TABLEID = ff.FTABLEID });
                                // The display column of the referenced table is its first TYPE 3
                                // field, ordered by SORT and then by ID. The value becomes
                                // "name#id", for example "Main Office#12", or just "#" when no row
                                // has that ID. If the table or a TYPE 3 field is missing, the bare
                                // ID is left in place.
                                Tbl_field namefield = flist_.OrderBy(p => p.SORT.ToInt()).ThenBy(p => p.ID).FirstOrDefault(p => p.TYPE == 3);
                                if (namefield != null)
                                {
                                    object ob = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select " + namefield.CODE + " from " + ftable.CODE + " where id=" + ff.FIELDVALUE);
                                    if (ob != null)
                                    {
                                        ff.FIELDVALUE = ob.ToString() + "#" + ff.FIELDVALUE;
                                    }
                                    else
                                    {
                                        ff.FIELDVALUE = "#";
                                    }
                                }
                            }
                        }
                        else if (ff.CONTROLTYPE == 9 && !string.IsNullOrEmpty(ff.FIELDVALUE))
                        {
                            // The stored department ID is turned into "name#id" in the same way.
                            // An unknown department leaves the bare ID.
                            Model.Org_depart org_depart = _Qy_Dbcontext.Org_depart.Fetch(Convert.ToInt32(ff.FIELDVALUE));
                            if (org_depart != null)
                            {
                                ff.FIELDVALUE = org_depart.NAME + "#" + ff.FIELDVALUE;
                            }
                        }
                    }
                    else
                    {
                        if (ff.CONTROLTYPE == 6 || ff.CONTROLTYPE == 10)
                        {
                            ff.KEYS = new List<Key>();
                            ff.FIELDVALUE = Guid.NewGuid().ToString();
                        }
                        else if (ff.CONTROLTYPE == 7)
                        {
                            // On a new record, a type 7 field is filled in from the request's
                            // frptid and fid only when the field references a table and frptid
                            // resolves to that same table. That case is the form being opened from
                            // a parent record.
                            if (field.FTABLEID > 0)
                            {
                                string frptid = context.Request["frptid"];
                                string fid = context.Request["fid"];
                                if (!string.IsNullOrEmpty(frptid) && !string.IsNullOrEmpty(fid))
                                {
                                    Tbl_table ftable = FetchTableByRPTID(Convert.ToInt32(frptid));
                                    if (ftable != null)
                                    {
                                        if (ff.FTABLEID.ToInt().ToString() == ftable.ID.ToInt().ToString())
                                        {
                                            ff.FIELDVALUE = fid;
                                            List<Tbl_field> flist_ = _Qy_Dbcontext.Tbl_field.FetchList(new Tbl_field() { TABLEID = field.FTABLEID });
                                            // Unlike the existing-record case, the display column
                                            // here is simply the lowest-SORT field of the table,
                                            // whatever its TYPE.
                                            flist_ = flist_.OrderBy(p => p.SORT.ToInt()).ToList();
                                            if (flist_.Count > 0)
                                            {
                                                object ob = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select " + flist_[0].CODE + " from " + ftable.CODE + " where id=" + Convert.ToInt32(ff.FIELDVALUE));
                                                ff.FIELDVALUE = ob != null ? ob.ToString() + "#" + ff.FIELDVALUE : "#";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    // A dictionary-backed field gets a fresh KEYS list. This replaces any
                    // attachment keys built above when a field has both.
                    if (field.DICTYPEID > 0)
                    {
                        ff.DICTYPEID = field.DICTYPEID.ToInt();
                        ff.KEYS = new List<Key>();
                        List<Sz_dic> dicList = _Qy_Dbcontext.Sz_dic.FetchList(new Sz_dic() { TYPEID = field.DICTYPEID.ToInt() });
                        foreach (var item2 in dicList)
                        {
                            Key key = new Key();
                            key.Name = item2.NAME;
                            key.Code = item2.CODE;
                            // PCode is the parent entry's CODE. It is "" when the parent is not in
                            // the same dictionary type and "0" for top-level entries, so the
                            // client can build a tree.
                            if (item2.PID > 0)
                            {
                                Sz_dic dic = dicList.FirstOrDefault(p => p.ID == item2.PID.ToInt());
                                key.PCode = dic == null ? "" : dic.CODE;
                            }
                            else
                            {
                                key.PCode = "0";
                            }
                            ff.KEYS.Add(key);
                        }
                    }

                    //所在分组
                    Rpt_reportelement e_tab = elementlist.FirstOrDefault(p => p.ELEMENTNAME == "HSZBQY");
                    // A field without an HSZBQY group falls into the first tab after sorting. With
                    // no tabs, it keeps its default TABPAGEID.
                    if (e_tab != null && !string.IsNullOrEmpty(e_tab.ELEMENTVALUE))
                    {
                        ff.TABPAGEID = Convert.ToInt32(e_tab.ELEMENTVALUE);
                    }
                    else
                    {
                        if (tablist.Count > 0)
                        {
                            ff.TABPAGEID = tablist[0].ID;
                        }
                    }
                    Rpt_reportelement e_exp = elementlist.FirstOrDefault(p => p.ELEMENTNAME == "HGSEXP");
                    if (e_exp != null && !string.IsNullOrEmpty(e_exp.ELEMENTVALUE))
                    {
                        ff.EXP = e_exp.ELEMENTVALUE;
                    }
                    o.Data.Add(ff);
                }
                // Fields are ordered by the SORT of their Tbl_field, not by structure order.
                o.Data = o.Data.OrderBy(p => p.SORT).ToList();
                List<MountButton> mountbutton = Fetch_MountButton_List(rptid_int);
                o.Obj3 = mountbutton;
                o.Obj4 = isshow_sendcompany;
                o.Success = true;
                // The permission result's Reserve3, which is also the navigation report ID, is
                // echoed back to the client.
                o.Reserve3 = r.Reserve3;
            }
            catch (Exception ex)
            {
                o.Success = false;
                // The full exception text, including the stack trace, is returned in ErrorString.
                o.ErrorString = ex.ToString();
            }
            #region 写json
            // Dates inside the result are serialized in the "yyyy-MM-dd HH:mm:ss" format.
            string json = JsonHelper.SerializeObject(o, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(json);
            #endregion
        }

        /// <summary>
        /// 返回字段列表
        /// </summary>
        /// <param name="rptid"></param>
        /// <param name="elementname"></param>
        /// <returns></returns>
        public List<Tbl_field> FetchFieldListByRPTID(int rptid, string elementname)
        {
            // Gathers fields from every structure of the report, whatever its TYPE, by reading the
            // element named elementname as a Tbl_field ID. The same field ID appearing in two
            // structures is added twice. Structures with an empty element, or an ID that matches
            // no field, are skipped, and a non-numeric element value throws.
            List<Tbl_field> list = new List<Tbl_field>();
            List<Rpt_reportstructure> structurelist = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid });
            foreach (var item in structurelist)
            {
                List<Rpt_reportelement> elementlist = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = item.ID.ToInt() });
                Rpt_reportelement element = elementlist.FirstOrDefault(p => p.ELEMENTNAME == elementname);
                if (element != null && !string.IsNullOrEmpty(element.ELEMENTVALUE))
                {
                    Tbl_field field = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(element.ELEMENTVALUE));
                    if (field != null)
                    {
                        list.Add(field);
                    }
                }
            }
            // The result is ordered by the field's SORT, with a null SORT converted through ToInt.
            list = list.OrderBy(p => p.SORT.ToInt()).ToList();
            return list;
        }


        /// <summary>
        /// 获取报表的数据表
        /// </summary>
        /// <param name="rptid"></param>
        /// <returns></returns>
        public Tbl_table FetchTableByRPTID(int rptid)
        {
            // Report to table is a two-step lookup: the report row's TABLEID is fetched as a
            // Tbl_table. The result is null when the report does not exist; otherwise it is
            // whatever the table lookup returns for that TABLEID.
            Rpt_report rpt = _Qy_Dbcontext.Rpt_report.Fetch(rptid);
            if (rpt == null)
            {
                return null;
            }
            return _Qy_Dbcontext.Tbl_table.Fetch(rpt.TABLEID.ToInt());
        }


        public void AddFormHND(HttpContext context)
        {
            // AddForm does the actual insert. This handler only serializes its Result<int> without
            // the date format used by the form loader, and writes it to the response.
            Result<int> o = AddForm(context);

            #region 写json
            string json = JsonHelper.SerializeObject(o);
            HttpHelper.ResponseJsonWrite(json);
            #endregion
        }
    }
}
