/*
 * Runs the passive WS-Federation issuer on port 8081 end to end through Browser. A wsignin1.0
 * request for the relying party on 8082 bounces to the login page. After logging in, the page
 * holds a form posting to the relying party, with wresult carrying a signed token and wctx echoing
 * the requested page. Other tests cover wrong passwords, unknown realms or actions, sign-out
 * replies, and registering or changing a password on the issuer's own account pages.
 */
using System;
using System.Net;
using Xunit;

namespace Security.Tests
{
    public class IxvoTecTests
    {
        const string Federation = "http://localhost:8081/Federation.ashx?wa=";
        /// <summary>
        /// wtrealm is the URL-encoded relying-party address and wctx is the page to return to; the
        /// tests look for both in the resulting form.
        /// </summary>
        const string SignIn = Federation + "wsignin1.0&wtrealm=http%3a%2f%2flocalhost%3a8082%2f&wctx=%2fAbout.aspx";

        [Fact]
        public void SignInPostsATokenWithTheAccountsClaimsToTheRelyingParty()
        {
            var browser = new Browser().Get(SignIn);
            Assert.StartsWith("http://localhost:8081/Account/Login.aspx", browser.Url.AbsoluteUri);
            browser.LogIn("pippo", "pippo");
            Assert.Contains("<form method=\"POST\" action=\"http://localhost:8082/\">", browser.Page);
            Assert.Contains("name=\"wctx\" value=\"/About.aspx\"", browser.Page);
            // The token sits HTML-encoded inside a hidden field, so the page is decoded before its
            // XML is searched.
            var token = WebUtility.HtmlDecode(browser.Page);
            Assert.Contains("<Token Issuer=\"IxvoTec\" Audience=\"http://localhost:8082/\"", token);
            Assert.Contains("claims/name\" ValueType=\"http://www.w3.org/2001/XMLSchema#string\">pippo</Claim>", token);
            Assert.Contains("claims/role\" ValueType=\"http://www.w3.org/2001/XMLSchema#string\">User</Claim>", token);
            Assert.Contains("<Claim Type=\"http://Obnelio/QuotationClass\"", token);
            Assert.Contains("<Claim Type=\"http://Obnelio/Something\"", token);
            Assert.Contains("<SignatureValue>", token);
        }

        [Fact]
        public void AWrongPasswordStaysOnTheLoginPage()
        {
            var browser = new Browser().Get(SignIn).LogIn("pippo", "wrong");
            Assert.StartsWith("http://localhost:8081/Account/Login.aspx", browser.Url.AbsoluteUri);
            // wresult is the field that carries the token, so its absence means no token was
            // issued.
            Assert.DoesNotContain("wresult", browser.Page);
        }

        [Theory]
        [InlineData("wsignin1.0&wtrealm=http%3a%2f%2flocalhost%3a9999%2f", "The AppliesTo address http://localhost:9999/ is not configured")]
        [InlineData("other", "The action &#39;other&#39; (Request.QueryString[&#39;wa&#39;]) is unexpected.")]
        public void AnUnconfiguredRealmOrAnUnknownActionIsAnError(string query, string message)
        {
            // The cookie jar keeps the session from the login, so the second Get reaches the
            // federation handler as a signed-in user.
            var browser = new Browser().Get(SignIn).LogIn("pippo", "pippo").Get(Federation + query);
            Assert.Equal(HttpStatusCode.InternalServerError, browser.Status);
            Assert.Contains(message, browser.Page);
        }

        [Fact]
        public void SignOutEndsTheSessionAndGoesToAReplyOfTheRelyingParty()
        {
            var browser = new Browser().Get(SignIn).LogIn("pippo", "pippo");
            // Redirects are not followed, so Location shows where sign-out sends the browser; a
            // reply outside the relying party gets no Location at all.
            browser.Get(Federation + "wsignout1.0&wreply=http%3a%2f%2fother.example%2f", follow: false);
            Assert.Null(browser.Location);
            browser.Get(SignIn).LogIn("pippo", "pippo").Get(Federation + "wsignout1.0&wreply=http%3a%2f%2flocalhost%3a8082%2f", follow: false);
            Assert.Equal(new Uri("http://localhost:8082/"), browser.Location);
            // After sign-out the session is gone, so a new sign-in request lands on the login page
            // again.
            Assert.StartsWith("http://localhost:8081/Account/Login.aspx", browser.Get(SignIn).Url.AbsoluteUri);
        }

        [Fact]
        public void ANewlyRegisteredUserCanLogIn()
        {
            // A new name for each run, so the registration does not collide with an existing user.
            var name = "user" + Guid.NewGuid().ToString("N");
            var browser = new Browser().Get("http://localhost:8081/Account/Register.aspx?ReturnUrl=http%3a%2f%2fother.example%2f").Register(name, follow: false);
            // Location may be relative, so it is resolved against Url. The foreign ReturnUrl is
            // not used, and the user ends at the site root.
            Assert.Equal("http://localhost:8081/", new Uri(browser.Url, browser.Location).AbsoluteUri);
            browser = new Browser().Get("http://localhost:8081/Account/Login.aspx").LogIn(name, "secret");
            Assert.Equal("http://localhost:8081/default.aspx", browser.Url.AbsoluteUri);
            Assert.Contains(">" + name + "<", browser.Page);
        }

        [Fact]
        public void AUserRegisteredOnSignInGetsATokenWithTheirName()
        {
            var name = "user" + Guid.NewGuid().ToString("N");
            // ReturnUrl is the sign-in request's path and query, so following the redirects after
            // registering goes straight into sign-in and yields a token.
            var browser = new Browser().Get("http://localhost:8081/Account/Register.aspx?ReturnUrl=" + WebUtility.UrlEncode(new Uri(SignIn).PathAndQuery)).Register(name);
            var token = WebUtility.HtmlDecode(browser.Page);
            Assert.Contains("claims/name\" ValueType=\"http://www.w3.org/2001/XMLSchema#string\">" + name + "</Claim>", token);
            Assert.Contains("<SignatureValue>", token);
        }

        [Fact]
        public void AfterAChangeOnlyTheNewPasswordLogsIn()
        {
            var browser = new Browser().Get("http://localhost:8081/Account/ChangePassword.aspx").LogIn("carlo", "carlo").ChangePassword("carlo", "carlo2");
            Assert.Contains("Your password has been changed", browser.Page);
            // Each check uses a new Browser, so no session from the password change carries over.
            Assert.DoesNotContain("wresult", new Browser().Get(SignIn).LogIn("carlo", "carlo").Page);
            Assert.Contains("wresult", new Browser().Get(SignIn).LogIn("carlo", "carlo2").Page);
        }
    }
}
