/*
 * Registration page that signs a new user in with a forms cookie and then redirects, accepting
 * only local return URLs. Page_Load copies a local ReturnUrl into the wizard's continue URL. The
 * CreatedUser handler checks that URL again and falls back to the site root.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;

namespace WebAppClaimBased.Account
{
    public partial class Register : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string returnUrl = Request.QueryString["ReturnUrl"];
            RegisterUser.ContinueDestinationPageUrl = IsLocalUrl(returnUrl) ? returnUrl : null;
        }

        protected void RegisterUser_CreatedUser(object sender, EventArgs e)
        {
            FormsAuthentication.SetAuthCookie(RegisterUser.UserName, false /* createPersistentCookie */);

            string continueUrl = RegisterUser.ContinueDestinationPageUrl;
            // An empty or non-local continue URL is replaced, so the redirect always stays within
            // the site.
            if (String.IsNullOrEmpty(continueUrl) || !IsLocalUrl(continueUrl))
            {
                continueUrl = "~/";
            }
            Response.Redirect(continueUrl);
        }

        private static bool IsLocalUrl(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return false;
            }
            // Example: "/home" passes. "//host" and "/\host" fail because their second character
            // is a slash or a backslash.
            if (url[0] == '/')
            {
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }
            // Example: "~/" and "~/page" pass. "~", "~//x", "~\x" and relative paths such as
            // "page.aspx" fail.
            return url.Length > 1 && url[0] == '~' && url[1] == '/'
                && (url.Length == 2 || (url[2] != '/' && url[2] != '\\'));
        }
    }
}
