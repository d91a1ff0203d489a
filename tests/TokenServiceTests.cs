/*
 * Calls the two SecurityTokenService classes in process with a fixed principal named pippo and
 * reads back the claims of each issued token. AccountClaim takes the expected value from
 * FakeAccountData instead of hard-coding it. The active service returns name, role and the
 * requested claims, and drops a missing optional one. It rejects an unknown AppliesTo or ReplyTo
 * and a missing required claim. The passive one returns every account claim and refuses a ReplyTo
 * outside the relying party.
 */
using System.Linq;
using System.ServiceModel;
using AldaDor;
using IxvoTec;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.SecurityTokenService;
using Microsoft.IdentityModel.Tokens;
using Obnelio.Demo;
using Xunit;

namespace Security.Tests
{
    public class TokenServiceTests
    {
        const string Service = "http://localhost:8084/Service1.svc";

        static string[] Issue(SecurityTokenService sts, string appliesTo, string replyTo, params RequestClaim[] claims)
        {
            // A null appliesTo leaves AppliesTo unset, which the active service has to reject with
            // its own message.
            var request = new RequestSecurityToken { AppliesTo = appliesTo == null ? null : new EndpointAddress(appliesTo), ReplyTo = replyTo };
            foreach (var claim in claims) request.Claims.Add(claim);
            var principal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "pippo") }, "Test"));
            // The token is read back with ClaimsToken.Read and flattened to type=value strings, so
            // claim order and values are compared as one array.
            var token = ClaimsToken.Read(sts.Issue(principal, request).RequestedSecurityToken);
            return ((IClaimsIdentity)token.Identity).Claims.Select(c => c.ClaimType + "=" + c.Value).ToArray();
        }

        static string AccountClaim(string claimType)
        {
            var pippo = FakeAccountData.Instance.Accounts.Single(a => a.Username == "pippo");
            return claimType + "=" + pippo.Claims.Single(c => c.ClaimType == claimType).Value;
        }

        static SecurityTokenService AldaDor()
        {
            return new ActiveSecurityTokenServiceConfiguration().CreateSecurityTokenService();
        }

        [Fact]
        public void AldaDorIssuesNameRolesRequiredAndOptionalClaims()
        {
            // The second RequestClaim argument is the optional flag. Missing is optional, so its
            // absence drops it instead of failing the request.
            var claims = Issue(AldaDor(), Service, null,
                new RequestClaim("http://Obnelio/QuotationClass", false), new RequestClaim(ClaimTypes.Role, false), new RequestClaim("http://Obnelio/Something", true), new RequestClaim("http://Obnelio/Missing", true));
            Assert.Equal(new[] { ClaimTypes.Name + "=pippo", ClaimTypes.Role + "=User", AccountClaim("http://Obnelio/QuotationClass"), AccountClaim("http://Obnelio/Something") }, claims);
        }

        [Theory]
        [InlineData("http://localhost:9999/", null, "http://Obnelio/QuotationClass", "The AppliesTo address http://localhost:9999/ is not configured")]
        [InlineData(null, null, "http://Obnelio/QuotationClass", "AppliesTo cannot be null in the Request")]
        [InlineData(Service, "http://other.example/", "http://Obnelio/QuotationClass", "The ReplyTo address http://other.example/ is not configured")]
        [InlineData(Service, null, "http://Obnelio/Missing", "Can't find http://Obnelio/Missing in the repository")]
        public void AldaDorRefusesBadRequests(string appliesTo, string replyTo, string requiredClaim, string message)
        {
            var e = Assert.Throws<InvalidRequestException>(() => Issue(AldaDor(), appliesTo, replyTo, new RequestClaim(requiredClaim, false)));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void IxvoTecIssuesAllTheAccountsClaims()
        {
            // No claims are requested, yet every account claim comes back; this ReplyTo shares
            // scheme, host and port with AppliesTo and is accepted.
            var claims = Issue(new PassiveSecurityTokenService(new PassiveSecurityTokenServiceConfiguration()), Service, "http://localhost:8084/back");
            Assert.Equal(new[] { ClaimTypes.Name + "=pippo", ClaimTypes.Role + "=User", AccountClaim("http://Obnelio/QuotationClass"), AccountClaim("http://Obnelio/Something") }, claims);
        }

        [Theory]
        [InlineData("back")]
        [InlineData("http://other.example/")]
        public void IxvoTecRefusesAReplyToOutsideTheRelyingParty(string replyTo)
        {
            var sts = new PassiveSecurityTokenService(new PassiveSecurityTokenServiceConfiguration());
            var e = Assert.Throws<InvalidRequestException>(() => Issue(sts, Service, replyTo));
            Assert.Equal("The ReplyTo address " + replyTo + " is not configured", e.Message);
        }
    }
}
