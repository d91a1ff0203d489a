/*
 * Implements the service contract. GetData ignores its argument and lists the caller's claims,
 * read from the thread's WIF claims principal. GetDataUsingDataContract appends text to the
 * composite when its flag is set.
 */
namespace SimpleWCFService
{
    using System;
    using System.Linq;
    using System.Threading;

    using Microsoft.IdentityModel.Claims;

    public class Service1 : IService1
    {
        public string GetData(int value)
        {
            // The integer argument is unused; the result is a header line followed by one claim
            // per line.
            return string.Format("Claims are:\r\n{0}", this.DumpClaims());
        }

        public CompositeType GetDataUsingDataContract(CompositeType composite)
        {
            if (composite == null)
            {
                throw new ArgumentNullException("composite");
            }

            // With BoolValue true and StringValue "Hello ", the caller gets back "Hello Suffix";
            // with false, the object returns unchanged.
            if (composite.BoolValue)
            {
                composite.StringValue += "Suffix";
            }

            return composite;
        }

        private string DumpClaims()
        {
            var principal = Thread.CurrentPrincipal as IClaimsPrincipal;
            // Throws unless the thread principal is a WIF claims principal.
            if (principal == null) throw new Exception("The binding must be federated with WIF");

            var ci = principal.Identity as IClaimsIdentity;
            // Only claims of the principal's primary identity are listed, each formatted as "type:
            // value".
            var values = ci.Claims.Select(c => string.Format("{0}: {1}", c.ClaimType, c.Value));

            return string.Join("\r\n", values.ToArray());
        }
    }
}
