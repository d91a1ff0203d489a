/*
 * Drives the registration wizard: on load it takes the destination from the ReturnUrl query value,
 * and once the wizard creates a user it signs that user in and redirects. The redirect goes to
 * that destination only if it is a local path, and otherwise to the site root.
 */
using System;

namespace IxvoTec.Account
{
    public partial class Register : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Stored as given here; RegisterUser_CreatedUser checks it before any redirect uses
            // it.
            RegisterUser.ContinueDestinationPageUrl = Request.QueryString["ReturnUrl"];
        }

        protected void RegisterUser_CreatedUser(object sender, EventArgs e)
        {
            // A session-only cookie signs in the new user, so the page they land on already treats
            // them as authenticated.
            System.Web.Security.FormsAuthentication.SetAuthCookie(RegisterUser.UserName, false /* createPersistentCookie */);

            string continueUrl = RegisterUser.ContinueDestinationPageUrl;
            // Only a path with a single leading slash is kept; "//host" or "/\host" is read by
            // browsers as another host, so, like null or "page.aspx", it falls back to "~/".
            if (String.IsNullOrEmpty(continueUrl) || !continueUrl.StartsWith("/") || continueUrl.StartsWith("//") || continueUrl.StartsWith("/\\"))
            {
                continueUrl = "~/";
            }
            Response.Redirect(continueUrl);
        }
    }
}
