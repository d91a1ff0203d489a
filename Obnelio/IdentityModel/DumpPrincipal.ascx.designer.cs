namespace Obnelio.IdentityModel
{
    public partial class DumpPrincipal
    {
        protected global::System.Web.UI.WebControls.Repeater PrincipalRepeater;
    }
}
