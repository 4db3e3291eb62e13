namespace sysavio.biz.depart
{
    public partial class useradd
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.SELBOX selbox1;
    }
}
