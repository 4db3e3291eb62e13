/*
 * Exercises the department, user, person and keyword-search endpoints on the shared test server.
 * Each fact logs in, adds its own rows with names carrying an eight-character Guid suffix, and
 * checks the stored values through the matching view, query or fetch call. Id and View assert
 * success before reading Data[0], so a server error fails the fact with its ErrorString, while
 * Refused asserts the opposite: a failure with one exact message. The last two facts gather the
 * validation and permission refusals, some of them after logging in as a freshly added user.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Departments, users, persons and the designer search (issue 7).
    /// </summary>
    [Collection("server")]
    public class OrgTests
    {
        readonly TestServer server;

        public OrgTests(TestServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Eight hex digits from a fresh Guid; queries filter by this suffix, so rows left by other
        /// facts in the same database do not change the counts.
        /// </summary>
        static string Uniq()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Fails the fact with the server's ErrorString unless Success is true, then returns
        /// Data[0], the id of the added or edited row.
        /// </summary>
        static int Id(JObject answer)
        {
            Assert.True((bool)answer["Success"], (string)answer["ErrorString"]);
            return (int)answer["Data"][0];
        }

        /// <summary>
        /// pid defaults to 1; the code BMBM is "C" plus the name, so a department named "V"+u gets
        /// the code "CV"+u.
        /// </summary>
        int Depart(string name, int pid = 1)
        {
            return Id(server.Call("add_depart", "PID", pid.ToString(), "BMMC", name, "BMBM", "C" + name, "SORT", "1"));
        }

        /// <summary>
        /// Every user added here has USERTYPE 1; roles is a comma-separated id list passed on as
        /// ROLES.
        /// </summary>
        int User(string login, string cnname, int depart, string roles)
        {
            return Id(server.Call("add_user", "PID", depart.ToString(), "DLM", login, "ZWM", cnname, "USERTYPE", "1", "ROLES", roles));
        }

        int Role(string name)
        {
            return Id(server.Call("add_role", "NAME", name));
        }

        /// <summary>
        /// The extra arguments are key/value pairs appended after name, so Person(n, "edu", "3")
        /// posts name=n and edu=3.
        /// </summary>
        int Person(string name, params string[] more)
        {
            return Id(server.Call("add_person", new[] { "name", name }.Concat(more).ToArray()));
        }

        /// <summary>
        /// Asserts success before reading, so a missing row fails here rather than on a null Data.
        /// </summary>
        JToken View(string optype, int id)
        {
            JObject answer = server.Call(optype, "ID", id.ToString());
            Assert.True((bool)answer["Success"], (string)answer["ErrorString"]);
            return answer["Data"][0];
        }

        /// <summary>
        /// Both the failure flag and the exact ErrorString have to match.
        /// </summary>
        static void Refused(JObject answer, string message)
        {
            Assert.False((bool)answer["Success"]);
            Assert.Equal(message, (string)answer["ErrorString"]);
        }

        [Fact]
        public void Add_depart_adds_and_edits_departments()
        {
            server.Login();
            string u = Uniq();
            // The child is added under the parent, which gives FULLNAME its two parts.
            int parent = Depart("P" + u), child = Depart("C" + u, parent);
            // Passing ID edits the row in place, and the answer must carry the same id.
            Assert.Equal(child, Id(server.Call("add_depart", "ID", child.ToString(), "BMMC", "D" + u, "BMBM", "E" + u, "SORT", "5", "NOTE", "n")));
            JToken d = View("view_depart", child);
            // FULLNAME joins the parent's and child's names with a backslash, and VER reads 2
            // after the one edit.
            Assert.Equal(new object[] { "D" + u, "P" + u + "\\D" + u, "E" + u, 5, parent, 2 },
                new object[] { (string)d["NAME"], (string)d["FULLNAME"], (string)d["CODE"], (int)d["SORT"], (int)d["PID"], (int)d["VER"] });
        }

        [Fact]
        public void View_depart_shows_a_department()
        {
            server.Login();
            string u = Uniq();
            JToken d = View("view_depart", Depart("V" + u));
            // A department added with the default pid reads PID 1 and STATUS 1.
            Assert.Equal(new object[] { "V" + u, "CV" + u, 1, 1 }, new object[] { (string)d["NAME"], (string)d["CODE"], (int)d["PID"], (int)d["STATUS"] });
        }

        [Fact]
        public void Fetch_depart_list_gives_the_tree_or_the_named_departments()
        {
            server.Login();
            string u = Uniq();
            int parent = Depart("P" + u), child = Depart("C" + u, parent);
            // Without NAME the whole tree comes back, each node carrying its parent id.
            JToken node = server.Call("fetch_depart_list")["Data"].Single(n => (int)n["Id"] == child);
            Assert.Equal("C" + u + "|" + parent, node["Name"] + "|" + node["PID"]);
            // With NAME only matching departments come back, and PID then reads 0 instead of the
            // real parent.
            JArray named = (JArray)server.Call("fetch_depart_list", "NAME", "C" + u)["Data"];
            Assert.Equal(child + "|0", named.Single()["Id"] + "|" + named.Single()["PID"]);
        }

        [Fact]
        public void Query_depart_pages_by_keyword_and_sorts_by_name()
        {
            server.Login();
            string u = Uniq();
            Depart("A" + u);
            Depart("B" + u);
            // ORDERTYPE 0 sorts by name descending, so "B" comes before "A".
            JObject page = server.Call("query_depart", "KEYWORD", u, "ORDERBY", "1", "ORDERTYPE", "0", "PAGEINDEX", "1");
            Assert.Equal(2, (int)page["Total"]);
            Assert.Equal(new[] { "B" + u, "A" + u }, page["Data"].Select(d => (string)d["NAME"]));
        }

        [Fact]
        public void Del_depart_deletes_a_department()
        {
            server.Login();
            int id = Depart("X" + Uniq());
            Assert.True((bool)server.Call("del_depart", "ID", id.ToString())["Success"]);
            // Once deleted, the department is not found by view_depart.
            Refused(server.Call("view_depart", "ID", id.ToString()), "未找到！");
        }

        [Fact]
        public void Add_user_adds_and_edits_a_user_in_a_department_with_roles()
        {
            server.Login();
            string u = Uniq();
            int depart = Depart("D" + u), role = Role("R" + u);
            // The role list also holds 999999, an id given no role by this fact, and the add still
            // succeeds.
            int id = User("u" + u, "N" + u, depart, role + ",999999");
            // The edit changes the Chinese name, sets USERTYPE 2 and keeps one role; USERTYPE 2
            // reads back below as ISADMIN 1.
            Assert.Equal(id, Id(server.Call("add_user", "ID", id.ToString(), "PID", depart.ToString(), "DLM", "u" + u, "ZWM", "M" + u, "USERTYPE", "2", "ROLES", role.ToString())));
            JToken user = View("view_user", id);
            Assert.Equal(new object[] { "M" + u, depart, role + "#R" + u, 1, 2 },
                new object[] { (string)user["CNNAME"], (int)user["DEPARTID"], (string)user["ROLEIDS"], (int)user["ISADMIN"], (int)user["VER"] });
            // A new user can log in with the default password that the other facts also use.
            Assert.True((bool)server.Login("u" + u, "123456")["Success"]);
        }

        [Fact]
        public void View_user_names_roles_and_department()
        {
            server.Login();
            string u = Uniq();
            int depart = Depart("D" + u), role = Role("R" + u);
            JObject answer = server.Call("view_user", "ID", User("v" + u, "N" + u, depart, role.ToString()).ToString());
            // MSG carries the department name, and ROLEIDS comes back as id#name.
            Assert.Equal("D" + u, (string)answer["MSG"]);
            Assert.Equal("v" + u + "|" + role + "#R" + u, answer["Data"][0]["LOGINNAME"] + "|" + answer["Data"][0]["ROLEIDS"]);
        }

        [Fact]
        public void Query_user_pages_by_keyword_and_sorts_by_chinese_name()
        {
            server.Login();
            string u = Uniq();
            int role = Role("R" + u);
            User("a" + u, "B" + u, 1, role.ToString());
            User("b" + u, "A" + u, 1, role.ToString());
            // Both directions are checked, 1 ascending and 0 descending; the Chinese names cross
            // the login names ("a" has "B"), so sorting by login name would give the opposite
            // order.
            foreach (string order in new[] { "1", "0" })
            {
                JObject page = server.Call("query_user", "KEYWORD", u, "ORDERBY", "1", "ORDERTYPE", order, "PAGEINDEX", "1");
                Assert.True((bool)page["Success"], (string)page["ErrorString"]);
                Assert.Equal(2, (int)page["Total"]);
                Assert.Equal(order == "1" ? new[] { "A" + u, "B" + u } : new[] { "B" + u, "A" + u }, page["Data"].Select(d => (string)d["CNNAME"]));
            }
        }

        [Fact]
        public void Fetch_depart_user_list_puts_users_under_their_departments()
        {
            server.Login();
            string u = Uniq();
            int depart = Depart("D" + u), id = User("t" + u, "N" + u, depart, Role("R" + u).ToString());
            // Nodes of Type 1 are users: Name reads "CNNAME(login)", PID holds the department id,
            // and More reads "1" for the new user.
            JToken[] users = server.Call("fetch_depart_user_list")["Data"].Where(n => (int)n["Type"] == 1).ToArray();
            JToken node = users.Single(n => (int)n["BizID"] == id);
            Assert.Equal("N" + u + "(t" + u + ")|" + depart + "|1", node["Name"] + "|" + node["PID"] + "|" + node["More"]);
            // User id 1 reads "0" in More, unlike the new user.
            Assert.Equal("0", (string)users.Single(n => (int)n["BizID"] == 1)["More"]);
        }

        [Fact]
        public void Del_user_deletes_a_user()
        {
            server.Login();
            string u = Uniq();
            int id = User("d" + u, "N" + u, 1, Role("R" + u).ToString());
            Assert.True((bool)server.Call("del_user", "ID", id.ToString())["Success"]);
            Refused(server.Call("view_user", "ID", id.ToString()), "未找到！");
        }

        [Fact]
        public void Add_person_adds_and_edits_a_person()
        {
            server.Login();
            string u = Uniq();
            int id = Person("P" + u, "edu", "3");
            // Passing id edits instead of adding; bak3 sent as "a%20b" comes back as "a b".
            Assert.Equal(id, Person("Q" + u, "id", id.ToString(), "edu", "4", "bak3", "a%20b"));
            JToken p = View("view_person", id);
            Assert.Equal("Q" + u + "|4|a b", p["name"] + "|" + p["edu"] + "|" + p["bak3"]);
        }

        [Fact]
        public void View_person_resolves_education_and_departments()
        {
            server.Login();
            string u = Uniq();
            int depart = Depart("D" + u);
            // edu and edu2 take codes that come back as texts; bak1 and bak2 take department ids,
            // and the list "1,depart" comes back as both names joined by a comma.
            JToken p = View("view_person", Person("P" + u, "edu", "5", "edu2", "6", "bak1", depart.ToString(), "bak2", "1," + depart));
            Assert.Equal(new[] { "本科", "硕士", "D" + u, "本单位,D" + u },
                new[] { (string)p["edu_text"], (string)p["edu_text2"], (string)p["departnames"], (string)p["departnames2"] });
        }

        [Fact]
        public void Query_person_pages_by_name_and_sorts_by_name()
        {
            server.Login();
            string u = Uniq();
            Person("A" + u);
            Person("B" + u);
            // The filter key here is NAME rather than KEYWORD; ORDERTYPE 0 again gives names
            // descending.
            JObject page = server.Call("query_person", "NAME", u, "ORDERBY", "1", "ORDERTYPE", "0", "PAGEINDEX", "1");
            Assert.Equal(2, (int)page["Total"]);
            Assert.Equal(new[] { "B" + u, "A" + u }, page["Data"].Select(d => (string)d["name"]));
        }

        [Fact]
        public void Del_person_deletes_a_person()
        {
            server.Login();
            int id = Person("X" + Uniq());
            Assert.True((bool)server.Call("del_person", "ID", id.ToString())["Success"]);
            Refused(server.Call("view_person", "ID", id.ToString()), "未找到！");
        }

        [Fact]
        public void Search_finds_the_designer_records_by_keyword()
        {
            server.Login();
            string u = Uniq();
            Depart("S" + u);
            Role("R" + u);
            JObject found = server.Call("search", "KEYWORD", u);
            // The answer's order is not relied on: the "Module:Content" pairs are sorted before
            // comparing.
            Assert.Equal(new[] { "角色:R" + u, "部门:S" + u }, found["Data"].Select(i => i["Module"] + ":" + i["Content"]).OrderBy(s => s));
        }

        [Fact]
        public void Department_jobs_refuse_empty_names_unknown_parents_and_other_owners()
        {
            server.Login();
            string u = Uniq();
            // Three input checks: an empty name, a parent id with no department, and a SORT that
            // is not a number.
            Refused(server.Call("add_depart", "BMMC", ""), "请输入部门名称!");
            Refused(server.Call("add_depart", "PID", "999999", "BMMC", "X"), "无此PID!");
            Refused(server.Call("add_depart", "BMMC", "X", "SORT", "x"), "排序号格式不对!");
            int id = Depart("O" + u);
            User("o" + u, "N" + u, 1, Role("R" + u).ToString());
            // The new user holds only the new role and did not add the department, so all three
            // department calls answer not-found for it.
            server.Login("o" + u, "123456");
            Refused(server.Call("view_depart", "ID", id.ToString()), "未找到！");
            Refused(server.Call("del_depart", "ID", id.ToString()), "未找到！");
            Refused(server.Call("add_depart", "ID", id.ToString(), "BMMC", "X"), "未找到！");
        }

        [Fact]
        public void User_and_person_jobs_refuse_missing_or_taken_values()
        {
            server.Login();
            string u = Uniq();
            string role = Role("R" + u).ToString();
            int self = User("w" + u, "N" + u, 1, role);
            // Each missing value has its own message: login name, then user type, then roles.
            Refused(server.Call("add_user", "DLM", "", "USERTYPE", "1", "ROLES", role), "请输入登录名!");
            Refused(server.Call("add_user", "DLM", "x" + u, "ROLES", role), "请选择用户类型!");
            Refused(server.Call("add_user", "DLM", "x" + u, "USERTYPE", "1"), "请选择角色!");
            // The login name is the one already taken by the user added above.
            Refused(server.Call("add_user", "DLM", "w" + u, "USERTYPE", "1", "ROLES", role), "登录名重复!");
            // User id 1 is refused with a message of its own.
            Refused(server.Call("del_user", "ID", "1"), "超级管理员用户不能删除！");
            server.Login("w" + u, "123456");
            // Logged in as the new user, deleting its own id is refused.
            Refused(server.Call("del_user", "ID", self.ToString()), "当前用户不能删除自己！");
            // An empty person name is refused even while logged in as the new user.
            Refused(server.Call("add_person", "name", ""), "请输入人员姓名!");
        }
    }
}
