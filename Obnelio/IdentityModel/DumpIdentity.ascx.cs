/*
 * User control that lists a claims identity through IdentityRepeater. The identity comes from
 * DataSource when one is assigned. Otherwise Identity reads it from the page user on first access.
 * OnInit data-binds the repeater and then runs the base Init.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Tokens;

namespace Obnelio.IdentityModel
{
    public partial class DumpIdentity : System.Web.UI.UserControl
    {
        IClaimsIdentity _Identity;
        public IClaimsIdentity Identity
        {
            get
            {
                // The identity is cached only after a cast that succeeds. If the user's identity
                // is not an IClaimsIdentity, the field stays null and the cast is tried again on
                // every read.
                if (_Identity == null) _Identity = this.Page.User.Identity as IClaimsIdentity;
                return _Identity;
            }
        }
        public object DataSource
        {
            get
            {
                // Returns the field as it is, without the Identity getter's fallback to the page
                // user.
                return _Identity;
            }
            set
            {
                // A value that is not an IClaimsIdentity sets the field to null instead of
                // throwing.
                _Identity = value as IClaimsIdentity;
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        protected override void OnInit(EventArgs e)
        {
            IdentityRepeater.DataBind();
            base.OnInit(e);
        }
    }
}
