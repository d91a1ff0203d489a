/*
 * Handles WS-Federation passive requests by reading the action query parameter and branching on
 * it. A sign-in parses the request from the URL and needs an authenticated user. It builds a token
 * service on the shared configuration, issues a response and writes it to the HTTP response. A
 * sign-out keeps the reply address only when GetRPInfo matches it to a configured relying party,
 * and drops it otherwise. Any other action raises an error, and every exception leaves wrapped in
 * a general Exception.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace IxvoTec
{
    public class PassiveFederationHandler : System.Web.IHttpHandler
    {
        public void ProcessRequest(System.Web.HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            System.Security.Principal.IPrincipal user = context.User;
            // Null when the parameter is missing, so the request then falls to the
            // unexpected-action branch.
            string action = request.QueryString[Microsoft.IdentityModel.Protocols.WSFederation.WSFederationConstants.Parameters.Action];

            try
            {
                if (action == Microsoft.IdentityModel.Protocols.WSFederation.WSFederationConstants.Actions.SignIn)
                {
                    Microsoft.IdentityModel.Protocols.WSFederation.SignInRequestMessage requestmessage = (Microsoft.IdentityModel.Protocols.WSFederation.SignInRequestMessage)Microsoft.IdentityModel.Protocols.WSFederation.WSFederationMessage.CreateFromUri(request.Url);
                    // An anonymous caller gets an UnauthorizedAccessException, which the catch
                    // below still wraps like any other failure.
                    if (user != null && user.Identity != null && user.Identity.IsAuthenticated)
                    {
                        
                        // A new service instance per request, built on the single configuration
                        // held in application state.
                        Microsoft.IdentityModel.SecurityTokenService.SecurityTokenService sts = new PassiveSecurityTokenService(PassiveSecurityTokenServiceConfiguration.Current);
                        // The request and the caller's principal go through the service's GetScope
                        // and GetOutputClaimsIdentity to build the response, which the next line
                        // writes out.
                        Microsoft.IdentityModel.Protocols.WSFederation.SignInResponseMessage responsemessage = Microsoft.IdentityModel.Web.FederatedPassiveSecurityTokenServiceOperations.ProcessSignInRequest(requestmessage, user, sts);
                        Microsoft.IdentityModel.Web.FederatedPassiveSecurityTokenServiceOperations.ProcessSignInResponse(responsemessage, response);
                    }
                    else
                    {
                        throw new UnauthorizedAccessException();
                    }
                }
                else if (action == Microsoft.IdentityModel.Protocols.WSFederation.WSFederationConstants.Actions.SignOut)
                {
                    Microsoft.IdentityModel.Protocols.WSFederation.SignOutRequestMessage requestmessage = (Microsoft.IdentityModel.Protocols.WSFederation.SignOutRequestMessage)Microsoft.IdentityModel.Protocols.WSFederation.WSFederationMessage.CreateFromUri(request.Url);
                    string reply = requestmessage.Reply;
                    string validationUri;
                    string encryptionCertificate;
                    // Only the boolean matters here: a reply with no configured relying-party
                    // prefix becomes null, so sign-out doesn't send the browser to it.
                    if (reply != null && !PassiveSecurityTokenService.GetRPInfo(reply, out validationUri, out encryptionCertificate))
                        reply = null;
                    Microsoft.IdentityModel.Web.FederatedPassiveSecurityTokenServiceOperations.ProcessSignOutRequest(requestmessage, user, reply, response);
                }
                else
                {
                    // An empty or missing action shows as "<EMPTY>" so the message never has a
                    // blank between the quotes.
                    throw new System.InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The action '{0}' (Request.QueryString['{1}']) is unexpected. Expected actions are: '{2}' or '{3}'.",
                                                             (string.IsNullOrEmpty(action) ? "<EMPTY>" : action), Microsoft.IdentityModel.Protocols.WSFederation.WSFederationConstants.Parameters.Action,
                                                             Microsoft.IdentityModel.Protocols.WSFederation.WSFederationConstants.Actions.SignIn, Microsoft.IdentityModel.Protocols.WSFederation.WSFederationConstants.Actions.SignOut));
                }
            }
            catch (Exception e)
            {
                // Every failure, the unauthorized case included, surfaces as this generic
                // Exception with the real cause as InnerException.
                throw new Exception("An unexpected error occurred when processing the request. See inner exception for details.", e);
            }
        }

        public bool IsReusable
        {
            // False makes ASP.NET use a fresh handler instance for each request.
            get { return false; }
        }

    }
}
