/*
 * Holds the per-user password, security question and answer and lock flag that the demo membership
 * provider stores as a user's provider key object, along with an identifier that defaults to a new
 * Guid when no key is given.
 */
using System;
using System.Security.Cryptography;
using System.Web.Security;

namespace Obnelio.Demo
{
    /// <summary>
    /// Define the <see cref="MembershipUser.ProviderUserKey"/>
    /// for the demo purpose.
    /// </summary>
    [Serializable]
    public sealed class ExtraMembershipUserInfo
    {
        #region Properties

        public ExtraMembershipUserInfo()
        {
            this.UniqueId = Guid.NewGuid();
        }
    
        public ExtraMembershipUserInfo(object userKey)
        {
            this.UniqueId = userKey;
        }

        public object UniqueId { 
            get;
            private set;
        }

        public string Password { get; set; }
        public string PasswordQuestion { get; set; }
        public string PasswordAnswer { get; set; }
        public bool IsLocked { get; set; }

        #endregion
    }
}
