namespace Obnelio.IdentityModel
{
    public partial class DumpIdentity
    {
        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.Repeater IdentityRepeater;
    }
}
