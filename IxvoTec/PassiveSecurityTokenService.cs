/*
 * Issues tokens for configured relying parties. GetRPInfo looks up a relying party by
 * case-insensitive URI prefix in the custom STS configuration section. GetScope uses it to reject
 * unknown AppliesTo addresses, check any ReplyTo against the matched prefix and attach an
 * encryption certificate if one is configured. GetOutputClaimsIdentity then builds the claims: a
 * name claim plus any claims held for a matching account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.SecurityTokenService;
using System.Security.Principal;
using Obnelio.Demo;
using System.Diagnostics;
using System.Web.Hosting;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Protocols.WSFederation;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using Obnelio.IdentityModel;


namespace IxvoTec
{
    public class PassiveSecurityTokenService : SecurityTokenService
    {
        public static readonly string QuotationClassClaimType = "http://Obnelio/QuotationClass";

        //
        //Fetches the AppliesTo information from the configured file 
        //
        internal static bool GetRPInfo(string absoluteUri, out string validationUri, out string encryptionCertificate)
        {
            // The section is read on each call, so each lookup sees the configuration as it is
            // loaded at that moment.
            CustomSTSConfigurationSection customSTSSection = CustomSTSConfigurationSection.Get("CustomSTSConfigurationSection");

            // Prefix match in configuration order with the first hit winning: an entry "A/"
            // matches "A/x/y" and "a/x", but not "B/A/".
            var rp = customSTSSection.RelyingPartys.Cast<RelyingPartyElement>().Where(delegate(RelyingPartyElement rpe)
                         {
                             return absoluteUri.StartsWith(rpe.UriValidation, StringComparison.InvariantCultureIgnoreCase);
                         }).FirstOrDefault();

            // With no match both outputs are null, so callers must test the return value before
            // using them.
            if (null == rp)
            {
                validationUri = null;
                encryptionCertificate = null;
                return false;
            }
            else
            {
                validationUri = rp.UriValidation;
                encryptionCertificate = rp.X509EncryptTokenForRPCertificate;
                return true;
            }
        }

        public PassiveSecurityTokenService(Microsoft.IdentityModel.Configuration.SecurityTokenServiceConfiguration configuration)
            : base(configuration)
        {
        }

        //
        // This method returns configuration data, based on the AppliesTo value
        //
        protected override Scope GetScope(IClaimsPrincipal principal, RequestSecurityToken request)
        {
            //
            // The Request must have an AppliesTo
            //    
            if (request.AppliesTo == null)
                throw new InvalidRequestException("AppliesTo cannot be null in the Request");

            // AbsoluteUri is the normalised form, so the prefix test sees a canonical address, not
            // the raw request text.
            string absoluteUri = request.AppliesTo.Uri.AbsoluteUri;

            // Get config, using appliesTo information
            string validationUri;
            string encryptionCertificate;
            if (!GetRPInfo(absoluteUri, out validationUri, out encryptionCertificate))
                throw new InvalidRequestException(String.Format("The AppliesTo address {0} is not configured", absoluteUri));
            

            // Create scope, with encryption information
            Scope scope = new Scope(request.AppliesTo.Uri.AbsoluteUri, SecurityTokenServiceConfiguration.SigningCredentials);            
            // Without a ReplyTo, the token goes back to the AppliesTo address itself.
            string replyToAddress = request.AppliesTo.Uri.AbsoluteUri;
            if (!string.IsNullOrEmpty(request.ReplyTo))
            {
                Uri replyToUri;
                // ReplyTo must parse as an absolute URI and start with the matched relying party's
                // prefix; a relative or foreign address fails the request instead of being
                // replaced.
                if (!Uri.TryCreate(request.ReplyTo, UriKind.Absolute, out replyToUri)
                    || !replyToUri.AbsoluteUri.StartsWith(validationUri, StringComparison.InvariantCultureIgnoreCase))
                    throw new InvalidRequestException(String.Format("The ReplyTo address {0} is not configured", request.ReplyTo));
                // The original ReplyTo string is kept, not its normalised AbsoluteUri.
                replyToAddress = request.ReplyTo;
            }
            scope.ReplyToAddress = replyToAddress;

            // Tokens are encrypted only when a certificate name is configured; it is looked up in
            // the local machine's personal store.
            if (!string.IsNullOrEmpty(encryptionCertificate))
                scope.EncryptingCredentials = new X509EncryptingCredentials(CertificateHelper.GetCertificate(StoreName.My, StoreLocation.LocalMachine, encryptionCertificate));

            return scope;
        }

        //
        // This method returns claims, based on the scope value and request values
        //
        protected override IClaimsIdentity GetOutputClaimsIdentity(IClaimsPrincipal principal, RequestSecurityToken request, Scope scope)
        {
            // Starts empty; the caller's name and any account claims are added below.
            ClaimsIdentity outputIdentity = new ClaimsIdentity();

            // Validate input
            if (null == principal)
                throw new InvalidRequestException("The caller's principal is null.");

            IList<AccountData> accounts = FakeAccountData.Instance.Accounts;

            // The name comparison ignores case, and with duplicate usernames the first entry in
            // the list wins.
            var details = accounts.Where(a => string.Compare(a.Username, principal.Identity.Name, true) == 0).FirstOrDefault();

            // The name claim is added for every caller, whether or not an account matches.
            outputIdentity.Claims.Add(new Claim(System.IdentityModel.Claims.ClaimTypes.Name, principal.Identity.Name));
            
            // A user registered on this site has no account data, and so the name claim alone
            var accountClaims = (details == null ? new List<Claim>() : details.Claims).Select(ac => new Claim(ac.ClaimType, ac.Value, ac.ValueType));
            // Each account claim is added as a new Claim with the same type, value and value type,
            // rather than as the account's own object.
            foreach (var ac in accountClaims)
                outputIdentity.Claims.Add(ac);

            return outputIdentity;
        }
    }
}
