/*
 * Holds the single shared MembershipUserCollection that the demo provider reads and changes. The
 * first read of Instance builds it under a lock and turns each FakeAccountData account into a
 * MembershipUser through the provider's static CreateUser. On first use, the provider's Users
 * property therefore creates this class, which in turn creates FakeAccountData.
 */
using System.Web.Security;

namespace Obnelio.Demo
{
    public sealed class SimpleMembershipFakeData
    {

        // Fields
        #region Members

        private object _SyncLock;
        private MembershipUserCollection _Users;

        private static SimpleMembershipFakeData _Instance;
        private static readonly object _InstanceLock = new object();

        #endregion

        #region Constructors

        private SimpleMembershipFakeData()
        {
            _SyncLock = new object();
            _Users = new MembershipUserCollection();

            PopulateSampleData();
        }


        #endregion

        #region Properties


        public static SimpleMembershipFakeData Instance
        {
            get
            {

                lock (_InstanceLock)
                    if (_Instance == null)
                        _Instance = new SimpleMembershipFakeData();

                // Return the singleton instance.
                return _Instance;
            }
        }


        public MembershipUserCollection Users
        {
            get { return _Users; }
            set { _Users = value; }
        }

        public static string ProviderName
        {
            get { return "SimpleMembership"; }
        }


        #endregion

        #region private method

        private void PopulateSampleData()
        {
            MembershipCreateStatus status;

            foreach (var account in FakeAccountData.Instance.Accounts)
            {
                // Each account is created approved, with empty question and answer and a null key,
                // so every seeded user gets a new Guid-based key object.
                this.Users.Add(
                    SimpleMembershipProvider.CreateUser(ProviderName, account.Username, account.Password, account.Email, "", "", true, null,
                        out status)
                    );
            }
        }


        #endregion
    }
}
