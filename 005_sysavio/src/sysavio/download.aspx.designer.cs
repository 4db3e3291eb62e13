namespace sysavio
{
    public partial class download
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
