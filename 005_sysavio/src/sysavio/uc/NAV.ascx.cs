/*
 * A navigation control that holds the current menu and submenu ids and returns class or style text
 * for the markup: curNav for the selected menu, cur for the selected submenu, and display:block
 * for that menu's submenu list. The ids must be set before rendering, since the helpers only
 * compare against them.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace sysavio.uc
{
    public partial class NAV : System.Web.UI.UserControl
    {
        /// <summary>
        /// Both ids default to 0, so a menu or submenu with id 0 is treated as selected unless the
        /// page sets these.
        /// </summary>
        private int _MenuID = 0;
        private int _SubMenuID = 0;

        public int MenuID
        {
            get
            {
                return _MenuID;
            }
            set
            {
                _MenuID = value;
            }
        }
        public int SubMenuID
        {
            get
            {
                return _SubMenuID;
            }
            set
            {
                _SubMenuID = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        public string IS_SelectMenu(int menuID)
        {
            if (_MenuID == menuID)
            {
                return "curNav";
            }
            return string.Empty;
        }

        public string IS_SubMenuDisplay(int menuID)
        {
            if (_MenuID == menuID)
            {
                return "style=\"display:block\"";
            }
            return string.Empty;
        }

        public string IS_SubMenuCur(int subMenuID)
        {
            if (SubMenuID == subMenuID)
            {
                return "cur";
            }
            return string.Empty;
        }
    }
}
