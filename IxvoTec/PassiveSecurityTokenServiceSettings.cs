using Microsoft.IdentityModel.SecurityTokenService;
using Obnelio.IdentityModel;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace IxvoTec
{
    /// <summary>
    /// Provides all configuration settings for <see cref="PassiveSecurityTokenService"/>.
    /// </summary>
    public class PassiveSecurityTokenServiceSettings
    {
        #region singleton pattern
        static private PassiveSecurityTokenServiceSettings _instance = null; // The one and only instance
        static readonly object _syncLock = new object();
        private PassiveSecurityTokenServiceSettings()
        {                                               
        }
        /// <summary>
        /// Gets the single shared settings instance.
        /// </summary>
        public static PassiveSecurityTokenServiceSettings Instance
        {
            get
            {

                lock (_syncLock)
                {
                    if (_instance == null)
                        _instance = new PassiveSecurityTokenServiceSettings();
                }
                return _instance;
            }
        }
        #endregion
        
        #region** Properties **

        private CustomSTSConfigurationSection CustomSTSConfiguration { get { return CustomSTSConfigurationSection.Get("CustomSTSConfigurationSection"); } }

        /// <summary>
        /// Gets the configured issuer for issued tokens.
        /// </summary>
        public string IssuerName { get { return CustomSTSConfiguration.General.IssuerName; } }
        /// <summary>
        /// Gets credentials used for signing tokens.
        /// </summary>
        public X509Certificate2 SigningCertificate
        {
            get
            {
                return CertificateHelper.GetCertificate(StoreName.My, StoreLocation.LocalMachine, CustomSTSConfiguration.General.X509NameSignCertificate);
            }
        }

        public Microsoft.IdentityModel.SecurityTokenService.X509SigningCredentials SigningCredentials
        {
            get
            {
                return new Microsoft.IdentityModel.SecurityTokenService.X509SigningCredentials(SigningCertificate);
            }
        }
        /// <summary>
        /// Gets the configured contact name for the federation metadata.
        /// </summary>
        public string ContactName { get { return CustomSTSConfiguration.General.Metadata_ContactName; } }

        /// <summary>
        /// Gets the configured URL of the active STS.
        /// </summary>

        public string ActiveSTSUrl { get { return CustomSTSConfiguration.General.Metadata_ActiveSTSUrl; } }
        #endregion

    }
}
