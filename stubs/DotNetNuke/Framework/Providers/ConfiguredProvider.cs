// Stand-in helper: the default provider that a dotnetnuke/<section> of web.config names (its type), as DNN's
// members, roles and profiles providers are chosen; DNN's own when the section is missing.
using System;
using System.Collections;
using DotNetNuke.Framework;

namespace DotNetNuke.Framework.Providers
{
    internal static class ConfiguredProvider
    {
        private static readonly Hashtable _instances = Hashtable.Synchronized(new Hashtable());

        internal static object Create(string section, Type fallback)
        {
            ProviderConfiguration configuration = null;
            try
            {
                configuration = ProviderConfiguration.GetProviderConfiguration(section);
            }
            catch (System.Configuration.ConfigurationException)
            {
            }
            Type type = fallback;
            if (configuration != null && configuration.Providers[configuration.DefaultProvider] != null)
            {
                type = Reflection.CreateType(((Provider)configuration.Providers[configuration.DefaultProvider]).Type);
            }
            object instance = _instances[type];
            if (instance == null)
            {
                instance = Activator.CreateInstance(type);
                _instances[type] = instance;
            }
            return instance;
        }
    }
}
