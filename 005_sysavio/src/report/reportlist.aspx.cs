/*
 * Code-behind whose Page_Load is empty, for a page holding a single DELBOX control.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace sysavio.biz.report
{
    public partial class reportlist : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           
        }
    }
}
