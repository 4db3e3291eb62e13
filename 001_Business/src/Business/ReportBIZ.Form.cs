/*
 * Saves one form record for a report and describes a report's query items and display columns, all
 * on top of the report's structure and element rows. AddForm reads the request, checks permission
 * and record ownership, and collects the submitted field values into one NHashtable. That same
 * hashtable then goes through stored-procedure and plugin extension stages before the insert or
 * update, between them, and after them. Each extension receives a JSON copy of the values plus the
 * record ID, and the first failing extension ends the whole save. The two FetchXxxFieldList pairs
 * read an RPTID from the request, build lists of QueryField or ColField from the report's
 * elements, and write the result to the response as JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using Model;
using System.Web;
using Dornelor;
using System.IO;

namespace Business
{
    public partial class ReportBIZ
    {
        #region FormInfo表单

        /// <summary>
        /// 增加表单数据
        /// </summary>
        /// <param name="context">请求上下文，ID > -1 时修改数据，否则添加数据</param>
        /// <returns></returns>
        public Result<int> AddForm(HttpContext context)
        {
            // er keeps its initial state until Insert or Update runs; its Success decides both the
            // final result and whether the trigger 6 stage runs.
            ExecuteResult er = new ExecuteResult();
            Result<int> r = new Result<int>();
            List<KeyValue> list = new List<KeyValue>();
            try
            {
                // A missing ID keeps id at -1, which means a new record; RPTID is required.
                String ids = context.Request["ID"];
                int id = -1;
                String rptidstr = context.Request["RPTID"];
                int rptid = -1;
                int _ver = 0;
                // RPTID is checked before any parsing, so a request without it fails without a
                // permission lookup.
                if (string.IsNullOrEmpty(rptidstr))
                {
                    r.Success = false;
                    r.ErrorString = "参数不全！";
                    return r;
                }
                if (!string.IsNullOrEmpty(ids))
                {
                    // Convert.ToInt32 throws on non-numeric text; the outer catch turns that into
                    // a failed result with the exception text.
                    id = Convert.ToInt32(ids);
                }
                rptid = Convert.ToInt32(rptidstr);
                // action_type is 1 for adding and 2 for editing; it is matched against ACTIONTYPE
                // of the resources the user is permitted.
                int action_type = 1;
                 Result<Org_resource> rlist = _OrgBIZ.ResourceIsPermit(context);
                if (!rlist.Success)
                {
                    r.Success = false;
                    r.ErrorString = "    无权！";
                    return r;
                }
                
                
                // Any id above -1 counts as an edit for the permission check, so id 0 needs action
                // type 2 here but still takes the insert branch below, which tests id <= 0.
                if (id > -1)
                {
                    action_type = 2;
                }

                // At least one permitted resource must match report, RESOURCETYPE 4 and the
                // action; for example, editing a record of report 12 needs a row with REPORTID 12,
                // RESOURCETYPE 4 and ACTIONTYPE 2.
                if ((from p in rlist.Data where p.REPORTID==rptid && p.RESOURCETYPE==4 && p.ACTIONTYPE==action_type select p).Count()==0)
                {
                    r.Success = false;
                    r.ErrorString = "    无权！";
                    return r;
                }
                // tbl.CODE is used as the table name in every later query and in Insert and
                // Update.
                Tbl_table tbl = FetchTableByRPTID(rptid);
                if (tbl == null)
                {
                    r.Success = false;
                    r.ErrorString = "无tblid！";
                    return r;
                }
                if (id > -1)
                {
                    //判断当前记录是不是当前用户添加的，是的话往下走，不是的话就退出
                    Object xg = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select adduserid from " + tbl.CODE + " where id=" + id);
                    // Only the user who added the record may edit it; the IDs are compared as
                    // integer text. When adduserid is null or empty, no owner check happens and
                    // the edit goes on.
                    if (xg != null && !string.IsNullOrEmpty(xg.ToString()))
                    {
                        String useridtemp = xg.ToString();
                        if (useridtemp != SessionBIZ.FetchCurrUser().ID.ToInt().ToString())
                        {
                            r.Success = false;
                            r.ErrorString = "    无权！";
                            return r;
                        }
                    }
                    // The stored ver is read so the update can write ver + 1; with no ver value
                    // _ver stays 0 and the update writes 1.
                    Object ver = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select ver from " + tbl.CODE + " where id=" + id);
                    if (ver != null && !string.IsNullOrEmpty(ver.ToString()))
                    {
                        _ver = ver.ToInt();
                    }
                }
                // Only fields returned for the "HBDZD" element are read from the request; any
                // other posted value is ignored.
                List<Tbl_field> fieldlist = FetchFieldListByRPTID(rptid, "HBDZD");
                NHashtable nhst = new NHashtable();
               
                // A field enters nhst only when its request value is non-empty, so the hashtable
                // passed to Insert or Update holds only submitted fields plus the system columns
                // added later.
                foreach (Tbl_field p in fieldlist)
                {
                    string code = context.Request[p.CODE];
                    // TYPE 3 values are URL-decoded before the emptiness test.
                    if (p.TYPE == 3)
                    {
                        code = System.Web.HttpUtility.UrlDecode(code);
                    }
                    if (!string.IsNullOrEmpty(code))
                    {
                        // TYPE 4 values are converted with Convert.ToDateTime; text that cannot be
                        // parsed throws and the whole save fails through the outer catch.
                        if (p.TYPE == 4)
                        {
                            nhst.Add(p.CODE, Convert.ToDateTime(code));
                        }
                        else
                        {
                            nhst.Add(p.CODE, code);
                        }
                    }
                }
                #region "执行录入前扩展"
                // Extensions are loaded once and filtered by TRIGGER: 5 before any save, 1 before
                // insert, 2 after insert, 3 before update, 4 after update, 6 after either save. In
                // each stage procedures run before plugins.
                List<ExtendPro> eplist = Fetch_ExtendPro_List(rptid);
                //录入前扩展
                List<ExtendPro> Before_Save_ExtendPro_List = eplist.Where(p => p.TRIGGER == 5).ToList();
                // r is overwritten by each stage; a failing stage's result is returned at once, so
                // later stages and the save itself are skipped.
                r = RunExtendPro(Before_Save_ExtendPro_List, id, nhst);
                if (!r.Success)
                {
                    return r;
                }

                List<ExtendPlugin> eplist2 = Fetch_ExtendPlugin_List(rptid);
                List<ExtendPlugin> Before_Insert_ExtendPlugin_List = eplist2.Where(p => p.TRIGGER == 5).ToList();
                r = RunExtendPlugin(Before_Insert_ExtendPlugin_List, id, nhst);
                if (!r.Success)
                {
                    return r;
                }
                #endregion

                // The insert branch handles both -1 and 0.
                if (id <= 0)
                {
                    //插入前
                    List<ExtendPro> Befor_Insert_ExtendPro_List = eplist.Where(p => p.TRIGGER == 1).ToList();
                    r = RunExtendPro(Befor_Insert_ExtendPro_List, id, nhst);
                    if (!r.Success)
                    {
                        return r;
                    }
                    //插入前插件
                    List<ExtendPlugin> Befor_Insert_ExtendPlugin_List = eplist2.Where(p => p.TRIGGER == 1).ToList();
                    r = RunExtendPlugin(Befor_Insert_ExtendPlugin_List, id, nhst);
                    if(!r.Success)
                    {
                        return r;
                    }
                    // GUID, user, time and VER 1 are added only after the before-insert hooks, so
                    // those hooks do not see these columns, while the after-insert hooks do.
                    nhst.Add("GUID", Guid.NewGuid().ToString());
                    nhst.Add("ADDUSERID", SessionBIZ.FetchCurrUser().ID.ToInt());
                    nhst.Add("ADDTIME", DateTime.Now);
                    nhst.Add("EDITUSERID", SessionBIZ.FetchCurrUser().ID.ToInt());
                    nhst.Add("EDITTIME", DateTime.Now);
                    nhst.Add("VER", 1);
                    // On success er.ID is the new row's id, and the after-insert hooks receive it
                    // as ID.
                    er = _Qy_Dbcontext.FetchBaseDbLogic().Insert(tbl.CODE, nhst);
                    // If the insert fails, the after-insert hooks are skipped and er's message
                    // becomes the result below.
                    if (er.Success)
                    {
                        id = er.ID;
                        //插入后
                        List<ExtendPro> After_Insert_ExtendPro_List = eplist.Where(p => p.TRIGGER == 2).ToList();
                        r = RunExtendPro(After_Insert_ExtendPro_List, id, nhst);
                        if (!r.Success)
                        {
                            return r;
                        }
                        //插入后插件
                        List<ExtendPlugin> After_Insert_ExtendPlugin_List = eplist2.Where(p => p.TRIGGER == 2).ToList();
                        r = RunExtendPlugin(After_Insert_ExtendPlugin_List, id, nhst);
                        if (!r.Success)
                        {
                            return r;
                        }
                    }
                }
                else
                {

                    //修改前
                    List<ExtendPro> Befor_Update_ExtendPro_List = eplist.Where(p => p.TRIGGER == 3).ToList();
                    r = RunExtendPro(Befor_Update_ExtendPro_List, id, nhst);
                    if (!r.Success)
                    {
                        return r;
                    }
                    //修改前插件
                    List<ExtendPlugin> Befor_Update_ExtendPlugin_List = eplist2.Where(p => p.TRIGGER == 3).ToList();
                    r = RunExtendPlugin(Befor_Update_ExtendPlugin_List, id, nhst);
                    if (!r.Success)
                    {
                        return r;
                    }
                    // The edit keeps ADDUSERID and ADDTIME as they are and only refreshes the edit
                    // columns.
                    nhst.Add("EDITUSERID", SessionBIZ.FetchCurrUser().ID.ToInt());
                    nhst.Add("EDITTIME", DateTime.Now);
                    // For example, a stored ver of 3 is written as 4.
                    nhst.Add("VER",_ver+1);
                    // The update targets only the row with this ID.
                    er = _Qy_Dbcontext.FetchBaseDbLogic().Update(tbl.CODE, nhst, " where ID=" + id);
                    if (er.Success)
                    {
                        //修改后
                        List<ExtendPro> After_Update_ExtendPro_List = eplist.Where(p => p.TRIGGER == 4).ToList();
                        r = RunExtendPro(After_Update_ExtendPro_List, id, nhst);
                        if (!r.Success)
                        {
                            return r;
                        }
                        //修改后插件
                        List<ExtendPlugin> after_Update_ExtendPlugin_List = eplist2.Where(p => p.TRIGGER == 4).ToList();
                        r = RunExtendPlugin(after_Update_ExtendPlugin_List, id, nhst);
                        if (!r.Success)
                        {
                            return r;
                        }
                    }
                }
                
                // The trigger 6 stage runs for both insert and update, but only after a successful
                // save.
                if (er.Success)
                {
                    #region "执行录入后扩展"
                    //最后过程
                    List<ExtendPro> Last_Insert_ExtendPro_List = eplist.Where(p => p.TRIGGER == 6).ToList();
                    r = RunExtendPro(Last_Insert_ExtendPro_List, id, nhst);
                    if (!r.Success)
                    {
                        return r;
                    }
                    //最后插件
                    List<ExtendPlugin> Last_Insert_ExtendPlugin_List = eplist2.Where(p => p.TRIGGER == 6).ToList();
                    r = RunExtendPlugin(Last_Insert_ExtendPlugin_List, id, nhst);
                    if (!r.Success)
                    {
                        return r;
                    }
                    #endregion

                }
                // Data carries the record id: the new id after an insert, or the edited id; after
                // a failed insert it stays at the requested value.
                r.Success = er.Success;
                r.ErrorString = er.ResultString;
                r.Data = new List<int>();
                r.Data.Add(id);
            }
            catch (Exception ex)
            {
                // Any exception, including parse and cast errors above, is returned as its full
                // text.
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            return r;
        }
        /// <summary>
        /// 运行扩展过程
        /// </summary>
        /// <param name="extendProList"></param>
        /// <param name="id"></param>
        /// <param name="nhst"></param>
        /// <returns></returns>
        Result<int> RunExtendPro(List<ExtendPro> extendProList,int id, NHashtable nhst)
        {
            // Returns success for an empty list; otherwise it stops at the first procedure that
            // fails.
            Result<int> r = new Result<int>();
            // A copy is built with ID added first, so procedures receive the record id together
            // with every collected value without changing nhst.
            NHashtable nhst2 = new NHashtable();
            nhst2.Add("ID", id);
            foreach (String key in nhst.Keys)
            {
                nhst2.Add(key, nhst[key]);
            }
            // Each procedure is called by NAME with two parameters: strin, the JSON of the copy,
            // and result, a 20-character output string.
            foreach (ExtendPro pro in extendProList)
            {
                MySqlParameter[] param ={
                                      new MySqlParameter("strin",MySqlDbType.MediumText),
                                      new MySqlParameter("result", MySqlDbType.VarChar,20)
                                  };
                // The same content is serialized again for each procedure, so every procedure in
                // the list sees identical input.
                param[0].Value = JsonHelper.SerializeObject(nhst2);
                param[0].Direction = ParameterDirection.Input;
                param[1].Value = "";
                param[1].Direction = ParameterDirection.Output;
                try
                {
                    int pr = _Qy_Dbcontext.FetchBaseDbLogic().RunProcedure(pro.NAME, param);
                    object msg = param[1].Value;
                    // A call fails when RunProcedure returns 0 or less, or when the output is
                    // non-empty. For example, a return of 1 with an empty result passes, and a
                    // return of 0 with an empty result fails with an empty ErrorString.
                    if (pr <= 0 || (msg != null && !string.IsNullOrEmpty(msg.ToString())))
                    {//有返回错误
                        r.Success = false;
                        r.ErrorString = msg == null ? string.Empty : msg.ToString();
                    }
                    else
                    {
                        r.Success = true;
                        
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is prefixed with the procedure name so the caller can
                    // tell which extension failed.
                    r.Success = false;
                    r.ErrorString = pro.NAME + "扩展过程执行失败！" + ex.ToString();
                }
                // A failure ends the loop, so later procedures in the stage are not called.
                if (!r.Success)
                {
                    return r;
                }
            }
            r.Success = true;
            r.ErrorString = "";
            return r;
        }
        /// <summary>
        /// 运行扩展插件
        /// </summary>
        /// <param name="extendPluginList"></param>
        /// <param name="id"></param>
        /// <param name="nhst"></param>
        /// <returns></returns>
        Result<int> RunExtendPlugin(List<ExtendPlugin> extendPluginList, int id, NHashtable nhst)
        {
            // Mirrors RunExtendPro: the same ID-plus-values copy is built, the plugins run in list
            // order, and the first failure is returned.
            Result<int> r = new Result<int>();
            NHashtable nhst2 = new NHashtable();
            nhst2.Add("ID", id);
            foreach (String key in nhst.Keys)
            {
                nhst2.Add(key, nhst[key]);
            }
            foreach (ExtendPlugin plugin in extendPluginList)
            {
                // The DLL path is mapped under ~/plugins/ through HttpContext.Current, so this
                // needs a current request.
                string dllname = HttpContext.Current.Server.MapPath("~/plugins/" + plugin.DLLNAME);
                string classname = plugin.NAME;
                try
                {
                    // The class is loaded by name from the DLL; if it does not implement
                    // IPlugin.IExtendPlugin, the cast throws and the catch below reports it.
                    Object obj = ReflectHelper.GetObjectFromDll(dllname, classname);
                    IPlugin.IExtendPlugin ep = (IPlugin.IExtendPlugin)obj;
                    String pars = JsonHelper.SerializeObject(nhst2);
                    // The plugin returns an error message; null or empty means success.
                    string msg=ep.Execute(pars);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        r.Success = false;
                        r.ErrorString = msg;
                        return r;
                    }
                }
                catch (Exception ex)
                {
                    r.Success = false;
                    // The message joins the DLL path and class name with no separator, followed by
                    // the exception text.
                    r.ErrorString = "插件【" +  dllname + classname +  "】调用异常 " + ex.ToString();
                    return r;
                }
            }
            r.Success = true;
            r.ErrorString = "";
            return r;
        }
        #endregion

        #region 查询项、统计项
        /// <summary>
        /// 查询项列表
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public void FetchQueryFieldList(HttpContext context)
        {
            // Without RPTID the method returns without writing anything to the response.
            String rptidstr = context.Request["RPTID"];
            if (string.IsNullOrEmpty(rptidstr))
            {
                return;
            }
            int rptid = Convert.ToInt32(rptidstr);
           
            
            Result<QueryField> r = FetchQueryFieldList(rptid);
            // Dates in the result are formatted as yyyy-MM-dd HH:mm:ss.
            String json = JsonHelper.SerializeObject(r, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(json);
        }
        /// <summary>
        /// 获取查询项列表
        /// </summary>
        /// <param name="rptid"></param>
        /// <returns></returns>
        Result<QueryField> FetchQueryFieldList(int rptid)
        {
            // Data starts as an empty list, so an early return still serializes a list.
            Result<QueryField> r = new Result<QueryField>();
            r.Data = new List<QueryField>();
            try
            {
                Tbl_table tbl = FetchTableByRPTID(rptid);
                if (tbl == null)
                {
                    r.ErrorString = "未找到表格";
                    return r;
                }
                // Structures of TYPE 4 are query items; each one's settings are elements looked up
                // by ELEMENTNAME.
                List<Rpt_reportstructure> list = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 4 });
                foreach (Rpt_reportstructure st in list)
                {
                    List<Rpt_reportelement> elelist = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = st.ID.ToInt() });
                    // A structure is skipped when "DBDZD" is missing or empty, when its field id
                    // finds no field, or when "DKJBXXS" is missing or empty.
                    Rpt_reportelement elefield = elelist.FirstOrDefault(p => p.ELEMENTNAME == "DBDZD");
                    if (elefield == null || string.IsNullOrEmpty(elefield.ELEMENTVALUE))
                    {
                        continue;
                    }
                    Tbl_field field = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(elefield.ELEMENTVALUE));
                    if (field == null)
                    {
                        continue;
                    }
                    Rpt_reportelement elecontroltype = elelist.FirstOrDefault(p => p.ELEMENTNAME == "DKJBXXS");
                    if (elecontroltype == null || string.IsNullOrEmpty(elecontroltype.ELEMENTVALUE))
                    {
                        continue;
                    }


                    QueryField q = new QueryField();
                    q.FIELDCODE = field.CODE;
                    q.FIELDNAME = field.NAME;
                    q.FTABLEID = field.FTABLEID.ToInt();
                    // CONTROLTYPE is parsed with Convert.ToInt32; non-numeric text throws and the
                    // whole list fails through the catch.
                    q.CONTROLTYPE = Convert.ToInt32(elecontroltype.ELEMENTVALUE);
                    q.SORT = field.SORT.ToInt();
                    // "DGSEXP" is optional; without it EXP is left unset.
                    Rpt_reportelement eleexp = elelist.FirstOrDefault(p => p.ELEMENTNAME == "DGSEXP");
                    if (eleexp != null && !string.IsNullOrEmpty(eleexp.ELEMENTVALUE))
                    {
                        q.EXP = eleexp.ELEMENTVALUE;
                    }
                
                    // For a dictionary field, every entry of the dictionary type becomes a key.
                    // PCode is the parent's CODE, "" when the parent is not in the list, and "0"
                    // for top-level entries.
                    if (field.DICTYPEID > 0)
                    {
                        q.DICTYPEID = field.DICTYPEID.ToInt();
                        q.KEYS = new List<Key>();
                        List<Sz_dic> itemlist = _Qy_Dbcontext.Sz_dic.FetchList(new Sz_dic() { TYPEID = field.DICTYPEID.ToInt() });
                        foreach (Sz_dic item in itemlist)
                        {
                            Key k = new Key();
                            k.Name = item.NAME;
                            k.Code = item.CODE;
                            if (item.PID > 0)
                            {
                                Sz_dic temp = itemlist.FirstOrDefault(p => p.ID == item.PID.ToInt());
                                k.PCode = temp == null ? "" : temp.CODE;
                            }
                            else
                            {
                                k.PCode = "0";
                            }


                            q.KEYS.Add(k);
                        }
                    }
                    else
                    {

                        // A TYPE 4 field without a dictionary gets one key per year present in the
                        // table's range. For example, data from 2019 to 2021 yields the keys 2019,
                        // 2020 and 2021.
                        if (field.TYPE == 4)
                        {
                            q.KEYS = new List<Key>();
                            Object min = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select min(year(" + field.CODE + ")) from " + tbl.CODE);
                            Object max = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select max(year(" + field.CODE + ")) from " + tbl.CODE);
                            // With an empty table the min query returns no value, its text is
                            // empty, and KEYS stays an empty list.
                            if (min != null && !string.IsNullOrEmpty(min.ToString()))
                            {
                                int _min = Convert.ToInt32(min);
                                int _max = Convert.ToInt32(max);
                                for (int i = _min; i <= _max; i++)
                                {
                                    Key k = new Key();
                                    k.Name = i.ToString();
                                    k.Code = i.ToString();
                                    k.PCode = "0";
                                    q.KEYS.Add(k);
                                }
                            }
                        }
                    }
                    r.Data.Add(q);
                }
                // OrderBy is stable, so items with equal SORT keep their structure order.
                r.Data = r.Data.OrderBy(p => p.SORT).ToList();
                r.Success = true;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            return r;
        }
        #endregion

        #region 展现表格
        /// <summary>
        /// 获取展现表格信息
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public void FetchColFieldList(HttpContext context)
        {
            // Without RPTID nothing is written; the call below passes no dataList, so attachment
            // columns get empty key lists.
            String rptidstr = context.Request["RPTID"];
            if (string.IsNullOrEmpty(rptidstr))
            {
                return;
            }
            int rptid = Convert.ToInt32(rptidstr);
            
            Result<ColField> r = FetchColFieldList(rptid);
            String json = JsonHelper.SerializeObject(r, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(json);
        }
        /// <summary>
        /// 获取展现表格信息
        /// </summary>
        /// <param name="rptid"></param>
        /// <param name="dataList"></param>
        /// <returns></returns>
        Result<ColField> FetchColFieldList(int rptid,ArrayList dataList=null)
        {
            // Same shape as the query-item builder, but for display columns: structures of TYPE 8,
            // with the field id in "KBDZD".
            Result<ColField> r = new Result<ColField>();
            r.Data = new List<ColField>();
            try
            {
                Tbl_table tbl = FetchTableByRPTID(rptid);
                if (tbl == null)
                {
                    r.ErrorString = "没找到表格";
                    return r;
                }

                List<Rpt_reportstructure> list = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid, TYPE = 8 });
                foreach (Rpt_reportstructure st in list)
                {
                    List<Rpt_reportelement> elelist = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = st.ID.ToInt() });
                    Rpt_reportelement elefield = elelist.FirstOrDefault(p => p.ELEMENTNAME == "KBDZD");
                    if (elefield == null || string.IsNullOrEmpty(elefield.ELEMENTVALUE))
                    {
                        continue;
                    }
                    Tbl_field field = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(elefield.ELEMENTVALUE));
                    if (field == null)
                    {
                        continue;
                    }
                    ColField q = new ColField();
                    q.FIELDID =field.ID.ToInt();
                    q.FIELDCODE = field.CODE;
                    q.FIELDNAME = field.NAME;
                    q.SORT = field.SORT.ToInt();
                    // "KZDKD" gives the column width; a value of zero or below becomes 100, and
                    // with no element MINWIDTH is left unset.
                    Rpt_reportelement ele = elelist.FirstOrDefault(p => p.ELEMENTNAME == "KZDKD");
                    if (ele != null && !string.IsNullOrEmpty(ele.ELEMENTVALUE))
                    {
                        q.MINWIDTH = ele.ELEMENTVALUE.ToInt();
                        if (q.MINWIDTH <= 0)
                        {
                            q.MINWIDTH = 100;
                        }
                    }
                    // "KGSEXP" is optional, as for query items.
                    Rpt_reportelement eleexp = elelist.FirstOrDefault(p => p.ELEMENTNAME == "KGSEXP");
                    if (eleexp != null && !string.IsNullOrEmpty(eleexp.ELEMENTVALUE))
                    {
                        q.EXP = eleexp.ELEMENTVALUE;
                    }
                    // TYPE 3 fields get dictionary keys (Name and Code only, no PCode) or, without
                    // a dictionary, possibly attachment keys.
                    if (field.TYPE == 3)
                    {
                        if (field.DICTYPEID > 0)
                        {
                            q.KEYS = new List<Key>();
                            List<Sz_dic> itemlist = _Qy_Dbcontext.Sz_dic.FetchList(new Sz_dic() { TYPEID = field.DICTYPEID.ToInt() });
                            foreach (Sz_dic item in itemlist)
                            {
                                Key k = new Key();
                                k.Name = item.NAME;
                                k.Code = item.CODE;
                              
                                q.KEYS.Add(k);
                            }
                        }
                        else
                        {
                            // The field's own element "HKJBXXS" from structure type 1 of its table
                            // decides the attachment case: values 6 and 10 mark attachment
                            // columns, and 10 sets ISONEIMG to 1.
                            Rpt_reportelement ele2 = FetchReportElement(field.TABLEID.ToInt(), 1, field.ID.ToInt(), "HKJBXXS");
                            if(ele2 != null && (ele2.ELEMENTVALUE=="6" || ele2.ELEMENTVALUE=="10"))
                            {
                                q.KEYS = new List<Key>();
                                if(ele2.ELEMENTVALUE=="10")
                                {
                                    q.ISONEIMG = 1;
                                }
                                else
                                {
                                    q.ISONEIMG = 0;
                                }
                                // Each row in dataList must be a Dictionary<string, Object> that
                                // contains the field's code, or the cast or the lookup throws. The
                                // row's value is the attachment GUID, and keys from all rows go
                                // into one list.
                                foreach (Dictionary<string, Object> pp in dataList ?? new ArrayList())
                                {
                                    String codetemp = pp[field.CODE].ToStringEx();
                                    if (!string.IsNullOrEmpty(codetemp))
                                    {//有数据
                                        List<Ot_Affix> affixlist = _Qy_Dbcontext.Ot_Affix.FetchList(new Ot_Affix() { AFFIXGUID = codetemp });
                                        // Attachments are taken newest first, so with ISONEIMG 1
                                        // only each row's latest attachment is added.
                                        affixlist = affixlist.OrderByDescending(p => p.ADDTIME.ToDateTime()).ToList();
                                        foreach (Ot_Affix item in affixlist)
                                        {
                                            Key k = new Key();
                                            // Name packs three file names separated by "#"; Type
                                            // is the extension without its dot, for example
                                            // "a.pdf" gives "pdf".
                                            k.Name = item.THUNAME + "#" + item.ORINAME + "#" + item.CURNAME;
                                            k.Code = item.AFFIXGUID;
                                            k.Type = Path.GetExtension(item.ORINAME).ToStringEx().Replace(".", String.Empty);
                                            q.KEYS.Add(k);
                                            if (q.ISONEIMG == 1)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                       
                    }
                    else 
                    {
            
                        // A field with ORGKEY 1 gets one key per Org_depart, with FULLNAME as Name
                        // and the numeric ID as text as Code.
                        if (field.ORGKEY == 1)
                        {//机构字段
                            q.KEYS = new List<Key>();
                         
                            List<Org_depart> list2 = _Qy_Dbcontext.Org_depart.FetchList();
                            foreach (Org_depart item in list2)
                            {
                                Key k = new Key();
                                k.Name = item.FULLNAME;
                                k.Code = item.ID.ToInt().ToString();
                               
                                q.KEYS.Add(k);
                            }
                        }
                    }
                    r.Data.Add(q);
                }
                // Columns are ordered by the field's SORT, not by structure order.
                r.Data = r.Data.OrderBy(p => p.SORT).ToList();
                r.Success = true;
            }
            catch (Exception ex)
            {
                r.Success = false;
                r.ErrorString = ex.ToString();
            }
            return r;
        }
        #endregion

        #region Element
        /// <summary>
        /// 获取元素
        /// </summary>
        /// <param name="rptid">报表ID</param>
        /// <param name="structtype">结构体类型</param>
        /// <returns></returns>
        public List<Rpt_reportelement> FetchElements(int rptid,int structtype)
        {
            // Returns the elements of every structure of the given report and type in one flat
            // list; the caller must group them by STRUCTUREID if needed.
            String sql = "select * from Rpt_reportelement where STRUCTUREID in (select id from Rpt_reportstructure where reportid=" + rptid + " and type=" + structtype + ")";
            return _Qy_Dbcontext.Rpt_reportelement.FetchList(sql);

        }
        #endregion
    }
} 
