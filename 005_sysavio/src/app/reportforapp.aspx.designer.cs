namespace sysavio.biz.app
{
    public partial class reportforapp
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.SELBOX selbox1;
        protected global::sysavio.uc.DELBOX delbox1;
        protected global::sysavio.uc.APP_QUERY query1;
    }
}
