// Stand-in for the token handling and settings of Windows Identity Foundation 3.5, which no
// registry serves. Its token is an XML element of its own, in place of SAML:
// <Token Issuer="..." Audience="..."><Claim Type="..." ValueType="...">value</Claim>...</Token>,
// signed with XML-DSig and the issuer's certificate in KeyInfo.
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.IdentityModel.Claims;

namespace Microsoft.IdentityModel.Configuration
{
    /// <summary>
    /// The &lt;microsoft.identityModel&gt; section: its &lt;service&gt; element as XML, read by the
    /// members below.
    /// </summary>
    public class MicrosoftIdentityModelSection : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            // WIF's section parses and validates the element into typed settings. This handler
            // hands back the raw node, so a misspelled element or attribute shows only as an XPath
            // query that finds nothing.
            return section;
        }

        static XmlNode Service
        {
            get
            {
                var section = (XmlNode)ConfigurationManager.GetSection("microsoft.identityModel");
                if (section == null) throw new ConfigurationErrorsException("The microsoft.identityModel section is missing");
                return section.SelectSingleNode("service");
            }
        }

        public static IEnumerable<string> Values(string xpath)
        {
            return Service.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.Value);
        }

        public static string WSFederation(string attribute)
        {
            return Values("federatedAuthentication/wsFederation/@" + attribute).FirstOrDefault();
        }
    }
}

namespace Microsoft.IdentityModel.Tokens
{
    public static class ClaimsToken
    {
        public const string Namespace = "urn:stand-in:identitymodel:token";

        public static string Write(string issuer, string audience, IClaimsIdentity identity, X509Certificate2 certificate)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            var token = (XmlElement)document.AppendChild(document.CreateElement("Token", Namespace));
            token.SetAttribute("Issuer", issuer);
            token.SetAttribute("Audience", audience);
            foreach (var claim in identity.Claims)
            {
                var element = (XmlElement)token.AppendChild(document.CreateElement("Claim", Namespace));
                element.SetAttribute("Type", claim.ClaimType);
                element.SetAttribute("ValueType", claim.ValueType);
                element.InnerText = claim.Value;
            }

            var signed = new SignedXml(document) { SigningKey = certificate.PrivateKey };
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signed.AddReference(reference);
            signed.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signed.ComputeSignature();
            token.AppendChild(document.ImportNode(signed.GetXml(), true));
            return token.OuterXml;
        }

        /// <summary>
        /// Accepts a token whose signature holds, whose certificate is a trusted issuer and whose
        /// audience is one of the configured audienceUris.
        /// </summary>
        public static ClaimsPrincipal Read(string xml)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            var token = document.DocumentElement;
            var signature = token.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (token.LocalName != "Token" || token.NamespaceURI != Namespace || signature.Count != 1)
                throw new SecurityTokenException("Not a signed token");
            var signed = new SignedXml(document);
            signed.LoadXml((XmlElement)signature[0]);
            var certificate = signed.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
            if (certificate == null || signed.SignedInfo.References.Count != 1 || ((Reference)signed.SignedInfo.References[0]).Uri != ""
                || !signed.CheckSignature(certificate, true))
                throw new SecurityTokenException("The token's signature does not hold");

            var trusted = Configuration.MicrosoftIdentityModelSection.Values("issuerNameRegistry/trustedIssuers/add/@thumbprint");
            if (!trusted.Any(t => string.Equals(t, certificate.Thumbprint, System.StringComparison.OrdinalIgnoreCase)))
                throw new SecurityTokenException("The token's issuer " + certificate.Subject + " is not trusted");
            var audience = token.GetAttribute("Audience");
            if (!Configuration.MicrosoftIdentityModelSection.Values("audienceUris/add/@value").Contains(audience))
                throw new SecurityTokenException("The token's audience " + audience + " is not accepted");

            var claims = token.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Claim" && e.NamespaceURI == Namespace)
                .Select(e => new Claim(e.GetAttribute("Type"), e.InnerText, e.GetAttribute("ValueType")));
            // WIF also rejects a token outside its validity period; this token carries no lifetime
            // and Read checks none, so a token that passed once keeps passing.
            return new ClaimsPrincipal(new ClaimsIdentity(claims, "Federation"));
        }
    }
}
