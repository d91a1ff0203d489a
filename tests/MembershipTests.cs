/*
 * Runs SimpleMembershipProvider directly, initialized under the fake-data provider name, against
 * its seeded accounts. It covers password checks, a failed change or reset that leaves the old
 * password valid, paging of searches by name and email, and deletion.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Web.Security;
using Obnelio.Demo;
using Xunit;

namespace Security.Tests
{
    public class MembershipTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test initializes its own
        /// provider.
        /// </summary>
        readonly SimpleMembershipProvider provider = new SimpleMembershipProvider();

        public MembershipTests()
        {
            provider.Initialize(SimpleMembershipFakeData.ProviderName, new NameValueCollection());
        }

        [Fact]
        public void PasswordsAreChecked()
        {
            Assert.True(provider.ValidateUser("pippo", "pippo"));
            Assert.False(provider.ValidateUser("pippo", "wrong"));
            Assert.False(provider.ChangePassword("pippo", "wrong", "new"));
            Assert.True(provider.ValidateUser("pippo", "pippo"));
        }

        [Fact]
        public void AWrongAnswerGetsNoPassword()
        {
            // An empty answer returns the stored password. A wrong answer throws for GetPassword
            // and gives null from ResetPassword, and the password stays unchanged.
            Assert.Equal("pluto", provider.GetPassword("pluto", ""));
            Assert.Throws<MembershipPasswordException>(() => provider.GetPassword("pluto", "wrong"));
            Assert.Null(provider.ResetPassword("pluto", "wrong"));
            Assert.True(provider.ValidateUser("pluto", "pluto"));
        }

        [Fact]
        public void FindsUsersByNameAndEMailAPageAtATime()
        {
            int total;
            // Page index 1 with page size 1 is the second match: total is 2 for "a", and the
            // second user in the provider's order is alice.
            var page = provider.FindUsersByName("a", 1, 1, out total).Cast<MembershipUser>().Select(u => u.UserName);
            Assert.Equal(2, total);
            Assert.Equal(new[] { "alice" }, page);
            var byEmail = provider.FindUsersByEmail("pippo@disney.com", 0, 10, out total).Cast<MembershipUser>().Select(u => u.UserName);
            Assert.Equal(1, total);
            Assert.Equal(new[] { "pippo" }, byEmail);
        }

        [Fact]
        public void ADeletedUserIsGone()
        {
            MembershipCreateStatus status;
            provider.CreateUser("deleted", "deleted", "deleted@mail.example", "q", "a", true, null, out status);
            Assert.True(provider.ValidateUser("deleted", "deleted"));
            Assert.True(provider.DeleteUser("deleted", true));
            Assert.False(provider.ValidateUser("deleted", "deleted"));
            Assert.Null(provider.GetUser("deleted", false));
        }
    }
}
