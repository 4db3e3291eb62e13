/*
 * Serves an external sync API: Dispatch parses a JSON envelope, checks its AppID against the
 * Sz_syncapp table, records that app's user ID in _UserID, and then routes by function name to one
 * of seven handlers. The handlers read departments, users, report-bound table rows and flow
 * statuses, or create and update departments, users and form rows. Most reads can be filtered by a
 * version number, and the writes bump a VER counter on each saved row. Every handler returns a
 * SyncResponseBase where Status 0 means success and -1 means failure, with any payload serialized
 * to JSON in Data. Exceptions inside the handlers are caught and returned as failure messages with
 * the exception text, rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Data;
using Dornelor;
using Fdb;
using Model;

namespace Business
{
    /// <summary>
    /// 外接口BIZ
    /// </summary>
    public class ApiBIZ
    {
        /// <summary>
        /// One context per ApiBIZ instance, opened on the "fyydbconn" connection and shared by
        /// every handler below.
        /// </summary>
        public Model.Qy_Dbcontext _Qy_Dbcontext = new Model.Qy_Dbcontext("fyydbconn");
        /// <summary>
        /// Stays 0 until Dispatch passes authorization. After that it is stamped as USERID on new
        /// departments and users, and as ADDUSERID/EDITUSERID on form rows, so handlers called
        /// without Dispatch write 0 there.
        /// </summary>
        private int _UserID = 0;
        /// <summary>
        /// ReportBIZ supplies the report field lists used by GetData and AddOrUpdateData; OrgBIZ
        /// builds department full names in AddOrUpdateDepart.
        /// </summary>
        private ReportBIZ _ReportBIZ = new ReportBIZ();
        private OrgBIZ _OrgBIZ = new OrgBIZ();

        //入口
        public SyncResponseBase Dispatch(string request)
        {
            // Checks run in a fixed order: non-empty body, parseable envelope, non-empty AppID,
            // then a registered and active app. The first failure returns -1 with a message. The
            // envelope's Data is itself a JSON string, deserialized again into the request type of
            // the chosen function.
            SyncResponseBase response = new SyncResponseBase();

            if (string.IsNullOrEmpty(request))
            {
                response.Status = -1;
                response.Message = "空请求"; return response;
            }

            SyncRequestBase requestObj = JsonHelper.DeserializeJsonToObject<SyncRequestBase>(request);
            if (requestObj == null)
            {
                response.Status = -1;
                response.Message = "请求格式不对"; return response;
            }

            if (string.IsNullOrEmpty(requestObj.AppID))
            {
                response.Status = -1;
                response.Message = "应用ID空"; return response;
            }

            // Lookup is by example object on APPID. A missing record and a record with STATUS 0
            // get different messages.
            Sz_syncapp syncapp = _Qy_Dbcontext.Sz_syncapp.Fetch(new Sz_syncapp { APPID = requestObj.AppID });
            if (syncapp == null || syncapp.STATUS == 0)
            {
                response.Status = -1;
                response.Message = syncapp == null ? "未授权" : "授权失效"; return response;
            }

            // Must happen before the switch, because the write handlers read _UserID when stamping
            // rows.
            _UserID = syncapp.USERID.ToInt();

            // Names are compared lower-cased, so "GetDepart" and "getdepart" route the same;
            // anything unlisted falls to the default error.
            switch (requestObj.FunctionName.ToStringEx().ToLower())
            {
                case "getdepart":
                    SyncGetDepartRequest syncGetDepartRequest = JsonHelper.DeserializeJsonToObject<SyncGetDepartRequest>(requestObj.Data);
                    response = GetDepart(syncGetDepartRequest);
                    break;
                case "getuser":
                    SyncGetUserRequest syncGetUserRequest = JsonHelper.DeserializeJsonToObject<SyncGetUserRequest>(requestObj.Data);
                    response = GetUser(syncGetUserRequest);
                    break;
                case "addorupdatedepart":
                    SyncAddOrUpdateDepartRequest syncAddOrUpdateDepartRequest = JsonHelper.DeserializeJsonToObject<SyncAddOrUpdateDepartRequest>(requestObj.Data);
                    response = AddOrUpdateDepart(syncAddOrUpdateDepartRequest);
                    break;
                case "addorupdateuser":
                    SyncAddOrUpdateUserRequest syncAddOrUpdateUserRequest = JsonHelper.DeserializeJsonToObject<SyncAddOrUpdateUserRequest>(requestObj.Data);
                    response = AddOrUpdateUser(syncAddOrUpdateUserRequest);
                    break;
                case "getdata":
                    SyncGetDataRequest syncGetDataRequest = JsonHelper.DeserializeJsonToObject<SyncGetDataRequest>(requestObj.Data);
                    response = GetData(syncGetDataRequest);
                    break;
                case "addorupdatedata":
                    SyncAddOrUpdateDataRequest syncAddOrUpdateDataRequest = JsonHelper.DeserializeJsonToObject<SyncAddOrUpdateDataRequest>(requestObj.Data);
                    response = AddOrUpdateData(syncAddOrUpdateDataRequest);
                    break;
                case "getflowstatus":
                    SyncGetFlowStatusRequest syncGetFlowStatusRequest = JsonHelper.DeserializeJsonToObject<SyncGetFlowStatusRequest>(requestObj.Data);
                    response = GetFlowStatus(syncGetFlowStatusRequest);
                    break;
                default:
                    response.Status = -1;
                    response.Message = "接口方法不存在";
                    break;
            }
            return response;
        }

        //拉取机构
        public SyncResponseBase GetDepart(SyncGetDepartRequest syncGetDepartRequest)
        {
            // Returns every department: the request argument is never read, so no version filter
            // applies here.
            SyncResponseBase response = new SyncResponseBase();

            List<SyncGetDepartResponseData> list = new List<SyncGetDepartResponseData>();

            try
            {
                List<Org_depart> org_departList = _Qy_Dbcontext.Org_depart.FetchList();

                foreach (Org_depart org_depart in org_departList)
                {
                    SyncGetDepartResponseData syncGetDepartResponseData = new SyncGetDepartResponseData();
                    syncGetDepartResponseData.DeptGUID = org_depart.GUID;
                    syncGetDepartResponseData.PDeptGUID = org_depart.PGUID;
                    syncGetDepartResponseData.DeptName = org_depart.NAME;
                    syncGetDepartResponseData.DeptCode = org_depart.CODE;
                    syncGetDepartResponseData.Status = org_depart.STATUS;
                    syncGetDepartResponseData.Ver = org_depart.VER;

                    list.Add(syncGetDepartResponseData);
                }

                response.Status = 0;
                response.Message = "成功";
                response.Data = JsonHelper.SerializeObject(list);
                // Sign is the MD5 hex digest of the exact Data string, letting the receiver hash
                // Data and compare. It is set only on success, so failed responses carry neither
                // Data nor Sign.
                response.Sign = FormsAuthentication.HashPasswordForStoringInConfigFile(response.Data, "MD5");
            }
            catch (Exception ex)
            {
                response.Status = -1;
                response.Message = "失败 " + ex.ToString();
            }

            return response;
        }


        //拉取用户
        public SyncResponseBase GetUser(SyncGetUserRequest syncGetUserRequest)
        {
            SyncResponseBase response = new SyncResponseBase();

            List<SyncGetUserResponseData> list = new List<SyncGetUserResponseData>();

            try
            {
                // Incremental pull: only users whose ver exceeds the caller's Ver are returned.
                // For example, Ver 5 yields rows with ver 6 and up, and Ver 0 yields every user
                // whose ver is at least 1, which includes all users created by AddOrUpdateUser.
                List<Org_user> org_userList = _Qy_Dbcontext.Org_user.FetchList("select * from Org_user where ver > " + syncGetUserRequest.Ver);

                foreach (Org_user org_user in org_userList)
                {
                    SyncGetUserResponseData syncGetUserResponseData = new SyncGetUserResponseData();
                    syncGetUserResponseData.DeptGUID = org_user.DEPARTGUID;
                    syncGetUserResponseData.UserGUID = org_user.GUID;
                    syncGetUserResponseData.Name = org_user.CNNAME;
                    syncGetUserResponseData.Code = org_user.LOGINNAME;
                    syncGetUserResponseData.Email = org_user.EMAIL;
                    syncGetUserResponseData.Phone = org_user.PHONE;
                    syncGetUserResponseData.Status = org_user.STATUS;
                    syncGetUserResponseData.Ver = org_user.VER;

                    list.Add(syncGetUserResponseData);
                }

                response.Status = 0;
                response.Message = "成功";
                response.Data = JsonHelper.SerializeObject(list);
                response.Sign = FormsAuthentication.HashPasswordForStoringInConfigFile(response.Data, "MD5");
            }
            catch (Exception ex)
            {
                response.Status = -1;
                response.Message = "失败 " + ex.ToString();
            }

            return response;
        }

        //新增或修改机构
        public SyncResponseBase AddOrUpdateDepart(SyncAddOrUpdateDepartRequest syncAddOrUpdateDepartRequest)
        {
            SyncResponseBase response = new SyncResponseBase();

            // A write happens only if isModify ends true, so resending identical data leaves the
            // stored row and its VER untouched.
            bool isModify = false;//是否数据被修改，没有就不要处理

            try
            {
                // The department is matched by its own GUID and the parent by PDeptGUID; either
                // lookup may return null.
                Org_depart org_depart = _Qy_Dbcontext.Org_depart.Fetch(new Org_depart { GUID = syncAddOrUpdateDepartRequest.DeptGUID });
                Org_depart pDepart = _Qy_Dbcontext.Org_depart.Fetch(new Org_depart { GUID = syncAddOrUpdateDepartRequest.PDeptGUID.ToStringEx() });

                // New department: VER starts at 1 and it is always written.
                if (org_depart == null)
                {
                    org_depart = new Org_depart();
                    org_depart.USERID = _UserID;
                    org_depart.ADDTIME = DateTime.Now;
                    org_depart.VER = 1;

                    isModify = true;
                }
                else
                {
                    // Existing department: each incoming field is compared with the stored value,
                    // and any difference marks it modified.
                    if (!syncAddOrUpdateDepartRequest.DeptName.ToStringEx().Equals(org_depart.NAME)) isModify = true;
                    if (!syncAddOrUpdateDepartRequest.DeptCode.ToStringEx().Equals(org_depart.CODE)) isModify = true;

                    if (syncAddOrUpdateDepartRequest.Status != org_depart.STATUS) isModify = true;

                    // A stored null parent is treated as empty, so a null PGUID and an empty
                    // incoming PDeptGUID count as equal.
                    string org_PGUID = org_depart.PGUID == null ? string.Empty : org_depart.PGUID;
                    if (!syncAddOrUpdateDepartRequest.PDeptGUID.ToStringEx().Equals(org_PGUID)) isModify = true;

                    // VER is raised in memory even when nothing changed; it reaches the database
                    // only if isModify leads to WriteToDb.
                    org_depart.VER = org_depart.VER + 1;
                }

                // Fields are copied before the parent is resolved, so the parent fallback below
                // can still override PGUID.
                org_depart.NAME = syncAddOrUpdateDepartRequest.DeptName;
                org_depart.CODE = syncAddOrUpdateDepartRequest.DeptCode;
                org_depart.GUID = syncAddOrUpdateDepartRequest.DeptGUID;
                org_depart.PGUID = syncAddOrUpdateDepartRequest.PDeptGUID;

                // A known parent supplies PID. Otherwise the department is attached to the record
                // with PID 0, unless it is that record, in which case PID stays 0. Example: the
                // parent GUID is unknown, the PID-0 record has ID 1, and this department has ID 7,
                // so it gets PID 1 and that record's GUID.
                if (pDepart != null)
                {
                    org_depart.PID = pDepart.ID.ToInt();
                }
                else
                {
                    Org_depart topDepart = _Qy_Dbcontext.Org_depart.Fetch(new Org_depart { PID = 0 });

                    if (topDepart != null && topDepart.ID != org_depart.ID)
                    {
                        org_depart.PGUID = topDepart.GUID;
                        org_depart.PID = topDepart.ID.ToInt();

                        // Reassigning the parent forces a write, so a request whose parent is
                        // never found is saved, with VER raised, on every call.
                        if (!isModify) isModify = true;
                    }
                    else
                    {
                        org_depart.PID = 0;
                    }
                }

                // Runs after PID and PGUID are final, so the full name is built from the resolved
                // parent.
                org_depart.FULLNAME = _OrgBIZ.FetchDepartFullName(org_depart);
                org_depart.STATUS = syncAddOrUpdateDepartRequest.Status;
                org_depart.EDITTIME = DateTime.Now;

                if (isModify)
                {
                    // A failed write returns -1 with ResultString appended to the message; a
                    // success returns 0.
                    ExecuteResult ret = _Qy_Dbcontext.Org_depart.WriteToDb(org_depart);
                    response.Status = ret.Success ? 0 : -1;
                    response.Message = ret.Success ? "成功" : "失败 " + ret.ResultString;
                }
                else
                {
                    response.Status = 0;
                    response.Message = "未变化";
                }
            }
            catch (Exception ex)
            {
                response.Status = -1;
                response.Message = "失败 " + ex.ToString();
            }

            return response;
        }

        //新增或修改人员
        public SyncResponseBase AddOrUpdateUser(SyncAddOrUpdateUserRequest syncAddOrUpdateUserRequest)
        {
            SyncResponseBase response = new SyncResponseBase();

            bool isModify = false;

            try
            {
                // The user is matched by GUID and the department by the incoming DeptGUID; VER and
                // change detection follow the same pattern as AddOrUpdateDepart.
                Org_user org_user = _Qy_Dbcontext.Org_user.Fetch(new Org_user { GUID = syncAddOrUpdateUserRequest.GUID });
                Org_depart org_depart = _Qy_Dbcontext.Org_depart.Fetch(new Org_depart { GUID = syncAddOrUpdateUserRequest.DeptGUID });

                if (org_user == null)
                {
                    org_user = new Org_user();
                    org_user.USERID = _UserID;
                    org_user.ADDTIME = DateTime.Now;
                    org_user.VER = 1;

                    isModify = true;
                }
                else
                {
                    if (!syncAddOrUpdateUserRequest.Name.ToStringEx().Equals(org_user.CNNAME)) isModify = true;
                    if (!syncAddOrUpdateUserRequest.Email.ToStringEx().Equals(org_user.EMAIL)) isModify = true;
                    if (!syncAddOrUpdateUserRequest.Phone.ToStringEx().Equals(org_user.PHONE)) isModify = true;

                    if (syncAddOrUpdateUserRequest.Status != org_user.STATUS) isModify = true;

                    // A stored null department GUID is treated as empty before comparing with the
                    // request.
                    string org_DeptGUID = org_user.DEPARTGUID == null ? string.Empty : org_user.DEPARTGUID;
                    if (!syncAddOrUpdateUserRequest.DeptGUID.ToStringEx().Equals(org_DeptGUID)) isModify = true;

                    org_user.VER = org_user.VER + 1;
                }

                // The department link changes only when DeptGUID names an existing department.
                // Otherwise an existing user keeps its previous DEPARTID and DEPARTGUID, and a new
                // user gets none.
                if (org_depart != null)
                {
                    org_user.DEPARTID = org_depart.ID.ToInt();
                    org_user.DEPARTGUID = org_depart.GUID;
                }

                org_user.GUID = syncAddOrUpdateUserRequest.GUID;
                org_user.LOGINNAME = syncAddOrUpdateUserRequest.Code;
                org_user.CNNAME = syncAddOrUpdateUserRequest.Name;
                org_user.EMAIL = syncAddOrUpdateUserRequest.Email;
                org_user.PHONE = syncAddOrUpdateUserRequest.Phone;
                org_user.STATUS = syncAddOrUpdateUserRequest.Status;
                org_user.EDITTIME = DateTime.Now;

                if (isModify)
                {
                    ExecuteResult ret = _Qy_Dbcontext.Org_user.WriteToDb(org_user);
                    response.Status = ret.Success ? 0 : -1;
                    response.Message = ret.Success ? "成功" : "失败 " + ret.ResultString;
                }
                else
                {
                    response.Status = 0;
                    response.Message = "未变化";
                }
            }
            catch (Exception ex)
            {
                response.Status = -1;
                response.Message = "失败 " + ex.ToString();
            }

            return response;
        }

        //拉取表格数据（只能通过报表）
        public SyncResponseBase GetData(SyncGetDataRequest syncGetDataRequest)
        {
            // Reads rows of the table behind a list report (TYPE 2), one page at a time, limited
            // to rows newer than the caller's Ver.
            SyncResponseBase response = new SyncResponseBase();

            Result<ArrayList> result = new Result<ArrayList>();
            PagedQuery query = new PagedQuery();

            if (string.IsNullOrEmpty(syncGetDataRequest.RptCode))
            {
                response.Status = -1;
                response.Message = "列表编码空"; return response;
            }

            try
            {
                Rpt_report rpt_report = _Qy_Dbcontext.Rpt_report.Fetch(new Rpt_report { CODE = syncGetDataRequest.RptCode, TYPE = 2 });
                if (rpt_report == null)
                {
                    response.Status = -1;
                    response.Message = "列表编码不存在"; return response;
                }

                // The report points to its table by numeric ID; the table's CODE is the physical
                // table name queried below.
                Tbl_table table = _Qy_Dbcontext.Tbl_table.Fetch(rpt_report.TABLEID.ToInt());
                if (table == null)
                {
                    response.Status = -1;
                    response.Message = "表格不存在"; return response;
                }

                // Columns come from the report's field configuration for the "KBDZD" code. An
                // empty list is rejected, not answered with system columns only.
                List<Tbl_field> fieldList = _ReportBIZ.FetchFieldListByRPTID(rpt_report.ID.ToInt(), "KBDZD");

                if (fieldList.Count == 0)
                {
                    response.Status = -1;
                    response.Message = "没有获取到列标题字段"; return response;
                }

                query.TableName = table.CODE;
                // System columns are always selected first, and the report's field codes are
                // appended with commas. For example, fields NAME and AMOUNT give
                // "GUID,ID,ADDUSERID,ADDTIME,EDITUSERID,EDITTIME,NAME,AMOUNT".
                query.FieldIDS = "GUID,ID,ADDUSERID,ADDTIME,EDITUSERID,EDITTIME";
                query.IdField = "ID";
                query.SortClause = "ID desc";

                // Same version rule as GetUser: only rows with VER above the request's Ver.
                query.WhereClause = "VER > " + syncGetDataRequest.Ver;

                query.PageIndex = syncGetDataRequest.PageIndex;
                // The page size is fixed at 500, with the newest IDs first. Total lets the caller
                // work out the page count; for example, 1200 matching rows need 3 pages.
                query.PageSize = 500;

                foreach (var field in fieldList)
                {
                    if (!string.IsNullOrEmpty(query.FieldIDS)) query.FieldIDS += ",";

                    query.FieldIDS += field.CODE;
                }

                query.TMPWhereClause = query.WhereClause;

                DataTable dt = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataTable(query);

                ArrayList list = DataTableHelper.DataTableToArrayList(dt);
                result.Success = true;
                result.Model = list;
                result.PageSize = query.PageSize;
                result.Total = _Qy_Dbcontext.FetchBaseDbLogic().FetchCount(query);

                response.Status = 0;
                response.Message = "成功";
                // Unlike GetDepart and GetUser, this response carries no Sign.
                response.Data = JsonHelper.SerializeObject(result);
            }
            catch (Exception ex)
            {
                response.Status = -1;
                response.Message = "失败 " + ex.ToString();
            }

            return response;
        }

        //新增或修改表单数据
        public SyncResponseBase AddOrUpdateData(SyncAddOrUpdateDataRequest syncAddOrUpdateDataRequest)
        {
            // version stays 0 when no row with the GUID exists, and 0 selects the insert branch
            // below.
            SyncResponseBase response = new SyncResponseBase();
            ExecuteResult ret = new ExecuteResult();

            int version = 0;

            if (string.IsNullOrEmpty(syncAddOrUpdateDataRequest.RptCode))
            {
                response.Status = -1;
                response.Message = "表单编码空"; return response;
            }

            if (string.IsNullOrEmpty(syncAddOrUpdateDataRequest.GUID))
            {
                response.Status = -1;
                response.Message = "GUID空"; return response;
            }

            try
            {
                // Forms are reports of TYPE 1, while GetData and GetFlowStatus look up TYPE 2 list
                // reports.
                Rpt_report rpt_report = _Qy_Dbcontext.Rpt_report.Fetch(new Rpt_report { CODE = syncAddOrUpdateDataRequest.RptCode, TYPE = 1 });
                if (rpt_report == null)
                {
                    response.Status = -1;
                    response.Message = "表单编码不存在"; return response;
                }

                Tbl_table table = _Qy_Dbcontext.Tbl_table.Fetch(rpt_report.TABLEID.ToInt());
                if (table == null)
                {
                    response.Status = -1;
                    response.Message = "表格不存在"; return response;
                }

                if (!string.IsNullOrEmpty(syncAddOrUpdateDataRequest.GUID))//判断是否已同步过数据
                {
                    NHashtable para = new NHashtable();
                    para.Add("guid", syncAddOrUpdateDataRequest.GUID);

                    // Reads the current ver of the row with this GUID, passing the GUID as a
                    // parameter. A null or empty result leaves version at 0.
                    object obj = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select ver from " + table.CODE + " where guid=@guid", para);
                    if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                    {
                        version = obj.ToInt();
                    }
                }

                // Only the fields configured for the form under the "HBDZD" code are accepted;
                // other keys in DataList are ignored.
                List<Tbl_field> fieldList = _ReportBIZ.FetchFieldListByRPTID(rpt_report.ID.ToInt(), "HBDZD");
                NHashtable htable = new NHashtable();

                foreach (var field in fieldList)
                {
                    string fieldValue = string.Empty;

                    // Keys match field codes case-insensitively, and with duplicate keys the first
                    // one wins. Missing or empty values are left out of the column set passed to
                    // Insert or Update.
                    var thisField = syncAddOrUpdateDataRequest.DataList.FirstOrDefault(p => field.CODE.ToStringEx().ToLower().Equals(p.Key.ToStringEx().ToLower()));
                    if (thisField != null) fieldValue = thisField.Val;

                    if (!string.IsNullOrEmpty(fieldValue))
                    {
                        // TYPE 4 values are parsed with Convert.ToDateTime, which uses the current
                        // culture. An unparseable value throws, and the catch turns it into a
                        // failure response.
                        if (field.TYPE == 4)
                        {
                            htable.Add(field.CODE, Convert.ToDateTime(fieldValue));
                        }
                        else
                        {
                            htable.Add(field.CODE, fieldValue);
                        }
                    }
                }

                // Insert: the row gets the request's GUID, add and edit stamps for _UserID, and
                // VER 1.
                if (version == 0)//新增
                {
                    htable.Add("GUID", syncAddOrUpdateDataRequest.GUID);

                    htable.Add("ADDUSERID", _UserID);
                    htable.Add("ADDTIME", DateTime.Now);
                    htable.Add("EDITUSERID", _UserID);
                    htable.Add("EDITTIME", DateTime.Now);
                    htable.Add("VER", 1);

                    ret = _Qy_Dbcontext.FetchBaseDbLogic().Insert(table.CODE, htable);
                    response.Message = ret.Success ? "新建成功" : "新建失败 " + ret.ResultString;
                }
                else
                {
                    // Update: VER becomes the stored value plus one, so 3 becomes 4, and the ADD
                    // columns are not touched.
                    htable.Add("EDITUSERID", _UserID);
                    htable.Add("EDITTIME", DateTime.Now);
                    htable.Add("VER", version + 1);

                    // GUID goes into the column set together with the where clause that matches on
                    // guid.
                    htable.Add("GUID", syncAddOrUpdateDataRequest.GUID);

                    ret = _Qy_Dbcontext.FetchBaseDbLogic().Update(table.CODE, htable, " where guid=@guid");
                    response.Message = ret.Success ? "编辑成功" : "编辑失败 " + ret.ResultString;
                }

                // Status is set here for both branches; Message was already set inside the branch.
                response.Status = ret.Success ? 0 : -1;
            }
            catch (Exception ex)
            {
                response.Status = -1;
                response.Message = "失败 " + ex.ToString();
            }

            return response;
        }

        //拉取流程节点状态、处理意见（只能通过报表）
        public SyncResponseBase GetFlowStatus(SyncGetFlowStatusRequest syncGetFlowStatusRequest)
        {
            // Returns flow progress for the records of a list report, read from a view named after
            // the flow bound to that report.
            SyncResponseBase response = new SyncResponseBase();

            List<SyncGetFlowStatusResponseData> list = new List<SyncGetFlowStatusResponseData>();

            if (string.IsNullOrEmpty(syncGetFlowStatusRequest.RptCode))
            {
                response.Status = -1;
                response.Message = "列表编码空"; return response;
            }

            try
            {
                Rpt_report rpt_report = _Qy_Dbcontext.Rpt_report.Fetch(new Rpt_report { CODE = syncGetFlowStatusRequest.RptCode, TYPE = 2 });
                if (rpt_report == null)
                {
                    response.Status = -1;
                    response.Message = "列表编码不存在"; return response;
                }

                Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow { REPORTID = rpt_report.ID.ToInt() });
                if (flow == null)
                {
                    response.Status = -1;
                    response.Message = "该列表未绑定流程"; return response;
                }

                // The view name is "v_" plus the flow's code; for example, flow code "leave" reads
                // v_leave.
                string viewName = "v_" + flow.CODE;

                NHashtable para = new NHashtable();

                // The columns are aliased (status, statustxt, message) to the names used by
                // SyncGetFlowStatusResponseData, and only rows newer than the caller's Ver are
                // included.
                string sqlClause = "select bizguid,bizstatus as status,bizstatus_txt as statustxt,latestnodemsg as message,adduserid,addtime,edituserid,edittime from " + viewName + " where ver > " + syncGetFlowStatusRequest.Ver;

                // An optional GUID narrows the result to one business record through the @bizguid
                // parameter.
                if (!string.IsNullOrEmpty(syncGetFlowStatusRequest.GUID))
                {
                    sqlClause += " and bizguid=@bizguid";
                    para.Add("bizguid", syncGetFlowStatusRequest.GUID);
                }

                list = _Qy_Dbcontext.FetchDbLogic<SyncGetFlowStatusResponseData>().FetchList(sqlClause, para);
                response.Data = JsonHelper.SerializeObject(list);
            }
            catch (Exception ex)
            {
                response.Status = -1;
                response.Message = "失败 " + ex.ToString();
            }

            return response;
        }
    }
}
