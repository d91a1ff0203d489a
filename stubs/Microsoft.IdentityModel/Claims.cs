// Stand-in for the claims part of Windows Identity Foundation 3.5, which no registry serves:
// only the members this project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Threading;

namespace Microsoft.IdentityModel.Claims
{
    public static class ClaimTypes
    {
        public const string Name = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";
        public const string Role = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
    }

    public class Claim
    {
        public Claim(string claimType, string value) : this(claimType, value, "http://www.w3.org/2001/XMLSchema#string") { }

        public Claim(string claimType, string value, string valueType)
        {
            ClaimType = claimType;
            Value = value;
            ValueType = valueType;
        }

        public string ClaimType { get; private set; }
        public string Value { get; private set; }
        public string ValueType { get; private set; }
    }

    public class ClaimCollection : Collection<Claim> { }

    public interface IClaimsIdentity : IIdentity
    {
        ClaimCollection Claims { get; }
        IClaimsIdentity Actor { get; }
    }

    public class ClaimsIdentity : IClaimsIdentity
    {
        public ClaimsIdentity() : this(new Claim[0], null) { }

        public ClaimsIdentity(IEnumerable<Claim> claims, string authenticationType)
        {
            Claims = new ClaimCollection();
            foreach (var claim in claims) Claims.Add(claim);
            AuthenticationType = authenticationType;
        }

        public ClaimCollection Claims { get; private set; }
        public IClaimsIdentity Actor { get; set; }
        public string AuthenticationType { get; private set; }
        public bool IsAuthenticated { get { return !string.IsNullOrEmpty(AuthenticationType); } }
        public string Name { get { return Claims.Where(c => c.ClaimType == ClaimTypes.Name).Select(c => c.Value).FirstOrDefault(); } }
    }

    public interface IClaimsPrincipal : IPrincipal
    {
        IList<IClaimsIdentity> Identities { get; }
    }

    public class ClaimsPrincipal : IClaimsPrincipal
    {
        public ClaimsPrincipal(params IClaimsIdentity[] identities)
        {
            Identities = identities.ToList();
        }

        public IList<IClaimsIdentity> Identities { get; private set; }
        public IIdentity Identity { get { return Identities.FirstOrDefault(); } }

        public bool IsInRole(string role)
        {
            return Identities.Any(i => i.Claims.Any(c => c.ClaimType == ClaimTypes.Role && c.Value == role));
        }
    }

    /// <summary>Grants every resource and action to an authenticated claims principal on the thread.</summary>
    public class ClaimsPrincipalPermission : IPermission
    {
        readonly string _resource, _action;

        public ClaimsPrincipalPermission(string resource, string action)
        {
            _resource = resource;
            _action = action;
        }

        /// <summary>
        /// WIF passes the resource and action to the configured ClaimsAuthorizationManager, whose
        /// CheckAccess decides; this stub reads neither field and consults no manager.
        /// </summary>
        public void Demand()
        {
            var principal = Thread.CurrentPrincipal as IClaimsPrincipal;
            if (principal == null || principal.Identity == null || !principal.Identity.IsAuthenticated)
                throw new SecurityException("The current principal is not an authenticated claims principal.");
        }

        /// <summary>
        /// WIF's Union merges the resource-action pairs of both permissions; this stub ignores
        /// target and returns a copy of this permission.
        /// </summary>
        public IPermission Union(IPermission target) { return Copy(); }
        public IPermission Copy() { return new ClaimsPrincipalPermission(_resource, _action); }
        public IPermission Intersect(IPermission target) { throw new NotSupportedException(); }
        public bool IsSubsetOf(IPermission target) { throw new NotSupportedException(); }
        public SecurityElement ToXml() { throw new NotSupportedException(); }
        public void FromXml(SecurityElement e) { throw new NotSupportedException(); }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ClaimsPrincipalPermissionAttribute : CodeAccessSecurityAttribute
    {
        public ClaimsPrincipalPermissionAttribute(SecurityAction action) : base(action) { }

        public string Resource { get; set; }
        public string Operation { get; set; }

        public override IPermission CreatePermission()
        {
            return new ClaimsPrincipalPermission(Resource, Operation);
        }
    }
}
