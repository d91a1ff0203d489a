/*
 * Tests the claims-based relying-party site on port 8082. An unauthenticated request goes to the
 * issuer's login, and after logging in the returned form is submitted to carry the token back to
 * the site. Further tests cover sign-out, ReturnUrl on registration, password changes, and
 * rejecting a token signed with another issuer's certificate.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Tokens;
using Obnelio.IdentityModel;
using Xunit;

namespace Security.Tests
{
    public class WebAppClaimBasedTests
    {
        const string Site = "http://localhost:8082/";

        static Browser SignedIn(string user)
        {
            // LogIn ends on the issuer's page with the token form, and the bare Submit posts it,
            // following redirects; these accounts use their user name as password.
            return new Browser().Get(Site + "About.aspx").LogIn(user, user).Submit();
        }

        [Fact]
        public void AboutShowsTheClaimsIxvoTecIssued()
        {
            var browser = new Browser().Get(Site + "About.aspx");
            Assert.StartsWith("http://localhost:8081/Account/Login.aspx", browser.Url.AbsoluteUri);
            browser.LogIn("pippo", "pippo").Submit();
            Assert.Equal(Site + "About.aspx", browser.Url.AbsoluteUri);
            Assert.Contains("User: pippo - Auth: True - Actor: - Type: Federation", browser.Page);
            Assert.Contains(ClaimTypes.Role + ": User", browser.Page);
            Assert.Contains("http://Obnelio/QuotationClass: ", browser.Page);
            Assert.Contains("http://Obnelio/Something: ", browser.Page);
        }

        [Fact]
        public void SignOutLeavesAnAnonymousUser()
        {
            // Sign-out ends on the issuer's login page, and a later request for About.aspx is sent
            // there again.
            var browser = SignedIn("pippo").Get(Site + "?wa=wsignout1.0");
            Assert.StartsWith("http://localhost:8081/Account/Login.aspx", browser.Url.AbsoluteUri);
            Assert.StartsWith("http://localhost:8081/Account/Login.aspx", browser.Get(Site + "About.aspx").Url.AbsoluteUri);
        }

        [Theory]
        [InlineData("/About.aspx", "/About.aspx")]
        [InlineData("//other.example/", "/")]
        public void RegisterReturnsOnlyToALocalUrl(string returnUrl, string location)
        {
            var browser = new Browser().Get(Site + "Account/Register.aspx?ReturnUrl=" + WebUtility.UrlEncode(returnUrl))
                .Register("user" + Guid.NewGuid().ToString("N"), follow: false);
            Assert.Equal(HttpStatusCode.Found, browser.Status);
            Assert.Equal(location, browser.Location.OriginalString);
        }

        [Fact]
        public void ASignedInUserChangesThePassword()
        {
            var browser = SignedIn("alice").Get(Site + "Account/ChangePassword.aspx").ChangePassword("alice", "alice2");
            Assert.Contains("Your password has been changed", browser.Page);
            Assert.Equal(HttpStatusCode.OK, new Browser().Get(Site + "Account/Login.aspx").LogIn("alice", "alice").Status);
            // The old password re-renders the login page with 200, while the new one answers 302
            // because redirects are not followed.
            Assert.Equal(HttpStatusCode.Found, new Browser().Get(Site + "Account/Login.aspx").LogIn("alice", "alice2", follow: false).Status);
        }

        [Fact]
        public void ATokenSignedByAnotherIssuerIsRefused()
        {
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "pippo") }, null);
            // The token is signed with the AldaDorSTS certificate from the local machine store, so
            // that certificate has to be installed.
            var token = ClaimsToken.Write("AldaDor", Site, identity, CertificateHelper.GetCertificate(StoreName.My, StoreLocation.LocalMachine, "CN=AldaDorSTS"));
            // Posts the forged token as a wsignin1.0 response through the login page's form, which
            // shows whether the site checks who signed it.
            var browser = new Browser().Get(Site + "Account/Login.aspx").Submit(false, "wa", "wsignin1.0", "wresult", token, "wctx", "/About.aspx");
            Assert.Equal(HttpStatusCode.InternalServerError, browser.Status);
            Assert.Contains("The token&#39;s issuer CN=AldaDorSTS is not trusted", browser.Page);
        }
    }
}
