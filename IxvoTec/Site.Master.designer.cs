namespace IxvoTec
{
    public partial class SiteMaster
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder HeadContent;

        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;

        protected global::System.Web.UI.WebControls.LoginView HeadLoginView;

        protected global::System.Web.UI.WebControls.Menu NavigationMenu;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    }
}
