/*
 * Checks OrderManager.PlaceAnOrder against the claims on Thread.CurrentPrincipal. A reliability of
 * 8 with age 21 is accepted. A lower reliability, a lower age, or an age claim whose type differs
 * only in case makes it throw SecurityException.
 */
using System.Security;
using System.Security.Principal;
using System.Threading;
using C_ClaimBasic;
using Microsoft.IdentityModel.Claims;
using Xunit;

namespace Security.Tests
{
    public class ClaimBasicTests
    {
        static bool PlaceAnOrderAs(params Claim[] claims)
        {
            // PlaceAnOrder reads the thread principal, so it has to be set before the call; the
            // identity carries only the given claims.
            Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity(claims, "Test"));
            return new OrderManager().PlaceAnOrder();
        }

        [Fact]
        public void OrderIsPlacedForReliableAdult()
        {
            Assert.True(PlaceAnOrderAs(new Claim("http://obnelio/reliability", "8"), new Claim("http://obnelio/Age", "21")));
        }

        [Theory]
        [InlineData("http://obnelio/reliability", "7", "http://obnelio/Age", "30")]
        [InlineData("http://obnelio/reliability", "9", "http://obnelio/Age", "20")]
        [InlineData("http://obnelio/reliability", "9", "http://obnelio/age", "30")]
        public void OrderIsRefusedWhenARuleFails(string reliabilityType, string reliability, string ageType, string age)
        {
            var e = Assert.Throws<SecurityException>(() => PlaceAnOrderAs(new Claim(reliabilityType, reliability), new Claim(ageType, age)));
            Assert.Equal("Authorization failed", e.Message);
        }

        [Fact]
        public void DemandRefusesAPrincipalWithoutClaims()
        {
            // A GenericPrincipal with no claims must still be refused with a SecurityException.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("pippo"), new string[0]);
            Assert.Throws<SecurityException>(() => new OrderManager().PlaceAnOrder());
        }
    }
}
