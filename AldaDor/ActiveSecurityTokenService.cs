/*
 * Issues tokens only to relying parties listed in the custom STS configuration section, and fills
 * them with claims from the account that matches the caller. GetScope first calls GetRPInfo to
 * find the relying party entry for the AppliesTo address. It then checks ReplyTo against that
 * entry's prefix, signs with the configured credentials and adds encryption when the entry names a
 * certificate. GetOutputClaimsIdentity then builds the token's identity: the caller's name, every
 * role claim of the account, each required requested claim, and finally any optional requested
 * claims the account holds.
 */
using System;
using System.Linq;
using System.Web;
using Microsoft.IdentityModel.Configuration;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.SecurityTokenService;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Obnelio.IdentityModel;
using Obnelio.Demo;

namespace AldaDor
{  
    public class ActiveSecurityTokenService : SecurityTokenService
    {
        public ActiveSecurityTokenService(SecurityTokenServiceConfiguration configuration) : base(configuration) { }

        private bool GetRPInfo(string absoluteUri, out string validationUri, out string encryptionCertificate)
        {
            var section = CustomSTSConfigurationSection.Get("CustomSTSConfigurationSection");
            var realm = section.RelyingPartys
                         .Cast<RelyingPartyElement>()
                         .Where(rp => absoluteUri.StartsWith(rp.UriValidation, StringComparison.InvariantCultureIgnoreCase))
                         .FirstOrDefault();

            if (realm == null)
            {
                validationUri = null;
                encryptionCertificate = null;
                return false;
            }
            else
            {
                validationUri = realm.UriValidation;
                encryptionCertificate = realm.X509EncryptTokenForRPCertificate;
            }

            return true;
        }

        protected override Scope GetScope(IClaimsPrincipal principal, RequestSecurityToken request)
        {
            if (request.AppliesTo == null) throw new InvalidRequestException("AppliesTo cannot be null in the Request");
            var absoluteUri = request.AppliesTo.Uri.AbsoluteUri;
            string validationUri;
            string encryptionCertificate;
            if (!GetRPInfo(absoluteUri, out validationUri, out encryptionCertificate))  throw new InvalidRequestException(string.Format("The AppliesTo address {0} is not configured", absoluteUri));

            // The AppliesTo address becomes the scope's identity, and the token is signed with the
            // credentials held by the service configuration.
            Scope scope = new Scope(request.AppliesTo.Uri.AbsoluteUri, base.SecurityTokenServiceConfiguration.SigningCredentials);

            if (!string.IsNullOrEmpty(request.ReplyTo) && !request.ReplyTo.StartsWith(validationUri, StringComparison.InvariantCultureIgnoreCase)) throw new InvalidRequestException(string.Format("The ReplyTo address {0} is not configured", request.ReplyTo));

            // With no ReplyTo, the token goes back to the AppliesTo address.
            scope.ReplyToAddress = !string.IsNullOrEmpty(request.ReplyTo) ? request.ReplyTo : request.AppliesTo.Uri.AbsoluteUri;

            // The token is encrypted only when the matched entry names a certificate, which is
            // read from the LocalMachine My store; otherwise it is left unencrypted.
            if (!string.IsNullOrEmpty(encryptionCertificate)) scope.EncryptingCredentials = new X509EncryptingCredentials(CertificateHelper.GetCertificate(StoreName.My, StoreLocation.LocalMachine, encryptionCertificate));

            return scope;
        }

        protected override IClaimsIdentity GetOutputClaimsIdentity(IClaimsPrincipal principal, RequestSecurityToken request, Scope scope)
        {
            ClaimsIdentity outputIdentity = new ClaimsIdentity();

            // Issue custom claims.
            if (null == principal) throw new InvalidRequestException("The caller's principal is null.");
            // The account is found by a case-insensitive match between its Username and the
            // caller's name.
            var accounts = FakeAccountData.Instance.Accounts;
            var account = accounts.Where(a => string.Compare(a.Username, principal.Identity.Name, true) == 0).FirstOrDefault();
            Debug.Assert(account != null, "User not found. This should not happen in GetOutputClaimsIdentity");

            outputIdentity.Claims.Add(new Claim(ClaimTypes.Name, principal.Identity.Name));

            //reducing the scope the user's claims, use RequestClaims for the privacy reason: username,password,address
            var roleclaims = from c in account.Claims
                             where c.ClaimType == ClaimTypes.Role
                             select new Claim(c.ClaimType, c.Value);
            // Role claims are added whether or not the request asks for them; both later loops
            // exclude roles so they are not added twice.
            foreach (var role in roleclaims) outputIdentity.Claims.Add(role);
            var claims = from rc in request.Claims
                         where rc.IsOptional == false
                         select rc;
           
            // Each required requested claim copies every non-role account claim of that type, and
            // throws when the account has no claim of that type. A required Role request passes
            // the check but adds nothing here, because roles were already added. A type requested
            // twice is copied twice.
            foreach (var item in claims)
            {
                var accountClaims = account.Claims.Where(c => c.ClaimType == item.ClaimType && c.ClaimType != ClaimTypes.Role).Select(c => new Claim(c.ClaimType, c.Value, c.ValueType)).ToList();
                if (!account.Claims.Any(c => c.ClaimType == item.ClaimType)) throw new InvalidRequestException(String.Format("Can't find {0} in the repository", item.ClaimType));
                foreach (var c in accountClaims)
                {
                    outputIdentity.Claims.Add(c);
                }
            }
            //at the end to add RequestSecurityTokenResponse allowed claims 
            var RSTRClaims = from rc in request.Claims
                         from ac in account.Claims
                         where ac.ClaimType == rc.ClaimType && rc.IsOptional && ac.ClaimType != ClaimTypes.Role
                         select new Claim(ac.ClaimType, ac.Value, ac.ValueType);
            // Optional claims the account lacks are skipped without error; each matching pair of
            // requested and account claim adds one output claim.
            foreach (var c in RSTRClaims)
            {
                outputIdentity.Claims.Add(c);
            }

            return outputIdentity;
        }

    }
}
