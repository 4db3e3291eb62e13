/*
 * Exercises the workflow endpoints of a shared test server with xUnit facts. Each fact builds its
 * own app, table, roles, users and three-node flow with NewFlow, so no two facts touch the same
 * flow rows. Records come from Record and are then driven through submit_process, handle_process
 * and cancel_process, with As and Ok switching the logged-in user before each call. Run puts the
 * list report and record id in front of every run call, and State reads the resulting
 * Fw_flowcurrent and Fw_flowhistory rows back as one compact string for the asserts. Because As
 * logs in before calling, a later plain server.Call runs as whoever logged in last.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Work flows through the server: design (flows, nodes, tree) and running them on the records of a user table
    /// (submit, withdraw, approve or reject, progress chart), with the states read from Fw_flowcurrent / Fw_flowhistory.
    /// </summary>
    [Collection("server")]
    public class FlowTests
    {
        /// <summary>
        /// Injected by xUnit through the constructor; every helper calls through it, so the login
        /// made by one call carries over to the next within a fact.
        /// </summary>
        readonly TestServer server;

        public FlowTests(TestServer server)
        {
            this.server = server;
        }

        /// <summary>The admin's app with a table (one text field), two roles with one approver each, a flow on the
        /// table's list report with node 1 (submit), node 2 (role 1) and node 3 (role 2).</summary>
        class Flow
        {
            /// <summary>
            /// Ids returned by the add_* calls: the app resource, the user table, the form (TYPE 1)
            /// and list (TYPE 2) reports found by query_report, and the flow itself.
            /// </summary>
            public int App, Table, FormRpt, ListRpt, Id;
            /// <summary>
            /// Roles[0] pairs with Nodes[1] (SN 2) and Roles[1] with Nodes[2] (SN 3); Nodes[0] is
            /// the submit node and has no role.
            /// </summary>
            public int[] Roles, Nodes;
            /// <summary>
            /// Code is "f" plus the eight-character suffix, and User1 and User2 are the approvers'
            /// login names, each holding one of the two roles.
            /// </summary>
            public string Code, User1, User2;
        }

        /// <summary>
        /// Fails the fact with the server's ErrorString unless Success is true, then returns
        /// Data[0], the id of the row just added.
        /// </summary>
        static int Id(JObject r)
        {
            Assert.True((bool)r["Success"], (string)r["ErrorString"]);
            return (int)r["Data"][0];
        }

        /// <summary>
        /// Logs in first, then gives every name and code one suffix from a fresh Guid so that facts
        /// sharing the database never collide.
        /// </summary>
        Flow NewFlow()
        {
            server.Login();
            // The "N" format is 32 hex digits with no dashes; the first 8 keep codes short and
            // limited to letters and digits, which add_flow insists on (see the refused "a-b").
            string s = Guid.NewGuid().ToString("N").Substring(0, 8);
            var f = new Flow { Code = "f" + s, User1 = "a1" + s, User2 = "a2" + s };
            f.App = Id(server.Call("add_resource", "NAME", "app" + s, "RESTYPE", "1"));
            f.Table = Id(server.Call("add_table", "NAME", "leave" + s, "APPID", f.App.ToString()));
            // The single field becomes FIELD_1 of the table, the column Record fills.
            Id(server.Call("add_field", "PID", f.Table.ToString(), "NAME", "reason", "TYPE", "3"));
            // Adding the table gave the app its own reports; the form and the list are picked by
            // TYPE, and First throws if either one is missing.
            JArray rpts = (JArray)server.Call("query_report", "APPID", f.App.ToString())["Data"];
            f.FormRpt = (int)rpts.First(r => (int)r["TYPE"] == 1)["ID"];
            f.ListRpt = (int)rpts.First(r => (int)r["TYPE"] == 2)["ID"];
            // The roles are added in order, so Roles[0] is named "r1" plus the suffix and Roles[1]
            // "r2" plus the suffix.
            f.Roles = new[] { 1, 2 }.Select(i => Id(server.Call("add_role", "NAME", "r" + i + s, "DATASCOPETYPE", "3"))).ToArray();
            Id(server.Call("add_user", "DLM", f.User1, "ZWM", "审批一", "USERTYPE", "1", "ROLES", f.Roles[0].ToString()));
            Id(server.Call("add_user", "DLM", f.User2, "ZWM", "审批二", "USERTYPE", "1", "ROLES", f.Roles[1].ToString()));
            // The flow is bound to the list report, not the form; every run call passes ListRpt as
            // RPTID, and passing the form report is refused in the last fact.
            f.Id = Id(server.Call("add_flow", "NAME", "请假" + s, "CODE", f.Code, "RPTID", f.ListRpt.ToString()));
            // Nodes are added in SN order 1, 2, 3; query_flownode must return them in this order,
            // and State reports nodes by SN.
            f.Nodes = new[]
            {
                Id(server.Call("add_flownode", "PID", f.Id.ToString(), "NAME", "提交", "SN", "1", "OKMSG", "已提交", "REMSG", "退回")),
                Id(server.Call("add_flownode", "PID", f.Id.ToString(), "NAME", "一审", "SN", "2", "ROLES", f.Roles[0].ToString(), "OKMSG", "一审通过", "REMSG", "一审驳回")),
                Id(server.Call("add_flownode", "PID", f.Id.ToString(), "NAME", "二审", "SN", "3", "ROLES", f.Roles[1].ToString(), "OKMSG", "二审通过", "REMSG", "二审驳回"))
            };
            return f;
        }

        /// <summary>A record of the flow's table, added by the admin through the form.</summary>
        int Record(Flow f)
        {
            // Logs in again because an earlier As call may have left an approver logged in.
            server.Login();
            return Id(server.Call("add_form", "RPTID", f.FormRpt.ToString(), "FIELD_1", "事假", "appid", f.App.ToString()));
        }

        /// <summary>
        /// Switches the session to user before calling; the switch stays in place afterwards, so
        /// later plain server.Call calls run as that user too.
        /// </summary>
        JObject As(string user, string optype, params string[] form)
        {
            server.Login(user);
            return server.Call(optype, form);
        }

        /// <summary>
        /// Same as As, but asserts success and puts the server's ErrorString in the failure
        /// message.
        /// </summary>
        void Ok(string user, string optype, params string[] form)
        {
            JObject r = As(user, optype, form);
            Assert.True((bool)r["Success"], (string)r["ErrorString"]);
        }

        /// <summary>
        /// Puts the RPTID/ID pair in front of the extra pairs; for example Run(f, 7, "STATUS", "1")
        /// gives RPTID, the list id, ID, 7, STATUS, 1.
        /// </summary>
        static string[] Run(Flow f, int record, params string[] form)
        {
            return new[] { "RPTID", f.ListRpt.ToString(), "ID", record.ToString() }.Concat(form).ToArray();
        }

        /// <summary>Fw_flowcurrent of the record as "SN of its node/BIZSTATUS/NEXTSN", then its Fw_flowhistory
        /// rows as "SN:BIZSTATUS" in order.</summary>
        string State(Flow f, int record)
        {
            // Both queries share this filter on flow and record, so rows of another flow for the
            // same record id stay out.
            string where = " where x.FLOWID=" + f.Id + " and x.BIZID=" + record;
            // The left join keeps the current row even when its node is not found: SN then reads 0
            // and a null BIZSTATUS "-", as in "0/-/2" after a withdrawal. History entries are
            // joined in ID order with spaces, so "1:1 2:0 1:1" reads submit, reject at node 2,
            // submit again.
            return server.Db("select ifnull(n.SN,0)||'/'||ifnull(x.BIZSTATUS,'-')||'/'||x.NEXTSN from Fw_flowcurrent x left join Fw_flownode n on n.ID=x.FLOWNODEID" + where)
                + " " + server.Db("select group_concat(s, ' ') from (select n.SN||':'||x.BIZSTATUS as s from Fw_flowhistory x join Fw_flownode n on n.ID=x.FLOWNODEID" + where + " order by x.ID)");
        }

        [Fact]
        public void Add_flow_binds_the_flow_to_the_list_report_and_creates_its_view()
        {
            Flow f = NewFlow();
            // Checks both effects of add_flow: the Fw_flow row points at ListRpt, and a SQLite
            // view named v_ plus the flow code exists.
            Assert.Equal(1L, server.Db("select count(1) from Fw_flow where ID=" + f.Id + " and REPORTID=" + f.ListRpt));
            Assert.Equal(1L, server.Db("select count(1) from sqlite_master where type='view' and name='v_" + f.Code + "'"));
        }

        [Fact]
        public void View_flow_gives_the_flow_and_its_report()
        {
            Flow f = NewFlow();
            JObject r = server.Call("view_flow", "ID", f.Id.ToString());
            Assert.Equal(f.Code, (string)r["Data"][0]["CODE"]);
            // Only the start of MSG is checked: the report id followed by '#'.
            Assert.StartsWith(f.ListRpt + "#", (string)r["MSG"]);
        }

        [Fact]
        public void Query_flow_finds_a_flow_by_keyword()
        {
            Flow f = NewFlow();
            JObject r = server.Call("query_flow", "KEYWORD", f.Code);
            // The code carries the unique suffix, so exactly one flow matches the keyword.
            Assert.Equal(1, (int)r["Total"]);
            Assert.Equal(f.Id, (int)r["Data"][0]["ID"]);
        }

        [Fact]
        public void Fetch_app_flow_tree_lists_the_flow_under_its_app()
        {
            Flow f = NewFlow();
            // Single fails if the flow is absent or listed twice; the node of Type 2 carries the
            // flow id in BizID and the app id in PID.
            JToken node = server.Call("fetch_app_flow_tree")["Data"].Single(n => (int)n["Type"] == 2 && (int)n["BizID"] == f.Id);
            Assert.Equal(f.App, (int)node["PID"]);
        }

        [Fact]
        public void Del_flow_deletes_the_flow()
        {
            Flow f = NewFlow();
            Ok("admin", "del_flow", "ID", f.Id.ToString());
            // After deletion view_flow does not answer with empty Data; it answers with this error
            // text.
            Assert.Equal("未找到！", (string)server.Call("view_flow", "ID", f.Id.ToString())["ErrorString"]);
        }

        [Fact]
        public void Add_flownode_adds_a_node_to_the_flow()
        {
            Flow f = NewFlow();
            // ROLES takes a comma-separated list and stores it unchanged in ROLEIDS, so flow 12
            // with roles 5 and 6 would read "12/4/5,6".
            int id = Id(server.Call("add_flownode", "PID", f.Id.ToString(), "NAME", "三审", "SN", "4", "ROLES", f.Roles[0] + "," + f.Roles[1]));
            Assert.Equal(f.Id + "/4/" + f.Roles[0] + "," + f.Roles[1], server.Db("select FLOWID||'/'||SN||'/'||ROLEIDS from Fw_flownode where ID=" + id));
        }

        [Fact]
        public void View_flownode_gives_the_node_with_its_role_names()
        {
            Flow f = NewFlow();
            JToken node = server.Call("view_flownode", "ID", f.Nodes[1].ToString())["Data"][0];
            Assert.Equal("一审", (string)node["NAME"]);
            // ROLEIDS comes back as id#name; the role name is "r1" plus the suffix, which is Code
            // without its leading "f".
            Assert.Equal(f.Roles[0] + "#r1" + f.Code.Substring(1), (string)node["ROLEIDS"]);
        }

        [Fact]
        public void Query_flownode_lists_the_nodes_of_a_flow_by_order()
        {
            Flow f = NewFlow();
            JObject r = server.Call("query_flownode", "PID", f.Id.ToString());
            // The whole id array is compared, so both count and order must match the SN 1, 2, 3
            // order of adding.
            Assert.Equal(f.Nodes, r["Data"].Select(n => (int)n["ID"]).ToArray());
        }

        [Fact]
        public void Del_flownode_deletes_the_node()
        {
            Flow f = NewFlow();
            Ok("admin", "del_flownode", "ID", f.Nodes[2].ToString());
            // With node 3 gone, two of the three nodes remain.
            Assert.Equal(2, (int)server.Call("query_flownode", "PID", f.Id.ToString())["Total"]);
        }

        [Fact]
        public void Submit_process_sends_the_record_to_the_first_approval_node()
        {
            Flow f = NewFlow();
            int rec = Record(f);
            Ok("admin", "submit_process", Run(f, rec));
            // After submit the current row sits at SN 1 with BIZSTATUS 2 and NEXTSN 2, and history
            // holds the single submit entry 1:1.
            Assert.Equal("1/2/2 1:1", State(f, rec));
        }

        [Fact]
        public void Handle_process_takes_a_record_through_both_nodes_to_its_end()
        {
            Flow f = NewFlow();
            int rec = Record(f);
            Ok("admin", "submit_process", Run(f, rec));
            Ok(f.User1, "handle_process", Run(f, rec, "STATUS", "1", "OPINION", "同意"));
            // The first approval moves the current row to SN 2 with BIZSTATUS 3 and NEXTSN 3.
            Assert.Equal("2/3/3 1:1 2:1", State(f, rec));
            Ok(f.User2, "handle_process", Run(f, rec, "STATUS", "1", "OPINION", "同意"));
            // The last approval leaves BIZSTATUS 4 at SN 3, with NEXTSN staying 3.
            Assert.Equal("3/4/3 1:1 2:1 3:1", State(f, rec));
        }

        [Fact]
        public void Handle_process_rejects_and_the_creator_resubmits()
        {
            Flow f = NewFlow();
            int rec = Record(f);
            Ok("admin", "submit_process", Run(f, rec));
            Ok(f.User1, "handle_process", Run(f, rec, "STATUS", "0", "OPINION", "不同意"));
            // A reject (STATUS 0) writes 2:0 to history, keeps the current node at SN 2 with
            // BIZSTATUS 0, and leaves NEXTSN at 2.
            Assert.Equal("2/0/2 1:1 2:0", State(f, rec));
            Ok("admin", "submit_process", Run(f, rec));
            // The resubmit brings the current row back to 1/2/2 while history keeps the reject
            // entry.
            Assert.Equal("1/2/2 1:1 2:0 1:1", State(f, rec));
            Ok(f.User1, "handle_process", Run(f, rec, "STATUS", "1", "OPINION", "同意"));
            Ok(f.User2, "handle_process", Run(f, rec, "STATUS", "1", "OPINION", "同意"));
            // History keeps all five steps in order; only the current row is overwritten at each
            // step.
            Assert.Equal("3/4/3 1:1 2:0 1:1 2:1 3:1", State(f, rec));
        }

        [Fact]
        public void Handle_process_in_batch_approves_the_waiting_records()
        {
            Flow f = NewFlow();
            int waiting = Record(f);
            Ok("admin", "submit_process", Run(f, waiting));
            // No ID is passed: with ONEKEY_AUDIT the call acts on the list report's waiting
            // records, of which this fact has one.
            Ok(f.User1, "handle_process", "RPTID", f.ListRpt.ToString(), "ONEKEY_AUDIT", "true", "STATUS", "1", "OPINION", "同意");
            Assert.Equal("2/3/3 1:1 2:1", State(f, waiting));
        }

        [Fact]
        public void Cancel_process_withdraws_a_submitted_record()
        {
            Flow f = NewFlow();
            int rec = Record(f);
            Ok("admin", "submit_process", Run(f, rec));
            Ok("admin", "cancel_process", Run(f, rec));
            // The withdrawal clears the current node (SN 0, BIZSTATUS "-") but keeps NEXTSN 2 and
            // the submit entry in history.
            Assert.Equal("0/-/2 1:1", State(f, rec));
            Assert.Equal("取消提交", server.Db("select LATESTNODEMSG from Fw_flowcurrent where BIZID=" + rec + " and FLOWID=" + f.Id));
        }

        [Fact]
        public void Query_formfield_opens_a_withdrawn_record_for_an_app_owner_who_did_not_add_it()
        {
            Flow f = NewFlow();
            int rec = Record(f);
            Ok("admin", "submit_process", Run(f, rec));
            Ok("admin", "cancel_process", Run(f, rec));
            server.Db("update Org_resource set USERID = (select ID from Org_user where LOGINNAME = '" + f.User1 + "') where ID = " + f.App); // the app is user 1's
            // The admin added the record; user 1 only owns the app, and that is what lets the form
            // open the withdrawn record.
            server.Login(f.User1);
            // The record must come back with the FIELD_1 value that Record saved.
            JObject r = server.Call("query_formfield", "RPTID", f.FormRpt.ToString(), "ID", rec.ToString(), "three_navid", "1");
            Assert.True((bool)r["Success"], (string)r["ErrorString"]);
            Assert.Equal("事假", (string)r["Data"][0]["FIELDVALUE"]);
        }

        [Fact]
        public void Fetch_flowchart_ds_gives_the_progress_of_a_record()
        {
            Flow f = NewFlow();
            int rec = Record(f);
            Ok("admin", "submit_process", Run(f, rec));
            Ok(f.User1, "handle_process", Run(f, rec, "STATUS", "1", "OPINION", "同意"));
            // fetch_flowchart_ds takes the same RPTID/ID pair as the run calls.
            JToken ds = server.Call("fetch_flowchart_ds", Run(f, rec))["Data"][0];
            // REALDS has one entry per node in SN order: submit and first approval read 1, and
            // node 3, not yet handled, reads -1.
            Assert.Equal(new[] { 1, 1, -1 }, ds["REALDS"].Select(n => (int)n["STATUS"]).ToArray());
            // The display name (ZWM) of the user who handled node 2 appears as ACTORNAME.
            Assert.Equal("审批一", (string)ds["REALDS"][1]["ACTORNAME"]);
            // HISTORYDS lists the handled steps newest first, the reverse of the history order in
            // State.
            Assert.Equal(new[] { "一审", "提交" }, ds["HISTORYDS"].Select(n => (string)n["NODENAME"]).ToArray());
        }

        [Fact]
        public void A_child_list_shows_the_flow_status_of_its_parent_record()
        {
            Flow f = NewFlow();
            int rec = Record(f);
            Ok("admin", "submit_process", Run(f, rec));
            // The child table's field WJ points at the flow's table, so each child record refers
            // to a parent record.
            int child = Id(server.Call("add_table", "NAME", "days" + f.Code, "APPID", f.App.ToString()));
            Id(server.Call("add_field", "PID", child.ToString(), "NAME", "leave", "TYPE", "1", "WJ", f.Table.ToString()));
            JArray rpts = (JArray)server.Call("query_report", "APPID", f.App.ToString())["Data"];
            // The child table has its own form and list reports, so these are picked by TABLEID as
            // well as by type.
            int form = (int)rpts.First(r => (int)r["TYPE"] == 1 && (int)r["TABLEID"] == child)["ID"];
            int list = (int)rpts.First(r => (int)r["TYPE"] == 2 && (int)r["TABLEID"] == child)["ID"];
            // The child record's FIELD_1 holds the id of the submitted parent record.
            Id(server.Call("add_form", "RPTID", form.ToString(), "FIELD_1", rec.ToString(), "appid", f.App.ToString()));
            JObject r = server.Call("query_data", "RPTID", list.ToString(), "appid", f.App.ToString());
            // The child list carries the parent's BIZSTATUS as flow_bizstatus; 2 is the value
            // submit_process left in Fw_flowcurrent.
            Assert.Equal(2, (int)r["Model"][0]["flow_bizstatus"]);
        }

        [Fact]
        public void Flow_design_refuses_a_bad_code_a_missing_flow_and_other_designers()
        {
            Flow f = NewFlow();
            // The dash in "a-b" makes the code refused.
            Assert.Equal("流程标识只能包含字母、数字和下划线!", (string)server.Call("add_flow", "NAME", "x", "CODE", "a-b")["ErrorString"]);
            // Without PID there is no flow to add the node to.
            Assert.Equal("未选择流程!", (string)server.Call("add_flownode", "NAME", "x", "SN", "1")["ErrorString"]);
            // User 1 is not a designer of the flow, so the delete answers as if the flow did not
            // exist; the session stays with user 1 for the next plain call.
            Assert.Equal("未找到！", (string)As(f.User1, "del_flow", "ID", f.Id.ToString())["ErrorString"]);
            Assert.Equal("未找到！", (string)server.Call("del_flownode", "ID", f.Nodes[1].ToString())["ErrorString"]);
            // After logging back in as admin all three nodes are still there, so neither refused
            // delete took effect.
            Assert.Equal(3, (int)As("admin", "query_flownode", "PID", f.Id.ToString())["Total"]);
        }

        [Fact]
        public void Running_refuses_withdrawing_unless_just_submitted_and_approving_without_opinion()
        {
            Flow f = NewFlow();
            int rec = Record(f);
            // Before any submit there is nothing to withdraw, and the same message comes back as
            // when approval is under way.
            Assert.Equal("审核中的数据无法回撤！", (string)As("admin", "cancel_process", Run(f, rec))["ErrorString"]);
            Ok("admin", "submit_process", Run(f, rec));
            // OPINION is required even for an approval; the refused call must leave the state
            // unchanged, which the final assert checks.
            Assert.Equal("缺少参数 opinion！", (string)As(f.User1, "handle_process", Run(f, rec, "STATUS", "1"))["ErrorString"]);
            Ok(f.User1, "handle_process", Run(f, rec, "STATUS", "1", "OPINION", "同意"));
            Assert.Equal("审核中的数据无法回撤！", (string)As("admin", "cancel_process", Run(f, rec))["ErrorString"]);
            // The last login was the admin's at the line above; passing the form report instead of
            // the list report finds no flow, because the flow is bound to ListRpt.
            Assert.Equal("无 flow！", (string)server.Call("submit_process", "RPTID", f.FormRpt.ToString(), "ID", rec.ToString())["ErrorString"]);
            // None of the refused calls moved the record: it still waits at node 3 after the first
            // approval.
            Assert.Equal("2/3/3 1:1 2:1", State(f, rec));
        }
    }
}
