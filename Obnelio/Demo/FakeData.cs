/*
 * Supplies the fixed demo accounts from which the membership data is seeded. AccountData holds a
 * user name, password, email and claim list. FakeAccountData is a lazily created singleton whose
 * private constructor fills its list with six accounts; each has one or two role claims and two
 * custom claims whose values are random single digits. Because the values come from one Random
 * seeded from the clock, they differ between process runs but stay fixed for the life of the
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Web.Security;
using Microsoft.IdentityModel.Claims;
using System.Linq.Expressions;

namespace Obnelio.Demo
{
    /// <summary>
    /// Store a simple account info.
    /// </summary>
    public class AccountData
    {

        #region Constructors

        public AccountData(string username, string password, string email, params Claim[] claims)
        {
            this.Username = username;
            this.Password = password;
            this.Email = email;

            // The params array is copied into a new list, so later changes to the caller's array
            // do not reach Claims; called with no claims it yields an empty list.
            var claimsList = new List<Claim>();
            claimsList.AddRange(claims);
            this.Claims = claimsList;
        }
 

        #endregion
      
        #region Properties

        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public IList<Claim> Claims  { get; set; }

        #endregion
    }

    public sealed class FakeAccountData
    {
        #region Fields

        private static FakeAccountData _instance = null;
        private static readonly object _syncLock = new object();
       
        private IList<AccountData> _Accounts;
        /// <summary>
        /// Seeded from the clock ticks; the cast to int keeps only the low 32 bits under the
        /// default unchecked context, and two Randoms given the same seed produce the same digits.
        /// </summary>
        private Random _rnd = new Random((int)DateTime.Now.Ticks);
        #endregion
        #region Constructors

        private FakeAccountData()
        {
            this.Accounts = new List<AccountData>();
            InitAccounts();
        }
        #endregion

        #region Properties

        public static FakeAccountData Instance
        {
            get
            {

                // Every read takes the lock, so concurrent first reads still run the constructor,
                // and with it the seeding, only once.
                lock (_syncLock)
                {
                    if (_instance == null)
                        _instance = new FakeAccountData();

                    return _instance;
                }
            }
        }

        public IList<AccountData> Accounts 
        { 
            get { return _Accounts; }
            // The list can be replaced only from within the class, but callers can still add or
            // remove entries through the returned list.
            private set { _Accounts = value; }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Claim values are drawn from the shared Random in the order the claims are written here,
        /// and every claim is typed with the XML Schema string identifier held in strType.
        /// </summary>
        private void InitAccounts()
        {
            string strType = "http://www.w3.org/2001/XMLSchema#string";
            this.Accounts.Add(new AccountData("admin", "admin", "admin@mail.example",
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "Administrator", strType),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "user", strType),
                new Claim("http://Obnelio/QuotationClass", GetRandomValue(), strType),
                new Claim("http://Obnelio/Something", GetRandomValue(), strType)));

            this.Accounts.Add(new AccountData("pippo", "pippo", "pippo@disney.com",
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "User", strType),
                new Claim("http://Obnelio/QuotationClass", GetRandomValue(), strType),
                new Claim("http://Obnelio/Something", GetRandomValue(), strType)));

            this.Accounts.Add(new AccountData("pluto", "pluto", "pluto@disney.com",
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "User", strType),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "Sales", strType),
                new Claim("http://Obnelio/QuotationClass", GetRandomValue(), strType),
                new Claim("http://Obnelio/Something", GetRandomValue(), strType)));

            this.Accounts.Add(new AccountData("carlo", "carlo", "carlo@mail.example",
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "User", strType),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "Purchasing", strType),
                new Claim("http://Obnelio/QuotationClass", GetRandomValue(), strType),
                new Claim("http://Obnelio/Something", GetRandomValue(), strType)));

            this.Accounts.Add(new AccountData("alice", "alice", "alice@alice.com",
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "User", strType),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "Purchasing", strType),
                new Claim("http://Obnelio/QuotationClass", GetRandomValue(), strType),
                new Claim("http://Obnelio/Something", GetRandomValue(), strType)));

            this.Accounts.Add(new AccountData("bob", "bob", "bob@builder.com",
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "User", strType),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "Sales", strType),
                new Claim("http://Obnelio/QuotationClass", GetRandomValue(), strType),
                new Claim("http://Obnelio/Something", GetRandomValue(), strType)));
        }

        private string GetRandomValue()
        {
            // Next(10) returns 0 through 9, so for example a draw of 7 becomes the claim value
            // "7"; the result is always a single character.
            return _rnd.Next(10).ToString();
        }
        #endregion
    }
}
