/*
 * Login page that passes the incoming ReturnUrl on to the registration link.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebAppClaimBased.Account
{
    public partial class Login : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The value is URL-encoded so it stays a single query parameter. A missing ReturnUrl
            // leaves the parameter empty.
            RegisterHyperLink.NavigateUrl = "Register.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.QueryString["ReturnUrl"]);
        }
    }
}
