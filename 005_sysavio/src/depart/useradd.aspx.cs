/*
 * Code-behind with an empty Page_Load for a page holding a single SELBOX control.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace sysavio.biz.depart
{
    public partial class useradd : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           
        }
    }
}
