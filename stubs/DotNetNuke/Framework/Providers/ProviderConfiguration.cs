// Stand-in for DNN's provider configuration: reads the dotnetnuke/<type> sections of the config file.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;

namespace DotNetNuke.Framework.Providers
{
    public class ProviderConfiguration
    {
        private readonly Hashtable _providers = new Hashtable();
        private string _defaultProvider;

        public string DefaultProvider
        {
            get { return _defaultProvider; }
        }

        public Hashtable Providers
        {
            get { return _providers; }
        }

        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)GetSection("dotnetnuke/" + strProvider);
        }

        /// <summary>
        /// The configuration section; in the web application the application's own web.config, whatever the request's
        /// path (a scheduled task's simulated request too).
        /// </summary>
        internal static object GetSection(string sectionName)
        {
            return AppDomain.CurrentDomain.GetData(".appVPath") != null
                ? System.Web.Configuration.WebConfigurationManager.GetWebApplicationSection(sectionName)
                : ConfigurationManager.GetSection(sectionName);
        }

        internal void LoadValuesFromConfigurationXml(XmlNode node)
        {
            _defaultProvider = node.Attributes["defaultProvider"].Value;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "providers")
                {
                    foreach (XmlNode provider in child.ChildNodes)
                    {
                        // Only add and clear children take effect in this stub; a remove child is
                        // skipped, whereas DNN's configuration takes the named provider out of the
                        // list.
                        if (provider.Name == "add")
                        {
                            Provider objProvider = new Provider(provider.Attributes);
                            _providers.Add(objProvider.Name, objProvider);
                        }
                        else if (provider.Name == "clear")
                        {
                            _providers.Clear();
                        }
                    }
                }
            }
        }
    }

    public class Provider
    {
        private readonly string _name;
        private readonly string _type;
        private readonly NameValueCollection _attributes = new NameValueCollection();

        public Provider(XmlAttributeCollection attributes)
        {
            _name = attributes["name"].Value;
            // A provider with no type attribute gets a null Type in this stub; DNN's Provider
            // reads that attribute's value directly, so a missing type fails there.
            _type = attributes["type"] == null ? null : attributes["type"].Value;
            foreach (XmlAttribute attribute in attributes)
            {
                if (attribute.Name != "name" && attribute.Name != "type")
                {
                    _attributes.Add(attribute.Name, attribute.Value);
                }
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Type
        {
            get { return _type; }
        }

        public NameValueCollection Attributes
        {
            get { return _attributes; }
        }
    }

    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public virtual object Create(object parent, object context, XmlNode node)
        {
            ProviderConfiguration objProviderConfiguration = new ProviderConfiguration();
            objProviderConfiguration.LoadValuesFromConfigurationXml(node);
            return objProviderConfiguration;
        }
    }
}
