/*
 * Holds the token service configuration in application state. The issuer name and signing
 * credentials come from the settings singleton, and PassiveSecurityTokenService is set as the
 * service type. Current creates the instance on first use and shares it across requests, using a
 * lock with a second check so concurrent first requests end up with a single instance.
 */
using System.Web;
using Microsoft.IdentityModel.Configuration;
using System.Security.Cryptography.X509Certificates;

using System.Web.Hosting;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Protocols.WSFederation;
using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.SecurityTokenService;
using Microsoft.IdentityModel.Web;


namespace IxvoTec
{
    public class PassiveSecurityTokenServiceConfiguration : SecurityTokenServiceConfiguration
    {
        /// <summary>
        /// Application-state slot where the shared configuration is kept.
        /// </summary>
        private const string Key = "PassiveSecurityTokenServiceConfigurationKey";
        private static readonly object syncRoot = new object();

        public PassiveSecurityTokenServiceConfiguration()
            : base(PassiveSecurityTokenServiceSettings.Instance.IssuerName, PassiveSecurityTokenServiceSettings.Instance.SigningCredentials)
        {
            // Sets the type the framework uses as the token service for this configuration.
            SecurityTokenService = typeof(PassiveSecurityTokenService);
        }

        public static PassiveSecurityTokenServiceConfiguration Current
        {
            get
            {
                HttpApplicationState httpAppState = HttpContext.Current.Application;
                // Fast path with no lock once the configuration exists.
                PassiveSecurityTokenServiceConfiguration configuration = httpAppState.Get(Key) as PassiveSecurityTokenServiceConfiguration;

                if (configuration == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again under the lock: another request may have stored an
                        // instance between the first check and taking the lock, and Add would then
                        // put in a second one.
                        configuration = httpAppState.Get(Key) as PassiveSecurityTokenServiceConfiguration;
                        if (configuration == null)
                        {
                            configuration = new PassiveSecurityTokenServiceConfiguration();
                            httpAppState.Add(Key, configuration);
                        }
                    }
                }

                return configuration;
            }
        }
    }
}
