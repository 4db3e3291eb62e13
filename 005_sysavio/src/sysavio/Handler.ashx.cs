/*
 * A single HTTP entry point reads the optype request value and forwards the whole HttpContext to
 * one method on a business object. Each request builds fresh PortalBIZ, OrgBIZ, TableBIZ, FlowBIZ,
 * ReportBIZ, SettingBIZ and AffixBIZ instances, then a switch picks the one method that writes the
 * response; the demo cases call static DemoBIZ methods instead. The handler itself writes nothing,
 * so every response body and error message comes from the called method. Session state is enabled,
 * and IsReusable returning false keeps the per-request _Type field from being shared between
 * requests.
 */
using Business;
using Dornelor;
using System.Web;
using System.Web.SessionState;

namespace sysavio
{
    /// <summary>
    /// IRequiresSessionState gives the called business methods read and write access to
    /// HttpContext.Session for this request.
    /// </summary>
    public class Handler : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Holds the optype value of the current request; it is set at the start of ProcessRequest
        /// and only meaningful while that call runs.
        /// </summary>
        public string _Type = string.Empty;

        /// <summary>
        /// Dispatches on optype, read through Request's combined indexer, so the value may arrive
        /// in the query string or in the posted form.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // A missing optype yields null; switching on a null string matches no case, so the
            // request ends with an empty response rather than an exception.
            _Type = context.Request["optype"];
            //构建数据层
            PortalBIZ bis_portal = new PortalBIZ();//登陆主页处理对象 
            // All seven business objects are created on every request even though at most one is
            // used; a new operation only needs a case below that calls one of them.
            OrgBIZ bis_org = new OrgBIZ();     //单位，待办，及门户能力处理对象 
            TableBIZ bis_table = new TableBIZ();//表处理对象
            FlowBIZ bis_flow = new FlowBIZ();    //流程处理对象
            ReportBIZ bis_report = new ReportBIZ();//报表处理对象
            SettingBIZ bis_setting = new SettingBIZ();//设置对象
            AffixBIZ bis_affix = new AffixBIZ();//附件对象
            // Matching is exact and case-sensitive, so "Login" or "login " falls through; with no
            // default branch, an unknown optype produces an empty response.
            switch (_Type)
            {
                // Account operations (login, logout, register, feedback, forgotten and changed
                // password) all go to OrgBIZ.
                case "login":bis_org.LoginHND(context);break;case "logout":bis_org.LogoutHND(context);break;
                case "register":bis_org.RegisterHND(context);break;case "feedback":bis_org.FeedbackHND(context);break;
               case "forgotpwd":bis_org.ForgotpwdHND(context);break;case "changepwd":bis_org.ChangePwdHND(context);break;

                // Both search operations go to PortalBIZ; the department, user, resource and role
                // operations that follow go to OrgBIZ, with query and fetch names mapping to list
                // methods and add, view and del names to the matching HND methods.
                case "search": bis_portal.SearchHND(context); break;case "search_app": bis_portal.SearchAppHND(context); break;
                case "add_depart": bis_org.AddDepartHND(context); break;case "view_depart": bis_org.ViewDepartHND(context); break;
                case "fetch_depart_list": bis_org.FetchDepartTree(context); break;case "query_depart": bis_org.FetchDepartList(context); break;
                case "del_depart": bis_org.DelDepartHND(context); break;case "query_user": bis_org.FetchUserList(context); break;
                case "fetch_depart_user_list": bis_org.FetchDepartUserList(context); break;case "add_user": bis_org.AddUserHND(context); break;
                case "view_user": bis_org.ViewUserHND(context); break;case "del_user": bis_org.DelUserHND(context); break;
                case "add_resource": bis_org.AddResourceHND(context); break;case "fetch_resource_list": bis_org.FetchResourceList(context); break;
                case "view_resource": bis_org.ViewResourceHND(context); break;case "del_resource": bis_org.DelResourceHND(context); break;
                case "query_role": bis_org.FetchRoleList(context); break;case "add_role": bis_org.AddRoleHND(context); break;
                case "view_role": bis_org.ViewRoleHND(context); break;case "del_role": bis_org.DelRoleHND(context); break;
                // del_application calls DelResourceHND, the same method as del_resource, so any
                // change to that method affects both operations.
                case "query_application": bis_org.FetchApplicationList(context); break;case "del_application": bis_org.DelResourceHND(context); break;
                case "fetch_app_tbl_tree": bis_org.FetchAppTblTreeHND(context); break;
                // Table and field list, add, view and delete operations go to TableBIZ.
                case "query_table": bis_table.FetchTableList(context); break;case "add_table": bis_table.AddTableHND(context); break;
                case "view_table": bis_table.ViewTableHND(context); break;case "del_table": bis_table.DelTableHND(context); break;
                case "query_field": bis_table.FetchFieldList(context); break;case "add_field": bis_table.AddFieldHND(context); break;
                case "view_field": bis_table.ViewFieldHND(context); break;case "del_field": bis_table.DelFieldHND(context); break;
                // Flow and flow-node definition operations, including the app flow tree, go to
                // FlowBIZ.
                case "query_flow": bis_flow.FetchFlowList(context); break;case "fetch_app_flow_tree": bis_flow.FetchAppFlowTreeHND(context); break;
                case "add_flow": bis_flow.AddFlowHND(context); break;case "view_flow":  bis_flow.ViewFlowHND(context); break;
                case "del_flow":  bis_flow.DelFlowHND(context); break;case "query_flownode": bis_flow.FetchFlowNodeList(context); break;
                case "add_flownode": bis_flow.AddFlowNodeHND(context); break;case "view_flownode": bis_flow.ViewFlowNodeHND(context); break;
                // query_report opens the ReportBIZ block, which covers reports and report
                // elements.
                case "del_flownode": bis_flow.DelFlowNodeHND(context); break;case "query_report": bis_report.FetchReportList(context); break;
                case "fetch_app_rpt_tree": bis_report.FetchAppRptTreeHND(context); break;
                case "add_report": bis_report.AddReportHND(context); break;case "view_report": bis_report.ViewReportHND(context); break;
                case "del_report": bis_report.DelReportHND(context); break;case "add_report_elem":  bis_report.AddReportElemHND(context); break;
                case "view_report_elem": bis_report.ViewReportElemHND(context); break;case "del_report_elem": bis_report.DelReportElemHND(context); break;
                // query_syncapp begins the SettingBIZ operations for sync apps, dictionary types
                // and dictionary entries.
                case "query_report_elem": bis_report.FetchReportElemList(context); break;case "query_syncapp":  bis_setting.FetchSyncappList(context); break;
                case "add_syncapp": bis_setting.AddSyncAppHND(context); break;case "view_syncapp":bis_setting.ViewSyncAppHND(context); break;
                case "del_syncapp": bis_setting.DelSyncAppHND(context); break;case "query_dictype":bis_setting.FetchDictypeList(context); break;
                case "query_dic_tree":bis_setting.FetchDicTreeList(context); break;case "query_dic":bis_setting.FetchDicList(context); break;
                case "add_dictype":bis_setting.AddDictypeHND(context); break;case "del_dictype":bis_setting.DelDictypeHND(context); break;
                case "view_dictype":bis_setting.ViewDictypeHND(context); break;case "add_dic": bis_setting.AddDicHND(context); break;
                case "view_dic":bis_setting.ViewDicHND(context); break;case "del_dic":bis_setting.DelDicHND(context); break;
                // Batch element add and key listing go back to ReportBIZ; the following lines mix
                // SettingBIZ current-user and log operations with ReportBIZ form-field and data
                // queries.
                case "batch_add_report_elem": bis_report.BatchAddReportElemHND(context); break;case "fetch_all_key": bis_report.FetchKeyListHND(context); break;
                case "view_curruser": bis_setting.ViewCurrUserHND(context); break; case "update_curruser": bis_setting.UpdateCurrUserHND(context); break;
                case "update_curruserpwd": bis_setting.UpdatePWDHND(context); break; case "query_log": bis_setting.FetchLogList(context); break;
                case "view_log": bis_setting.ViewLogHND(context); break; case "query_formfield":bis_report.FetchFormFieldList(context); break;
                case "add_form":bis_report.AddFormHND(context); break;case "query_queryfield":bis_report.FetchQueryFieldList(context); break;
                case "query_colfield":bis_report.FetchColFieldList(context); break;case "query_data": bis_report.FetchDataList(context); break;
                // Upload, upload completion and file deletion go to AffixBIZ, while del_data and
                // the import pair stay with ReportBIZ.
                case "upload": bis_affix.UploadHND(context); break;case "upload_ok": bis_affix.UploadOKHND(context); break;
                case "del_file": bis_affix.DelFileHND(context); break;case "del_data": bis_report.DelDataHND(context); break;
                case "uploadfile": bis_affix.UploadFileHND(context); break;case "import_data": bis_report.ImportDataHND(context); break;
                // import_data_ok arrives as a request separate from import_data; any state linking
                // the two is kept by ReportBIZ or the client, since this handler keeps none.
                case "import_data_ok": bis_report.ImportDataOKHND(context); break;
                // Portal object and app navigation fetches go to OrgBIZ.
                case "fetch_portal_obj": bis_org.FetchPortalOBJHND(context); break;case "fetch_portal_obj_app": bis_org.FetchPortalOBJAppHND(context); break;
                case "fetch_app_nav": bis_org.FetchAppNAVListHND(context); break;
                // Process actions (submit, cancel, handle) and flow chart data go to FlowBIZ.
                case "submit_process": bis_flow.SubmitHND(context); break;case "cancel_process": bis_flow.CancelHND(context); break;
                case "handle_process": bis_flow.HandleHND(context); break;
                case "fetch_flowchart_ds": bis_flow.FetchFlowChartDSHND(context); break;case "statistic": bis_report.StatisticHND(context); break;
                // Grouped values and down_imptl are served by ReportBIZ, as is statistic above;
                // exportdocx and exportpdf below go to AffixBIZ.
                case "query_groupval": bis_report.Fetch_GroupVal_List(context); break;case "down_imptl":bis_report.Down_IMPTL(context); break;
                // fetch_all_dic goes to SettingBIZ; the person list, add, view and delete
                // operations go to OrgBIZ.
                case "fetch_all_dic": bis_setting.FetchALLDic(context); break;case "query_person": bis_org.FetchPersonList(context); break;
                case "add_person": bis_org.AddPersonHND(context); break;case "view_person":  bis_org.ViewPersonHND(context); break;
                case "del_person":  bis_org.DelPersonHND(context); break;case "exportdocx":bis_affix.ExportDocxHND(context); break;
                case "exportpdf":bis_affix.ExportPdfHND(context); break;
                /****DEMO示例case*****/
                case "fetchcld1": DemoBIZ.FetchCLDHND1(context); break;case "fetchcld2": DemoBIZ.FetchCLDHND2(context); break;
                // The demo cases call DemoBIZ statically, so they use none of the instances
                // created above.
                case "fetchtreetable":DemoBIZ.FetchTreeTableHND(context); break;case "fetchmultiheadertable":DemoBIZ.FetchMultiHeaderTable(context); break;
            }

        }

        /// <summary>
        /// Returning false makes ASP.NET create a new Handler for each request, which keeps _Type
        /// from being shared by concurrent requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
