/*
 * Sets up the login page so its register link keeps the caller's return URL.
 */
using System;

namespace IxvoTec.Account
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // URL-encoding keeps the return path as a single query value; when ReturnUrl is absent
            // the link ends in an empty ReturnUrl=.
            RegisterHyperLink.NavigateUrl = "Register.aspx?ReturnUrl=" + System.Web.HttpUtility.UrlEncode(Request.QueryString["ReturnUrl"]);
        }
    }
}
