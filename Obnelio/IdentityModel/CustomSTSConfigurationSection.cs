/*
 * Defines a custom configuration section, read through ConfigurationManager. It has a required
 * General element that names the issuer and its signing certificate and carries optional metadata
 * values, plus a collection of relying parties keyed by their validation URI, each with an
 * optional encryption certificate name. Get casts whatever is registered under the given name, so
 * a section that is not declared gives null and a section of another type throws
 * InvalidCastException.
 */
using System.Configuration;

namespace Obnelio.IdentityModel
{
    /// <summary>
    /// The token services' own settings: the issuer, its signing certificate and the relying parties it serves.
    /// </summary>
    public class CustomSTSConfigurationSection : ConfigurationSection
    {
        public static CustomSTSConfigurationSection Get(string sectionName)
        {
            return (CustomSTSConfigurationSection)ConfigurationManager.GetSection(sectionName);
        }

        [ConfigurationProperty("General", IsRequired = true)]
        public GeneralElement General
        {
            get { return (GeneralElement)this["General"]; }
        }

        /// <summary>
        /// No item name is set on the collection, so its entries use the default add, remove and
        /// clear tags inside RelyingPartys.
        /// </summary>
        [ConfigurationProperty("RelyingPartys")]
        [ConfigurationCollection(typeof(RelyingPartyElement))]
        public RelyingPartyElementCollection RelyingPartys
        {
            get { return (RelyingPartyElementCollection)this["RelyingPartys"]; }
        }
    }

    public class GeneralElement : ConfigurationElement
    {
        [ConfigurationProperty("IssuerName", IsRequired = true)]
        public string IssuerName { get { return (string)this["IssuerName"]; } }

        [ConfigurationProperty("X509NameSignCertificate", IsRequired = true)]
        public string X509NameSignCertificate { get { return (string)this["X509NameSignCertificate"]; } }

        [ConfigurationProperty("Metadata_ContactName")]
        public string Metadata_ContactName { get { return (string)this["Metadata_ContactName"]; } }

        [ConfigurationProperty("Metadata_ActiveSTSUrl")]
        public string Metadata_ActiveSTSUrl { get { return (string)this["Metadata_ActiveSTSUrl"]; } }
    }

    public class RelyingPartyElement : ConfigurationElement
    {
        /// <summary>
        /// Because UriValidation is the collection's key, two relying parties with the same value
        /// in one collection make loading fail with a configuration error.
        /// </summary>
        [ConfigurationProperty("UriValidation", IsRequired = true, IsKey = true)]
        public string UriValidation { get { return (string)this["UriValidation"]; } }

        [ConfigurationProperty("X509EncryptTokenForRPCertificate")]
        public string X509EncryptTokenForRPCertificate { get { return (string)this["X509EncryptTokenForRPCertificate"]; } }
    }

    public class RelyingPartyElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new RelyingPartyElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((RelyingPartyElement)element).UriValidation;
        }
    }
}
