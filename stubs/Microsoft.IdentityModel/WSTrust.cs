// Stand-in for the WCF part of Windows Identity Foundation 3.5, which no registry serves: the
// WS-Trust 1.3 Issue endpoint of an active token service, and the behavior that puts the caller's
// token on the thread of a relying party's service. Only what this project's configs name.
using System;
using System.Collections.ObjectModel;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Web.Compilation;
using System.Web.Security;
using System.Xml;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Configuration;
using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.Tokens;

namespace Microsoft.IdentityModel.Protocols.WSTrust
{
    static class WSSecurity
    {
        public const string Namespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        /// <summary>The message's WS-Security header as a document, or null.</summary>
        public static XmlDocument ReadHeader(Message message)
        {
            int index = message.Headers.FindHeader("Security", Namespace);
            if (index < 0) return null;
            var header = new XmlDocument { PreserveWhitespace = true };
            header.Load(message.Headers.GetReaderAtHeader(index));
            return header;
        }
    }

    [ServiceContract(Namespace = WSTrust13Service.Namespace)]
    public interface IWSTrust13SyncContract
    {
        /// <summary>
        /// WIF's WS-Trust 1.3 contract also has Cancel, Renew and Validate operations; this one
        /// answers Issue only.
        /// </summary>
        [OperationContract(Action = WSTrust13Service.Namespace + "/RST/Issue", ReplyAction = WSTrust13Service.Namespace + "/RSTRC/IssueFinal")]
        Message Issue(Message request);
    }

    /// <summary>
    /// Issues a token to the user of the request's UsernameToken, for its AppliesTo and Claims,
    /// or answers with a fault carrying the error's message.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WSTrust13Service : IWSTrust13SyncContract
    {
        public const string Namespace = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";
        const string IdentityNamespace = "http://schemas.xmlsoap.org/ws/2005/05/identity";
        readonly SecurityTokenServiceConfiguration _configuration;

        public WSTrust13Service(SecurityTokenServiceConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Message Issue(Message request)
        {
            try
            {
                var header = WSSecurity.ReadHeader(request);
                // WIF validates the UsernameToken through WCF security and its configured token
                // handler. This stub reads Username and Password from the header itself and asks
                // the Membership provider.
                string user = header == null ? null : header.GetElementsByTagName("Username", WSSecurity.Namespace).Cast<XmlNode>().Select(n => n.InnerText).FirstOrDefault();
                string password = header == null ? null : header.GetElementsByTagName("Password", WSSecurity.Namespace).Cast<XmlNode>().Select(n => n.InnerText).FirstOrDefault();
                if (user == null || !Membership.ValidateUser(user, password))
                    throw new FaultException("The user name or password is not valid");

                var body = new XmlDocument();
                body.Load(request.GetReaderAtBodyContents());
                var rst = new RequestSecurityToken();
                // WIF reads AppliesTo from the wsp:AppliesTo element; here the first WS-Addressing
                // Address found anywhere in the body is taken.
                var address = body.GetElementsByTagName("Address", "http://www.w3.org/2005/08/addressing").Cast<XmlNode>().FirstOrDefault();
                if (address != null) rst.AppliesTo = new EndpointAddress(address.InnerText.Trim());
                foreach (XmlElement claim in body.GetElementsByTagName("ClaimType", IdentityNamespace))
                    rst.Claims.Add(new RequestClaim(claim.GetAttribute("Uri"), claim.GetAttribute("Optional") == "true"));

                var principal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user) }, "UserName"));
                var response = _configuration.CreateSecurityTokenService().Issue(principal, rst);
                string reply = "<RequestSecurityTokenResponseCollection xmlns=\"" + Namespace + "\"><RequestSecurityTokenResponse><RequestedSecurityToken>"
                    + response.RequestedSecurityToken + "</RequestedSecurityToken></RequestSecurityTokenResponse></RequestSecurityTokenResponseCollection>";
                return Message.CreateMessage(request.Version, Namespace + "/RSTRC/IssueFinal", XmlReader.Create(new StringReader(reply)));
            }
            catch (Exception e) when (!(e is FaultException))
            {
                throw new FaultException(e.Message);
            }
        }
    }

    /// <summary>Hosts the token service that the .svc's Service names by its configuration type.</summary>
    public class WSTrustServiceHostFactory : ServiceHostFactory
    {
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            var configuration = (SecurityTokenServiceConfiguration)Activator.CreateInstance(BuildManager.GetType(constructorString, true));
            var host = new ServiceHost(new WSTrust13Service(configuration), baseAddresses);
            // WIF's host takes its endpoints from configuration; this one adds a single
            // BasicHttpBinding endpoint at the base address in code.
            host.AddServiceEndpoint(typeof(IWSTrust13SyncContract), new BasicHttpBinding(), "");
            return host;
        }
    }
}

namespace Microsoft.IdentityModel.Configuration
{
    /// <summary>The federatedServiceHostConfiguration behavior extension.</summary>
    public class ConfigureServiceHostBehaviorExtensionElement : BehaviorExtensionElement
    {
        public override Type BehaviorType { get { return typeof(FederatedServiceBehavior); } }

        protected override object CreateBehavior()
        {
            return new FederatedServiceBehavior();
        }
    }

    /// <summary>
    /// Runs each operation with the principal of the token in the request's WS-Security header;
    /// a request without a valid token gets a fault.
    /// </summary>
    public class FederatedServiceBehavior : IServiceBehavior, ICallContextInitializer
    {
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (var operation in host.ChannelDispatchers.OfType<ChannelDispatcher>().SelectMany(c => c.Endpoints).SelectMany(e => e.DispatchRuntime.Operations))
                operation.CallContextInitializers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            var previous = Thread.CurrentPrincipal;
            var header = WSSecurity.ReadHeader(message);
            var token = header == null ? null : header.GetElementsByTagName("Token", ClaimsToken.Namespace).Cast<XmlNode>().FirstOrDefault();
            if (token == null) throw new FaultException("The request carries no token");
            try
            {
                // WIF validates the caller's token through WCF message security with its federated
                // service credentials. This stub takes the token element straight from the header
                // and applies only the checks in ClaimsToken.Read.
                Thread.CurrentPrincipal = ClaimsToken.Read(token.OuterXml);
            }
            catch (SecurityTokenException e)
            {
                throw new FaultException(e.Message);
            }
            return previous;
        }

        public void AfterInvoke(object correlationState)
        {
            Thread.CurrentPrincipal = (System.Security.Principal.IPrincipal)correlationState;
        }
    }
}
