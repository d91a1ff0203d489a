/*
 * Implements an ASP.NET membership provider over the in-memory user collection shared through
 * SimpleMembershipFakeData, so every provider instance sees the same users. Each user's password,
 * security question and answer and lock flag live in the ExtraMembershipUserInfo object stored as
 * its ProviderUserKey. Most operations look a user up by name, cast that key and then read or
 * change its fields. Methods that change a user call Save(username) afterwards, and
 * password-setting paths first raise the ValidatingPassword event and then call the overridable
 * ValidatePassword check. Query methods filter the collection with LINQ and page the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Security;
using System.Diagnostics;

namespace Obnelio.Demo
{
    /// <summary>
    /// [Helper]
    /// Wrapping the actual <see cref="MembershipProvider"/> for demo
    /// purpose, in a fast and easy way. Of course for a 
    /// production envirnoment you should replace this simplified
    /// classes with your own.
    /// </summary>
    public class SimpleMembershipProvider
        : MembershipProvider
    {
        /// <summary>
        /// Reads through the singleton on every access, so assigning a new collection to
        /// SimpleMembershipFakeData.Users is seen by the next call.
        /// </summary>
        MembershipUserCollection Users { get { return SimpleMembershipFakeData.Instance.Users; } }

        #region Actual implementation

        /// <summary>
        /// When a user information is changed write them back on the database.
        /// </summary>
        private void Save()
        {
            // here write back to the repository
            // when you wont to modify the user
        }


        /// <summary>
        /// Save the user referenced by name
        /// </summary>
        /// <param name="username">the user name</param>
        private void Save(string username)
        {
            // Save only proceeds when the name is still in the collection; after DeleteUser has
            // removed a user, the is check fails on null and nothing happens.
            MembershipUser user = Users[username];

            if (user is MembershipUser)
            {
                // reference the modified user

                // and save back the user
                Save();
            }
        }
        /// <summary>
        /// Static so the seeding code can build users without a provider instance; it uses the
        /// given providerName rather than this.Name.
        /// </summary>
        internal static MembershipUser CreateUser(string providerName, string username, string password, string email,
            string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            try
            {
                DateTime utcNow = DateTime.UtcNow;
                // Rebuilds the UTC time without fractional seconds, so 10:15:42.870 becomes
                // 10:15:42; the rebuilt value has unspecified kind, which ToLocalTime treats as
                // UTC before converting.
                DateTime now = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, utcNow.Hour, utcNow.Minute, utcNow.Second);
                now = now.ToLocalTime();
                var userkeydata = providerUserKey == null ? new ExtraMembershipUserInfo() : new ExtraMembershipUserInfo(providerUserKey);
                userkeydata.Password = password;
                userkeydata.PasswordAnswer = passwordAnswer;
                userkeydata.PasswordQuestion = passwordQuestion;
                userkeydata.IsLocked = false;

                // The same timestamp fills creation, last login, last activity and last password
                // change; the final argument is the last lockout date, and the comment argument is
                // null.
                MembershipUser result = new MembershipUser(providerName, username, userkeydata, email, passwordQuestion, null,
                    isApproved, userkeydata.IsLocked, now, now, now, now, new DateTime(1754, 1, 1)
                    );
                status = MembershipCreateStatus.Success;

                return result;
            }
            catch (Exception e)
            {
                // Any exception is traced and reported through status and a null return instead of
                // being thrown.
                status = MembershipCreateStatus.ProviderError;
                Trace.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// [Helper]
        /// Override it to create your own validation password rule.
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        protected virtual bool ValidatePassword(string password)
        {
            // true for all;
            return true;
        }

        #endregion

        #region override

        /// <summary>
        /// Default application name, returned until a caller sets ApplicationName.
        /// </summary>
        private string _AppName = "Obnelio.Demo";

        public override string ApplicationName
        {
            get
            {
                return _AppName;
            }
            set
            {
                _AppName = value;
            }
        }


        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {

            // changing
            try
            {
                MembershipUser user = Users[username];
                if (user == null)
                    return false;

                var extra = user.ProviderUserKey as ExtraMembershipUserInfo;
                if (extra == null)
                    return false;

                // Handlers of ValidatingPassword can set Cancel to reject the new password; both
                // that and a false ValidatePassword throw, which the catch below turns into a
                // false return.
                var args = new ValidatePasswordEventArgs(username, newPassword, true);
                OnValidatingPassword(args);

                if (args.Cancel || !this.ValidatePassword(newPassword))
                    throw new ArgumentException("Invalid password validation");

                // The old password is compared only after the new one has passed validation, and
                // the comparison is an ordinal string equality against the stored clear text.
                if (extra.Password == oldPassword)
                {
                    extra.Password = newPassword;
                    Save(username);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                return false;
            }
        }

        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {

            // changing
            try
            {
                MembershipUser user = Users[username];
                if (user == null)
                    return false;

                var extra = user.ProviderUserKey as ExtraMembershipUserInfo;
                if (extra == null)
                    return false;

                // Only the ValidatePassword result is checked after the event; a rejection throws
                // and the catch below returns false.
                OnValidatingPassword(new ValidatePasswordEventArgs(username, password, true));

                if (!ValidatePassword(password))
                    throw new ArgumentException("Invalid password validation");

                if (extra.Password == password)
                {
                    extra.PasswordQuestion = newPasswordQuestion;
                    extra.PasswordAnswer = newPasswordAnswer;
                    Save(username);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                return false;
            }
        }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {

            var args = new ValidatePasswordEventArgs(username, password, true);
            OnValidatingPassword(args);

            // Unlike the other operations, a rejected password leaves this method as an
            // ArgumentException rather than as a status code.
            if (args.Cancel || !ValidatePassword(password))
                throw new ArgumentException("Invalid password validation");

            var result =
                CreateUser(this.Name, username, password, email, passwordQuestion, passwordAnswer, isApproved, providerUserKey,
                    out status);
            // Only a successfully built user is added to the shared collection; Save runs for the
            // name either way.
            if (result != null) Users.Add(result);
            Save(username);  // here you can save the date to a repository;
            return result;
        }

        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            try
            {
                var user = Users[username];
                if (user == null)
                    return false;

                // deleteAllRelatedData is not used, since all of a user's data lives in the
                // removed MembershipUser and its key object.
                Users.Remove(username);
                Save(username);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                return false;
            }

        }

        public override bool EnablePasswordReset
        {
            get { return true; }
        }

        public override bool EnablePasswordRetrieval
        {
            get { return true; }
        }

        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            var all = from u in Users.OfType<MembershipUser>()
                      where u.Email == emailToMatch
                      select u;

            // Pages are zero-based: with pageSize 10 and pageIndex 2, Skip(20).Take(10) yields
            // matches 21 through 30, and totalRecords below still counts every match. Email
            // matching is exact and case-sensitive.
            var collection = all.Skip(pageSize * pageIndex)
                .Take(pageSize);

            totalRecords = all.Count();

            var result = new MembershipUserCollection();

            foreach (var u in collection)
                result.Add(u);
            
            return result;
        }

        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            // Matches user names that begin with usernameToMatch, so "ab" finds "abc" and "abd";
            // paging works as in FindUsersByEmail.
            var all = from u in Users.OfType<MembershipUser>()
                      where u.UserName.StartsWith(usernameToMatch)
                      select u;

            var collection = all.Skip(pageSize * pageIndex)
                .Take(pageSize);

            totalRecords = all.Count();

            var result = new MembershipUserCollection();
            
            foreach (var u in collection)
                result.Add(u);

            return result;
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            var all = from u in Users.OfType<MembershipUser>()
                      select u;

            var collection = all.Skip(pageSize * pageIndex)
                .Take(pageSize);

            // The deferred query runs again here, so the count covers the whole collection
            // regardless of the page taken.
            totalRecords = all.Count();

            var result = new MembershipUserCollection();
            
            foreach (var u in collection)
                result.Add(u);

            return result;

        }

        public override int GetNumberOfUsersOnline()
        {
            // MembershipUser computes IsOnline from its last activity date and the configured
            // online time window, and no code in this provider updates activity dates.
            var all = from u in Users.OfType<MembershipUser>()
                      where u.IsOnline
                      select u;

            return all.Count();
        }

        public override string GetPassword(string username, string answer)
        {
            if (!this.EnablePasswordRetrieval)
                throw new NotSupportedException();

            MembershipUser user = Users[username];

            if (user == null)
                return null;

            var extra = user.ProviderUserKey as ExtraMembershipUserInfo;


            if (extra == null)
                return null;

            // A wrong answer throws MembershipPasswordException, while an unknown user or a key of
            // another type returns null.
            if (extra.PasswordAnswer == answer)
                return extra.Password;
            else
                throw new MembershipPasswordException();

        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            MembershipUser user = Users[username];

            if (user == null)
                return null;

            return user;
                
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            // Uses object ==, so the caller must pass the very key instance stored on the user; an
            // equal but separate value does not match.
            var condition = from u in Users.OfType<MembershipUser>()
                            where u.ProviderUserKey == providerUserKey
                            select u;

            return condition.FirstOrDefault();
        }

        public override string GetUserNameByEmail(string email)
        {

            var condition = from u in Users.OfType<MembershipUser>()
                            where u.Email == email
                            select u.UserName;

            // When several users share an email, the first in collection order is returned; no
            // match gives null.
            return condition.FirstOrDefault();
        }

        public override int MaxInvalidPasswordAttempts
        {
            get { return 10; }
        }

        public override int MinRequiredNonAlphanumericCharacters
        {
            get { return 0; }
        }

        public override int MinRequiredPasswordLength
        {
            get { return 1;}
        }

        public override int PasswordAttemptWindow
        {
            get { return 10; }
        }

        public override MembershipPasswordFormat PasswordFormat
        {
            get { return MembershipPasswordFormat.Clear; }
        }

        public override string PasswordStrengthRegularExpression
        {
            // Reading this property throws NotSupportedException, so callers that display a
            // strength rule cannot read one here.
            get { throw new NotSupportedException(); }
        }

        public override bool RequiresQuestionAndAnswer
        {
            get { return true; }
        }

        public override bool RequiresUniqueEmail
        {
            get { return true; }
        }


        public override string ResetPassword(string username, string answer)
        {
            MembershipUser user = Users[username];

            if (user == null)
                return null;

            var extra = user.ProviderUserKey as ExtraMembershipUserInfo;
            if (extra == null)
                return null;


            if (extra.PasswordAnswer == answer)
            {
                // Math.Max(14, 1) gives a 14-character password with at least 0 non-alphanumeric
                // characters, stored in clear text and returned to the caller; a wrong answer
                // returns null rather than throwing.
                extra.Password = Membership.GeneratePassword(Math.Max(14, MinRequiredPasswordLength), MinRequiredNonAlphanumericCharacters);
                Save(username);
                return extra.Password;
            }
            else
                return null;
        }


        public override bool UnlockUser(string userName)
        {
            try
            {
                MembershipUser user = Users[userName];

                if (user == null)
                    return false;


                var extra = user.ProviderUserKey as ExtraMembershipUserInfo;
                if (extra == null)
                    return false;

                // Only the key object's flag is cleared; the MembershipUser's own IsLockedOut
                // value, fixed when the user was created, is not changed.
                extra.IsLocked = false;
                Save(userName);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                return false;
            }
        }

        public override void UpdateUser(MembershipUser user)
        {
            if (user == null)
                return;

            // Only Save is called for the user's name; the passed object is not copied into the
            // collection.
            Save(user.UserName);
        }

        public override bool ValidateUser(string username, string password)
        {

            var condition = from u in Users.OfType<MembershipUser>()
                            where u.UserName == username
                            select u;

            // The exact, case-sensitive name match can find more than one user; a warning is
            // traced and the first match is used.
            if (condition.Count() > 1)
            {
                Trace.WriteLine("Warning: there are " + condition.Count() + " users with name " + username);
            }
            MembershipUser user = condition.FirstOrDefault();

            if (user == null)
                return false;

            var extra = user.ProviderUserKey as ExtraMembershipUserInfo;
            if (extra == null)
                return false;

            // Succeeds only on an exact ordinal match with the stored clear-text password.
            if (extra.Password == password)
                return true;
            else
                return false;
        }
        #endregion
    }
}
