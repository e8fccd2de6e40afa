// Stand-in for DNN's Reflection helper: creates a provider's class from the configured default provider name.
using System;
using System.Collections;
using System.Web.Compilation;
using DotNetNuke.Framework.Providers;

namespace DotNetNuke.Framework
{
    public class Reflection
    {
        private static readonly Hashtable _types = Hashtable.Synchronized(new Hashtable());

        public static object CreateObject(string ObjectProviderType, string ObjectNamespace, string ObjectAssemblyName)
        {
            string defaultProvider = ProviderConfiguration.GetProviderConfiguration(ObjectProviderType).DefaultProvider;
            string typeName = ObjectNamespace + "." + defaultProvider;
            if (!string.IsNullOrEmpty(ObjectAssemblyName))
            {
                typeName += ", " + ObjectAssemblyName;
            }
            return Activator.CreateInstance(CreateType(typeName));
        }

        public static Type CreateType(string TypeName)
        {
            Type objType = (Type)_types[TypeName];
            if (objType == null)
            {
                objType = Type.GetType(TypeName, false, true);
                if (objType == null && System.Web.HttpContext.Current != null)
                {
                    objType = BuildManager.GetType(TypeName, false, true);
                }
                if (objType == null)
                {
                    foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        objType = assembly.GetType(TypeName, false, true);
                        if (objType != null)
                        {
                            break;
                        }
                    }
                }
                if (objType == null)
                {
                    throw new TypeLoadException("Type not found: " + TypeName);
                }
                _types[TypeName] = objType;
            }
            return objType;
        }
    }
}
