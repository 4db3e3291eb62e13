namespace sysavio.biz
{
    public partial class search
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.TOP topnav;
        protected global::sysavio.uc.NAV leftnav;
    }
}
