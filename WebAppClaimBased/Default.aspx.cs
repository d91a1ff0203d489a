/*
 * Home page code-behind whose Page_Load does nothing, leaving the page to its markup.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Microsoft.IdentityModel.SecurityTokenService;

namespace WebAppClaimBased
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
