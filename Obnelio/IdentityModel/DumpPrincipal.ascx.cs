/*
 * User control that lists the current thread's claims principal through PrincipalRepeater.
 * Principal is read from Thread.CurrentPrincipal on first access and then cached. OtherIdentities
 * gives every identity after the first. The repeater is data-bound in OnInit before the base Init
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Threading;

using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.Claims;

namespace Obnelio.IdentityModel
{
    public partial class DumpPrincipal : System.Web.UI.UserControl
    {
        IClaimsPrincipal _Principal;

        public IClaimsPrincipal Principal
        {
            get
            {
                if (_Principal == null) _Principal = Thread.CurrentPrincipal as IClaimsPrincipal;

                return _Principal;
            }
        }

        public IEnumerable<IClaimsIdentity> OtherIdentities
        {
            get
            {
                // Needs a claims principal on the thread. Skip(1) drops the first identity, so a
                // principal with only one identity gives an empty sequence.
                return Principal.Identities.Skip(1);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected override void OnInit(EventArgs e)
        {
            PrincipalRepeater.DataBind();
            base.OnInit(e);
        }
    }
}
