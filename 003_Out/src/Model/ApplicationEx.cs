/*
 * Wraps a resource record as an application entry with two extra counters. The constructor copies
 * sixteen properties from a given Org_resource. TBLCOUNT and RPTCOUNT are not taken from that
 * record.
 */
namespace Model
{
    public class ApplicationEx : Org_resource
    {
        public ApplicationEx(Org_resource org_Resource)
        {
            // A null argument throws at this first read. A property added to Org_resource keeps
            // its default here until a line copying it is added.
            this.ID = org_Resource.ID;
            this.NAME = org_Resource.NAME;
            this.CODE = org_Resource.CODE;
            this.NOTE = org_Resource.NOTE;
            this.ICON = org_Resource.ICON;
            this.SORT = org_Resource.SORT;
            this.REPORTID = org_Resource.REPORTID;
            this.ACTIONTYPE = org_Resource.ACTIONTYPE;
            this.PID = org_Resource.PID;
            this.RESOURCETYPE = org_Resource.RESOURCETYPE;
            this.TEMPLATENAME = org_Resource.TEMPLATENAME;
            this.FUNNAME = org_Resource.FUNNAME;
            this.GUID = org_Resource.GUID;
            this.ADDTIME = org_Resource.ADDTIME;
            this.EDITTIME = org_Resource.EDITTIME;
            this.USERID = org_Resource.USERID;
        }
        /// <summary>
        /// Both counts start at 0 and nothing in this class computes them, so the caller has to set
        /// them.
        /// </summary>
        public int TBLCOUNT { get; set; }
        public int RPTCOUNT { get; set; }
    }
}
