namespace sysavio.biz.app
{
    public partial class importforapp
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm forms;
    }
}
