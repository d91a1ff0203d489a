/*
 * Ties ActiveSecurityTokenService to the issuer name and signing credentials read from
 * ActiveSecurityTokenServiceSettings. Current keeps one instance per web application in
 * application state under Key, creating it on first use with a check, a lock and a second check.
 */
using System.Web;
using System.Web.Configuration;
using Microsoft.IdentityModel.Configuration;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Claims;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Tokens;
using Obnelio.IdentityModel;
using Microsoft.IdentityModel.SecurityTokenService;

namespace AldaDor
{
    public class ActiveSecurityTokenServiceConfiguration : SecurityTokenServiceConfiguration
	{
        const string Key = "CommunitySecurityTokenServiceConfigurationKey";
        private static readonly object syncRoot = new object();

        public ActiveSecurityTokenServiceConfiguration()
            : base(ActiveSecurityTokenServiceSettings.Instance.IssuerName, ActiveSecurityTokenServiceSettings.Instance.SigningCredentials)
        {
            // Tells the base configuration which token service type to create for each request.
            SecurityTokenService = typeof(ActiveSecurityTokenService);
        }
        public static new ActiveSecurityTokenServiceConfiguration Current
        {
            get
            {
                // This needs HttpContext.Current, so Current works only while a web request is
                // being handled.
                var httpAppState = HttpContext.Current.Application;
                var instance = httpAppState.Get(Key) as ActiveSecurityTokenServiceConfiguration;
                if (null == instance)
				{
                    lock (syncRoot)
					{
						// The second lookup inside the lock stops two threads that both saw null
						// from each creating and storing an instance.
						instance = httpAppState.Get(Key) as ActiveSecurityTokenServiceConfiguration;
                        if (null == instance)
						{	
                            instance = new ActiveSecurityTokenServiceConfiguration();
                            httpAppState.Add(Key, instance);
                        }
					}                
                }
				
                return instance;
            }
        }
	}
}
