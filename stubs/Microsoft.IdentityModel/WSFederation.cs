// Stand-in for the WS-Federation part of Windows Identity Foundation 3.5, which no registry
// serves: the passive token service's operations and the relying party's sign-in module, only
// the members this project calls or its configs name.
using System;
using System.Collections.Specialized;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Configuration;
using Microsoft.IdentityModel.Protocols.WSFederation;
using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.Tokens;

namespace Microsoft.IdentityModel.Protocols.WSFederation
{
    public static class WSFederationConstants
    {
        public static class Parameters
        {
            public const string Action = "wa";
            public const string Reply = "wreply";
            public const string Realm = "wtrealm";
            public const string Context = "wctx";
            public const string Result = "wresult";
        }

        public static class Actions
        {
            public const string SignIn = "wsignin1.0";
            public const string SignOut = "wsignout1.0";
        }
    }

    public abstract class WSFederationMessage
    {
        protected WSFederationMessage(Uri baseUrl, NameValueCollection parameters)
        {
            BaseUri = baseUrl;
            Parameters = parameters;
        }

        public Uri BaseUri { get; private set; }
        public NameValueCollection Parameters { get; private set; }

        public static WSFederationMessage CreateFromUri(Uri requestUri)
        {
            var baseUrl = new Uri(requestUri.GetLeftPart(UriPartial.Path));
            var parameters = HttpUtility.ParseQueryString(requestUri.Query);
            // WIF also recognizes other actions, such as wsignoutcleanup1.0. Here any wa value
            // except wsignin1.0 and wsignout1.0 throws, and so does a missing one.
            switch (parameters[WSFederationConstants.Parameters.Action])
            {
                case WSFederationConstants.Actions.SignIn: return new SignInRequestMessage(baseUrl, parameters);
                case WSFederationConstants.Actions.SignOut: return new SignOutRequestMessage(baseUrl, parameters);
                default: throw new InvalidOperationException("Not a WS-Federation sign-in or sign-out message: " + requestUri);
            }
        }
    }

    public class SignInRequestMessage : WSFederationMessage
    {
        public SignInRequestMessage(Uri baseUrl, NameValueCollection parameters) : base(baseUrl, parameters) { }

        public string Realm { get { return Parameters[WSFederationConstants.Parameters.Realm]; } }
        public string Reply { get { return Parameters[WSFederationConstants.Parameters.Reply]; } }
        public string Context { get { return Parameters[WSFederationConstants.Parameters.Context]; } }
    }

    public class SignOutRequestMessage : WSFederationMessage
    {
        public SignOutRequestMessage(Uri baseUrl, NameValueCollection parameters) : base(baseUrl, parameters) { }

        public string Reply { get { return Parameters[WSFederationConstants.Parameters.Reply]; } }
    }

    public class SignInResponseMessage : WSFederationMessage
    {
        public SignInResponseMessage(Uri baseUrl, string result, string context)
            : base(baseUrl, new NameValueCollection
            {
                { WSFederationConstants.Parameters.Action, WSFederationConstants.Actions.SignIn },
                { WSFederationConstants.Parameters.Result, result },
            })
        {
            if (context != null) Parameters.Add(WSFederationConstants.Parameters.Context, context);
        }
    }
}

namespace Microsoft.IdentityModel.Web
{
    public static class FederatedPassiveSecurityTokenServiceOperations
    {
        /// <summary>Issues a token for the request's realm to the signed-in user.</summary>
        public static SignInResponseMessage ProcessSignInRequest(SignInRequestMessage requestMessage, IPrincipal principal, SecurityTokenService.SecurityTokenService sts)
        {
            var claimsPrincipal = principal as IClaimsPrincipal ?? new ClaimsPrincipal(new ClaimsIdentity(
                new[] { new Claim(ClaimTypes.Name, principal.Identity.Name) }, principal.Identity.AuthenticationType));
            var request = new RequestSecurityToken { AppliesTo = new EndpointAddress(requestMessage.Realm), ReplyTo = requestMessage.Reply };
            var response = sts.Issue(claimsPrincipal, request);
            return new SignInResponseMessage(new Uri(response.ReplyTo), response.RequestedSecurityToken, requestMessage.Context);
        }

        /// <summary>Writes a page that posts the response's parameters to its address.</summary>
        public static void ProcessSignInResponse(SignInResponseMessage message, HttpResponse response)
        {
            var form = new StringBuilder("<html><body onload=\"document.forms[0].submit()\"><form method=\"POST\" action=\"")
                .Append(HttpUtility.HtmlAttributeEncode(message.BaseUri.AbsoluteUri)).Append("\">");
            foreach (string name in message.Parameters)
                form.AppendFormat("<input type=\"hidden\" name=\"{0}\" value=\"{1}\"/>", name, HttpUtility.HtmlAttributeEncode(message.Parameters[name]));
            response.Write(form.Append("<noscript><input type=\"submit\" value=\"Continue\"/></noscript></form></body></html>"));
        }

        public static void ProcessSignOutRequest(SignOutRequestMessage requestMessage, IPrincipal principal, string reply, HttpResponse response)
        {
            FormsAuthentication.SignOut();
            if (!string.IsNullOrEmpty(reply)) response.Redirect(reply, false);
        }
    }

    /// <summary>
    /// The relying party's module: takes the posted token into a cookie, signs the user in from
    /// it on each request, sends a 401 to the issuer and handles sign-out.
    /// </summary>
    public class WSFederationAuthenticationModule : IHttpModule
    {
        const string CookieName = "FedAuth";

        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += OnAuthenticateRequest;
            application.EndRequest += OnEndRequest;
        }

        public void Dispose() { }

        static string Issuer { get { return MicrosoftIdentityModelSection.WSFederation("issuer"); } }
        static string Realm { get { return MicrosoftIdentityModelSection.WSFederation("realm"); } }

        void OnAuthenticateRequest(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;
            var request = application.Request;
            var response = application.Response;
            string token;
            if (request.HttpMethod == "POST" && request.Form[WSFederationConstants.Parameters.Action] == WSFederationConstants.Actions.SignIn)
            {
                token = request.Form[WSFederationConstants.Parameters.Result];
                ClaimsToken.Read(token);
                // WIF keeps a session token of its own in FedAuth cookies, protected with DPAPI
                // and split into chunks. This stub stores the issuer's token itself, URL-token
                // encoded, in one cookie, and on every later request reads it again, checking
                // signature, issuer and audience each time.
                response.Cookies.Add(new HttpCookie(CookieName, HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(token))) { HttpOnly = true });
                response.Redirect(request.Form[WSFederationConstants.Parameters.Context] ?? "~/", false);
                application.CompleteRequest();
            }
            else if (request.QueryString[WSFederationConstants.Parameters.Action] == WSFederationConstants.Actions.SignOut)
            {
                response.Cookies.Add(new HttpCookie(CookieName, "") { Expires = DateTime.Now.AddDays(-1) });
                response.Redirect(Issuer + "?wa=" + WSFederationConstants.Actions.SignOut + "&wreply=" + HttpUtility.UrlEncode(Realm), false);
                application.CompleteRequest();
            }
            else if (request.Cookies[CookieName] != null && request.Cookies[CookieName].Value != "")
            {
                token = Encoding.UTF8.GetString(HttpServerUtility.UrlTokenDecode(request.Cookies[CookieName].Value));
                application.Context.User = Thread.CurrentPrincipal = ClaimsToken.Read(token);
            }
        }

        void OnEndRequest(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;
            // WIF reads passiveRedirectEnabled as a Boolean, so "True" also turns it on; this stub
            // needs the exact text "true".
            if (application.Response.StatusCode != 401 || MicrosoftIdentityModelSection.WSFederation("passiveRedirectEnabled") != "true")
                return;
            // WIF packs the return URL into wctx as ru among other pairs and reads it back from
            // there. Here wctx is the raw URL, and the sign-in POST above redirects to it as it
            // stands.
            application.Response.Redirect(Issuer + "?wa=" + WSFederationConstants.Actions.SignIn + "&wtrealm=" + HttpUtility.UrlEncode(Realm)
                + "&wctx=" + HttpUtility.UrlEncode(application.Request.RawUrl), false);
        }
    }
}
