/*
 * Page class with an empty Page_Load; its only user control is one DELBOX instance.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace sysavio.biz.table
{
    public partial class tablelist : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           
        }
    }
}
