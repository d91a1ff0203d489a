/*
 * Holds the STS settings in a singleton that is created lazily. Every property reads the custom
 * configuration section again on each access instead of caching values. IssuerName and
 * SigningCredentials supply the constructor arguments for ActiveSecurityTokenServiceConfiguration.
 */
using Microsoft.IdentityModel.SecurityTokenService;
using System.Security.Cryptography.X509Certificates;
using Obnelio.IdentityModel;


namespace AldaDor
{
    public sealed class ActiveSecurityTokenServiceSettings
    {
        /// <summary>
        /// The constructor is private, so Instance is the only way to get the object.
        /// </summary>
        ActiveSecurityTokenServiceSettings()
        {
        }

        public static ActiveSecurityTokenServiceSettings Instance
        {
            get
            {
                // The lock is taken on every access, not only on the first; the instance is
                // created at most once.
                lock (_syncLock)
                {
                    if (_instance == null)
                        _instance = new ActiveSecurityTokenServiceSettings();

                    return _instance;
                }
            }
        }

        //------// A Shortcut to the our own Custom config section //------//
        CustomSTSConfigurationSection CustomSTSConfiguration
        {
            get
            {
                // This is the same section name that GetRPInfo reads, so relying parties and
                // general settings come from one section.
                return CustomSTSConfigurationSection.Get("CustomSTSConfigurationSection");
            }
        }

        public string IssuerName
        {
            get
            {
                return CustomSTSConfiguration.General.IssuerName;
            }
        }

        public X509Certificate2 SigningCertificate
        {
            get
            {
                // The certificate named in the General settings is looked up in the LocalMachine
                // My store again on every call.
                return CertificateHelper.GetCertificate(StoreName.My, StoreLocation.LocalMachine, CustomSTSConfiguration.General.X509NameSignCertificate);
            }
        }

        public X509SigningCredentials SigningCredentials
        {
            get
            {
                // A new credentials object is built around a freshly looked-up certificate on each
                // access.
                return new X509SigningCredentials(this.SigningCertificate);
            }
        }

        public string ContactName
        {
            get
            {
                return CustomSTSConfiguration.General.Metadata_ContactName;
            }
        }

        public string ActiveSTSUrl
        {
            get
            {
                return CustomSTSConfiguration.General.Metadata_ActiveSTSUrl;
            }
        }

        #region Singleton design pattern
        /// <summary>
        /// Field used to "Singletonalize" our ActiveSecurityTokenServiceSettings class...
        /// </summary>
        static ActiveSecurityTokenServiceSettings _instance = null;

        /// <summary>
        /// "lock obj" used to make our ActiveSecurityTokenServiceSettings class thread safe.
        /// </summary>
        static readonly object _syncLock = new object();
        #endregion
    }
}
