/*
 * A top navigation control that gives the curNav class to the menu whose id equals MenuId.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace sysavio.uc
{
    public partial class APP_TOP : System.Web.UI.UserControl
    {
        /// <summary>
        /// The int.MinValue default means no ordinary menu id matches, so nothing is marked until
        /// MenuId is set.
        /// </summary>
        private int _MenuID = int.MinValue;

        public int MenuId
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
    }
}
