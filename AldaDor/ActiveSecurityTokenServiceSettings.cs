using Microsoft.IdentityModel.SecurityTokenService;
using System.Security.Cryptography.X509Certificates;
using Obnelio.IdentityModel;


namespace AldaDor
{
    public sealed class ActiveSecurityTokenServiceSettings
    {
        ActiveSecurityTokenServiceSettings()
        {
        }

        public static ActiveSecurityTokenServiceSettings Instance
        {
            get
            {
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
                var section = CustomSTSConfigurationSection.Get("CustomSTSConfigurationSection");
                return section;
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
                string strX509SignCertificateName = CustomSTSConfiguration.General.X509NameSignCertificate;
                X509Certificate2 cert = CertificateHelper.GetCertificate(StoreName.My, StoreLocation.LocalMachine,strX509SignCertificateName );

                return cert;
            }
        }

        public X509SigningCredentials SigningCredentials
        {
            get
            {
                X509SigningCredentials x509 = new X509SigningCredentials(this.SigningCertificate);
                return x509;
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
