/*
 * Looks up a certificate by subject distinguished name in a named X.509 store, opening the store
 * read-only and closing it in the finally block, whether the lookup returns or throws.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Obnelio.IdentityModel
{
    public static class CertificateHelper
    {
        /// <summary>
        /// Returns the one certificate of the store whose subject is <paramref name="subjectName"/>.
        /// </summary>
        public static X509Certificate2 GetCertificate(StoreName name, StoreLocation location, string subjectName)
        {
            var store = new X509Store(name, location);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // With validOnly false the search also returns certificates that fail validation.
                // Zero matches and several matches both throw, so a duplicate subject is an error
                // rather than a choice between certificates.
                var certificates = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subjectName, false);
                if (certificates.Count != 1)
                    throw new InvalidOperationException(string.Format("Expected one certificate with subject {0} in {1}/{2}, found {3}", subjectName, location, name, certificates.Count));
                return certificates[0];
            }
            finally
            {
                store.Close();
            }
        }
    }
}
