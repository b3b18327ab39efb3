namespace Site_Interface.Ralsatia
{
    public partial class Test
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
