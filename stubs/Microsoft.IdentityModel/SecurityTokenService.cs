// Stand-in for the token service part of Windows Identity Foundation 3.5, which no registry
// serves: only the members this project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Configuration;
using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.SecurityTokenService;
using Microsoft.IdentityModel.Tokens;
using Sts = Microsoft.IdentityModel.SecurityTokenService.SecurityTokenService;

namespace Microsoft.IdentityModel.Configuration
{
    public class SecurityTokenServiceConfiguration
    {
        public SecurityTokenServiceConfiguration(string issuerName, X509SigningCredentials signingCredentials)
        {
            TokenIssuerName = issuerName;
            SigningCredentials = signingCredentials;
        }

        public string TokenIssuerName { get; set; }
        public X509SigningCredentials SigningCredentials { get; set; }
        /// <summary>The type of the token service, created with this configuration.</summary>
        public Type SecurityTokenService { get; set; }

        public Sts CreateSecurityTokenService()
        {
            return (Sts)Activator.CreateInstance(SecurityTokenService, this);
        }
    }
}

namespace Microsoft.IdentityModel.SecurityTokenService
{
    public class X509SigningCredentials
    {
        public X509SigningCredentials(X509Certificate2 certificate) { Certificate = certificate; }
        public X509Certificate2 Certificate { get; private set; }
    }

    public class X509EncryptingCredentials
    {
        public X509EncryptingCredentials(X509Certificate2 certificate) { Certificate = certificate; }
        public X509Certificate2 Certificate { get; private set; }
    }

    public class InvalidRequestException : Exception
    {
        public InvalidRequestException(string message) : base(message) { }
    }

    public class Scope
    {
        public Scope(string appliesToAddress, X509SigningCredentials signingCredentials)
        {
            AppliesToAddress = appliesToAddress;
            SigningCredentials = signingCredentials;
        }

        public string AppliesToAddress { get; private set; }
        public X509SigningCredentials SigningCredentials { get; private set; }
        public X509EncryptingCredentials EncryptingCredentials { get; set; }
        public string ReplyToAddress { get; set; }
    }

    public abstract class SecurityTokenService
    {
        protected SecurityTokenService(SecurityTokenServiceConfiguration configuration)
        {
            SecurityTokenServiceConfiguration = configuration;
        }

        public SecurityTokenServiceConfiguration SecurityTokenServiceConfiguration { get; private set; }

        protected abstract Scope GetScope(IClaimsPrincipal principal, RequestSecurityToken request);

        protected abstract IClaimsIdentity GetOutputClaimsIdentity(IClaimsPrincipal principal, RequestSecurityToken request, Scope scope);

        /// <summary>Issues a signed token with the output claims for the request's scope.</summary>
        public virtual RequestSecurityTokenResponse Issue(IClaimsPrincipal principal, RequestSecurityToken request)
        {
            Scope scope = GetScope(principal, request);
            // WIF encrypts the issued token with these credentials; this stub refuses any scope
            // that has them, so only unencrypted tokens can be issued.
            if (scope.EncryptingCredentials != null)
                throw new InvalidRequestException("Token encryption is not part of this stand-in");
            IClaimsIdentity identity = GetOutputClaimsIdentity(principal, request, scope);
            // WIF writes a SAML token that carries a lifetime here; this stub writes ClaimsToken's
            // own signed XML, which has no lifetime.
            string token = ClaimsToken.Write(SecurityTokenServiceConfiguration.TokenIssuerName, scope.AppliesToAddress, identity, scope.SigningCredentials.Certificate);
            return new RequestSecurityTokenResponse { ReplyTo = scope.ReplyToAddress, RequestedSecurityToken = token };
        }
    }
}

namespace Microsoft.IdentityModel.Protocols.WSTrust
{
    public class RequestClaim
    {
        public RequestClaim(string claimType, bool isOptional)
        {
            ClaimType = claimType;
            IsOptional = isOptional;
        }

        public string ClaimType { get; private set; }
        public bool IsOptional { get; private set; }
    }

    public class RequestSecurityToken
    {
        public RequestSecurityToken() { Claims = new List<RequestClaim>(); }

        public EndpointAddress AppliesTo { get; set; }
        public string ReplyTo { get; set; }
        public IList<RequestClaim> Claims { get; private set; }
    }

    public class RequestSecurityTokenResponse
    {
        public string ReplyTo { get; set; }
        /// <summary>The signed token's XML.</summary>
        public string RequestedSecurityToken { get; set; }
    }
}
