/*
 * User control whose Page_Load does nothing; the class carries no server-side logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace sysavio.uc
{
    public partial class QUERY : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
