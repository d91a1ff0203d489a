/*
 * Turns each command-line argument into a claim of a principal set on the current thread, then
 * places an order, printing "Order placed" and returning 0, or printing the SecurityException's
 * message and returning 1.
 */
using System;
using System.Linq;
using System.Security;
using System.Threading;
using Microsoft.IdentityModel.Claims;

namespace C_ClaimBasic
{
    class Program
    {
        /// <summary>
        /// Each argument "type=value" becomes one claim of the principal that places the order.
        /// </summary>
        static int Main(string[] args)
        {
            // The split stops at two parts, so "role=a=b" gives type "role" and value "a=b".
            var claims = args.Select(a => a.Split(new[] { '=' }, 2)).Select(p => new Claim(p[0], p[1]));
            Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity(claims, "C_ClaimBasic"));
            try
            {
                new OrderManager().PlaceAnOrder();
                Console.WriteLine("Order placed");
                return 0;
            }
            catch (SecurityException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
