/*
 * Guards order placement with claims-based authorization: the attributes demand two resource1
 * operations, and the body repeats one of them imperatively. It then requires the current thread
 * principal to hold a reliability claim above 7 and an age claim of at least 21. PlaceAnOrder
 * either returns true or throws.
 */
using System;
using System.Security;
using System.Security.Permissions;
using Microsoft.IdentityModel.Claims;
using System.Threading;
using System.Security.Principal;

namespace C_ClaimBasic
{
    class OrderManager
    {
        [ClaimsPrincipalPermission(SecurityAction.Demand, Resource = "resource1", Operation = "action1")]
        [ClaimsPrincipalPermission(SecurityAction.Demand, Resource = "resource1", Operation = "action2")]
        public bool PlaceAnOrder()
        {
            CheckAccess1();
            CheckAccess2();

            return true;
        }

        private void CheckAccess1()
        {
            ClaimsPrincipalPermission permission = new ClaimsPrincipalPermission("resource1", "action1");
            // Both permissions are identical, so the union still demands only resource1/action1.
            permission.Union(new ClaimsPrincipalPermission("resource1", "action1")).Demand();
        }

        private void CheckAccess2()
        {
            string exceptionMessage = "Authorization failed";
            // A principal that is not a ClaimsPrincipal becomes null here, and the lambdas then
            // fail on p.Identity.
            ClaimsPrincipal principal = Thread.CurrentPrincipal as ClaimsPrincipal;

            Func<IClaimsPrincipal, bool> reliabilityFunc = GetReliabilityFunc();
            Func<IClaimsPrincipal, bool> ageFunc = GetAgeFunc();

            if (!reliabilityFunc(principal))
                throw new SecurityException(exceptionMessage);

            if (!ageFunc(principal))
                throw new SecurityException(exceptionMessage);
        }

        private Func<IClaimsPrincipal, bool> GetReliabilityFunc()
        {
            return p =>
            {
                ClaimsIdentity identity = p.Identity as ClaimsIdentity;

                foreach (Claim claim in identity.Claims)
                {
                    // Any single matching claim passes: "8" passes, but "7" fails. A non-numeric
                    // value makes int.Parse throw.
                    if ((claim.ClaimType == "http://obnelio/reliability") && (int.Parse(claim.Value) > 7))
                    {
                        return true;
                    }
                }

                return false;
            };
        }

        private Func<IClaimsPrincipal, bool> GetAgeFunc()
        {
            return p =>
            {
                ClaimsIdentity identity = p.Identity as ClaimsIdentity;
                foreach (Claim claim in identity.Claims)
                {
                    // The bound is inclusive, so "21" passes and "20" fails. The claim type must
                    // match exactly, including case.
                    if ((claim.ClaimType == "http://obnelio/Age") && (int.Parse(claim.Value) >= 21))
                    {
                        return true;
                    }
                }

                return false;
            };
        }

    }
}
