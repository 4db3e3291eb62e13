namespace sysavio.biz.app
{
    public partial class manageforapp
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.APP_TOP topnav;
    }
}
