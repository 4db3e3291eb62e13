namespace sysavio.biz.setting
{
    public partial class log
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.QUERY query1;
    }
}
