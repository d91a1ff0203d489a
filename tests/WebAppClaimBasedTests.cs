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
            var browser = SignedIn("pippo").Get(Site + "?wa=wsignout1.0");
            Assert.StartsWith("http://localhost:8081/Account/Login.aspx", browser.Url.AbsoluteUri);
            Assert.StartsWith("http://localhost:8081/Account/Login.aspx", browser.Get(Site + "About.aspx").Url.AbsoluteUri);
        }

        [Theory]
        [InlineData("/About.aspx", "/About.aspx")]
        [InlineData("//other.example/", "/")]
        public void RegisterReturnsOnlyToALocalUrl(string returnUrl, string location)
        {
            const string register = "ctl00$MainContent$RegisterUser$ctl02$";
            var name = "user" + Guid.NewGuid().ToString("N");
            var browser = new Browser().Get(Site + "Account/Register.aspx?ReturnUrl=" + WebUtility.UrlEncode(returnUrl)).Submit(false,
                register + "UserName", name, register + "Password", "secret", register + "ConfirmPassword", "secret",
                register + "Email", name + "@mail.example", register + "Question", "q", register + "Answer", "a",
                "ctl00$MainContent$RegisterUser$CustomNavigationTemplateContainerID0$StepNextButtonButton", "Create User");
            Assert.Equal(HttpStatusCode.Found, browser.Status);
            Assert.Equal(location, browser.Location.OriginalString);
        }

        [Fact]
        public void ASignedInUserChangesThePassword()
        {
            const string change = "ctl00$MainContent$ChangeUserPassword$ChangePasswordContainerID$";
            var browser = SignedIn("alice").Get(Site + "Account/ChangePassword.aspx").Submit(
                change + "CurrentPassword", "alice", change + "NewPassword", "alice2", change + "ConfirmNewPassword", "alice2",
                change + "ChangePasswordPushButton", "Change Password");
            Assert.Contains("Your password has been changed", browser.Page);
            Assert.Equal(HttpStatusCode.OK, new Browser().Get(Site + "Account/Login.aspx").LogIn("alice", "alice").Status);
            Assert.Equal(HttpStatusCode.Found, new Browser().Get(Site + "Account/Login.aspx").Submit(false,
                "ctl00$MainContent$LoginUser$UserName", "alice", "ctl00$MainContent$LoginUser$Password", "alice2",
                "ctl00$MainContent$LoginUser$LoginButton", "Log In").Status);
        }

        [Fact]
        public void ATokenSignedByAnotherIssuerIsRefused()
        {
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "pippo") }, null);
            var token = ClaimsToken.Write("AldaDor", Site, identity, CertificateHelper.GetCertificate(StoreName.My, StoreLocation.LocalMachine, "CN=AldaDorSTS"));
            var browser = new Browser().Get(Site + "Account/Login.aspx").Submit(false, "wa", "wsignin1.0", "wresult", token, "wctx", "/About.aspx");
            Assert.Equal(HttpStatusCode.InternalServerError, browser.Status);
            Assert.Contains("The token&#39;s issuer CN=AldaDorSTS is not trusted", browser.Page);
        }
    }
}
