/*
 * Speaks raw SOAP over HttpClient to the active STS on port 8083 and the WCF service on 8084,
 * without a generated client. Soap wraps a body and a WS-Security header in an envelope. Issue
 * sends a WS-Trust Issue request with a UsernameToken. Token cuts the issued token out of that
 * reply so it can go into the Security header of a service call. Failures are checked through the
 * faultstring of the returned fault.
 */
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Security.Tests
{
    public class WcfTests
    {
        const string Service = "http://localhost:8084/Service1.svc";

        static string Soap(string url, string action, string security, string body)
        {
            // The security argument is inserted as-is: a UsernameToken, an issued token, or empty
            // for a header with no token.
            var envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Header>"
                + "<wsse:Security xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">"
                + security + "</wsse:Security></s:Header><s:Body>" + body + "</s:Body></s:Envelope>";
            var content = new StringContent(envelope, Encoding.UTF8, "text/xml");
            // SOAP 1.1 carries the action in a quoted SOAPAction header.
            content.Headers.Add("SOAPAction", "\"" + action + "\"");
            // PostAsync does not throw on an error status, so a fault reply still comes back as
            // text for the tests to search.
            return new HttpClient().PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
        }

        static string Issue(string user, string password, string appliesTo, string requiredClaim)
        {
            // User, password, address and claim type are concatenated into the XML unescaped, so
            // they must not contain markup characters.
            return Soap("http://localhost:8083/ActiveSTS.svc", "http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/Issue",
                "<wsse:UsernameToken><wsse:Username>" + user + "</wsse:Username><wsse:Password>" + password + "</wsse:Password></wsse:UsernameToken>",
                "<wst:RequestSecurityToken xmlns:wst=\"http://docs.oasis-open.org/ws-sx/ws-trust/200512\">"
                + "<wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\"><wsa:EndpointReference xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">"
                + "<wsa:Address>" + appliesTo + "</wsa:Address></wsa:EndpointReference></wsp:AppliesTo>"
                + "<wst:Claims Dialect=\"http://schemas.xmlsoap.org/ws/2005/05/identity\"><i:ClaimType xmlns:i=\"http://schemas.xmlsoap.org/ws/2005/05/identity\" Uri=\""
                + requiredClaim + "\" /></wst:Claims></wst:RequestSecurityToken>");
        }

        static string Token()
        {
            // Greedy match from the first "<Token " to the last "</Token>". Without
            // RegexOptions.Singleline, "." stops at line breaks, so the token element must be on
            // one line.
            return Regex.Match(Issue("pippo", "pippo", Service, "http://Obnelio/QuotationClass"), "<Token .*</Token>").Value;
        }

        static string GetData(string security)
        {
            return Soap(Service, "http://tempuri.org/IService1/GetData", security, "<GetData xmlns=\"http://tempuri.org/\"><value>1</value></GetData>");
        }

        [Fact]
        public void AldaDorIssuesATokenWithTheRequiredClaim()
        {
            var token = Token();
            Assert.StartsWith("<Token Issuer=\"AldaDor\" Audience=\"http://localhost:8084/Service1.svc\"", token);
            Assert.Contains("claims/name\" ValueType=\"http://www.w3.org/2001/XMLSchema#string\">pippo</Claim>", token);
            Assert.Contains("claims/role\" ValueType=\"http://www.w3.org/2001/XMLSchema#string\">User</Claim>", token);
            Assert.Contains("<Claim Type=\"http://Obnelio/QuotationClass\"", token);
            // Only the required claim was requested, so the other account claim must be absent.
            Assert.DoesNotContain("http://Obnelio/Something", token);
        }

        [Fact]
        public void GetDataReturnsTheCallersClaims()
        {
            var result = Regex.Match(GetData(Token()), "<GetDataResult>(.*)</GetDataResult>", RegexOptions.Singleline).Groups[1].Value;
            // Line endings may be CRLF or LF, and the quotation class value must be a single
            // digit.
            Assert.Matches("^Claims are:\r?\nhttp://schemas.xmlsoap.org/ws/2005/05/identity/claims/name: pippo\r?\n"
                + "http://schemas.microsoft.com/ws/2008/06/identity/claims/role: User\r?\nhttp://Obnelio/QuotationClass: \\d$", result);
        }

        [Fact]
        public void GetDataUsingDataContractAppendsSuffix()
        {
            var reply = Soap(Service, "http://tempuri.org/IService1/GetDataUsingDataContract", Token(),
                "<GetDataUsingDataContract xmlns=\"http://tempuri.org/\"><composite xmlns:a=\"http://schemas.datacontract.org/2004/07/SimpleWCFService\">"
                + "<a:BoolValue>true</a:BoolValue><a:StringValue>Hello </a:StringValue></composite></GetDataUsingDataContract>");
            // Sends StringValue "Hello " and expects "Hello Suffix" back, so the service appends
            // "Suffix".
            Assert.Contains("StringValue>Hello Suffix</", reply);
        }

        [Theory]
        [InlineData("wrong", Service, "http://Obnelio/QuotationClass", "The user name or password is not valid")]
        [InlineData("pippo", "http://localhost:9999/", "http://Obnelio/QuotationClass", "The AppliesTo address http://localhost:9999/ is not configured")]
        [InlineData("pippo", Service, "http://Obnelio/Missing", "Can't find http://Obnelio/Missing in the repository")]
        public void AldaDorAnswersAFaultForABadRequest(string password, string appliesTo, string requiredClaim, string message)
        {
            // The fault text is matched exactly, including the empty xml:lang attribute.
            Assert.Contains("<faultstring xml:lang=\"\">" + message + "</faultstring>", Issue("pippo", password, appliesTo, requiredClaim));
        }

        [Fact]
        public void ACallWithoutATokenIsRefused()
        {
            // An empty Security header carries no token and must be answered with a fault.
            Assert.Contains("<faultstring xml:lang=\"\">The request carries no token</faultstring>", GetData(""));
        }
    }
}
