/*
 * Page that exposes the user's claims identity and the thread's claims principal to data binding.
 * Page_Load captures both by casting and then calls DataBind. IdentityInfo and Claims therefore
 * work only after load, and only when the user's identity is an IClaimsIdentity.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.IdentityModel.Claims;
using System.Threading;
using System.Security.Principal;

namespace WebAppClaimBased
{
    public partial class About : Page
    {
        public IClaimsIdentity Identity { get; private set; }
        public IClaimsPrincipal Principal { get; private set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            Identity = User.Identity as IClaimsIdentity;
            Principal = Thread.CurrentPrincipal as IClaimsPrincipal;
            // Runs after both properties are set, so binding expressions see the values of this
            // request.
            this.DataBind();
        }
        public string IdentityInfo
        {
            get
            {
                // A null Actor is formatted as empty text, for example "User: {name} - Auth: True
                // - Actor: - Type: {type}".
                return string.Format(
                    "User: {0} - Auth: {1} - Actor:{2} - Type: {3}",
                    Identity.Name,
                    Identity.IsAuthenticated,
                    Identity.Actor,
                    Identity.AuthenticationType
                    );
            }
        }
        public ClaimCollection Claims
        {
            get
            {
                return Identity.Claims;
            }
        }
    }
}
