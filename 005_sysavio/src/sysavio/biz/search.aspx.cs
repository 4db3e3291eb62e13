/*
 * Empty Page_Load; the page carries a TOP control topnav and a NAV leftnav.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace sysavio.biz
{
    public partial class search : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           
        }
    }
}
