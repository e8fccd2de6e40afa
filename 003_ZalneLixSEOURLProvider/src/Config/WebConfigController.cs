/*
 * Rewrites the site's web.config so that the URL rewrite HTTP module and the DNNFriendlyUrl
 * friendly-URL provider point at given type names, and can switch off compilation batching.
 * SaveConfig first updates the system.web httpModules entry through the ASP.NET configuration API
 * and saves it. It then reopens the same file as raw XML, creates or updates the provider entry
 * and the system.webServer module entry, and truncates and rewrites the file. Every attribute
 * write goes through setAttribute, so a rerun overwrites values instead of adding duplicates.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.IO;
using System.Xml;
using ZalneLix.SEO.URLProvider;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace ZalneLix.SEO.URLProvider.Config
{
	/// <summary>
    /// Controller class for DNNFirendly Url
	/// </summary>
	public class WebConfigController
	{
		#region Constructors

		//This procedure saves friendlyUrl & Http Module configuration to /web.config of DotNetNuke

		public void SaveConfig( string httpModuleType, string friendlyUrlType, DNNFriendlyUrl settings)
		{
			//Open Web.config configuration
			Configuration config = WebConfigurationManager.OpenWebConfiguration("~");
			//Get current setting for UrlRewrite module
			HttpModuleAction myHttpModule = this.returnUrlRewriteModule(config, false);
			// Becomes true only when the system.web UrlRewrite module exists and its type differs,
			// so config.Save runs only for a real change; when that entry is missing, nothing is
			// added through this API.
			bool changed = false;
			//Compare if varies
			if ((myHttpModule != null) && (myHttpModule.Type != httpModuleType)) 
			{
				//Set new value
				myHttpModule.Type = httpModuleType;
				//Mark as changed
				changed = true;
			}
			// This save must finish before the file is loaded as XML below; because the load comes
			// afterwards, the XML document already holds the new module type, and the later raw
			// write keeps it.
			if (changed)
				//If any setting has been changed rewrite web.config
				config.Save(ConfigurationSaveMode.Modified, false);
			config = null;
			myHttpModule = null;

			//Save the friendly Url provider definition
			string configFilePath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\" + "web.config";
			XmlDocument xmlWebConfig = new XmlDocument();
			// With no resolver, Load fetches no external resources such as a referenced DTD.
			xmlWebConfig.XmlResolver = null;
			// Opened read/write with sharing, so the same stream is read here and truncated and
			// rewritten at the end; it stays open until the final Close.
			FileStream configFile = new FileStream(configFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
			xmlWebConfig.Load(configFile);

			//Get the dnn Friendly Url Provider node if it exists
			XmlNode providersNode = 
				xmlWebConfig.SelectSingleNode("//configuration/dotnetnuke/friendlyUrl/providers");
			XmlNode dnnFriendlyUrl;

			// If the dotnetnuke friendlyUrl providers element is absent, no provider entry is
			// created, but the file is still rewritten below.
			if (providersNode != null)
			{
				dnnFriendlyUrl = 
					providersNode.SelectSingleNode("add[@name='DNNFriendlyUrl']");
				// A new bare add element is appended and then gets all its attributes from
				// writeSettingsToProvider, so a missing entry and an existing one end up with the
				// same attributes.
				if(dnnFriendlyUrl == null)
				{
					dnnFriendlyUrl = xmlWebConfig.CreateElement("add");
					providersNode.AppendChild(dnnFriendlyUrl);
				}

				writeSettingsToProvider(friendlyUrlType, settings, dnnFriendlyUrl, xmlWebConfig);

			}



			XmlNode modulesNode = 
				xmlWebConfig.SelectSingleNode("//configuration/system.webServer/modules");

			// This section exists only in files that have a system.webServer modules element;
			// without it, this part is skipped.
			if (modulesNode != null)
			{
				XmlNode urlRewriteModule = 
					modulesNode.SelectSingleNode("add[@name='UrlRewrite']");

				// A new entry gets its name first, so a later run finds it with the
				// add[@name='UrlRewrite'] query instead of adding a second one.
				if(urlRewriteModule == null)
				{
					urlRewriteModule = xmlWebConfig.CreateElement("add");
					setAttribute("name", "UrlRewrite", urlRewriteModule, xmlWebConfig);
					modulesNode.AppendChild(urlRewriteModule);
				}

				setAttribute("type", httpModuleType, urlRewriteModule, xmlWebConfig);
				// If httpModuleType equals Consts._c_ZALNELIX_HTTPMODULETYPE, preCondition becomes
				// empty and IIS runs the module for every request; any other type gets
				// managedHandler, which limits the module to requests served by managed handlers.
				if (Consts._c_ZALNELIX_HTTPMODULETYPE == httpModuleType)
				{
					setAttribute("preCondition", "", urlRewriteModule, xmlWebConfig);
				}
				else
				{
					setAttribute("preCondition", "managedHandler", urlRewriteModule, xmlWebConfig);

				}

			}

			//Write the new web.config
			configFile.Seek(0, SeekOrigin.Begin);
			// Load left the position at the end of the stream; seeking to 0 and cutting the length
			// to 0 make the save replace the whole file, so a shorter document leaves no old bytes
			// behind it.
			configFile.SetLength(0);
			xmlWebConfig.Save(configFile);
			configFile.Close();
			configFile.Dispose();
			xmlWebConfig = null;

		}

		/// <summary>
		/// Creates the attribute when the node lacks it, then assigns the value, so two calls with
		/// the same name leave one attribute holding the latest value; an empty value leaves the
		/// attribute present but empty rather than removing it.
		/// </summary>
		private static void setAttribute(string name, string value, XmlNode node, XmlDocument configFile)
		{
			XmlAttribute attrib = node.Attributes[name];
			if (attrib == null)
			{
				attrib = configFile.CreateAttribute(name);
				node.Attributes.Append(attrib);
			}
			attrib.Value = value;
		}

		/// <summary>
		/// Writes four fixed attributes onto the provider element: name DNNFriendlyUrl, the given
		/// type, an empty preCondition and urlFormat HumanFriendly; it overwrites existing values
		/// and leaves any other attributes untouched.
		/// </summary>
		private static void writeSettingsToProvider( string friendlyUrlType, DNNFriendlyUrl settings, XmlNode dnnFriendlyUrl, XmlDocument configFile)
		{
			setAttribute("name", "DNNFriendlyUrl", dnnFriendlyUrl, configFile);
			setAttribute("type", friendlyUrlType, dnnFriendlyUrl, configFile);
			setAttribute("preCondition", "", dnnFriendlyUrl, configFile);
			setAttribute("urlFormat", "HumanFriendly", dnnFriendlyUrl, configFile);



		}

	

		

		/// <summary>
		/// Does nothing when the attribute is not present.
		/// </summary>
		private void removeAttribute(string name, XmlNode node)
		{
			XmlAttribute attrib = node.Attributes[name];
			if (attrib != null)
			{
				node.Attributes.Remove(attrib);
			}
		}

		//Return the friendlyUrl configuration section of the dotnetnuke section group
		private ConfigurationSection returnFriendlyUrlProvider (Configuration config)
		{
			// Returns the friendlyUrl section of the dotnetnuke section group, or null when that
			// group is not in the configuration.
			ConfigurationSection configSection = null;
			ConfigurationSectionGroup modulesGroup = config.SectionGroups["dotnetnuke"];

			if( modulesGroup != null){
				ProviderConfiguration  moduleConfig = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
				configSection = modulesGroup.Sections["friendlyUrl"];

				foreach (object obj1 in moduleConfig.Providers.Values)
				{
					Provider p = (Provider)obj1;
					if (p.Type == Consts._c_ZALNELIX_FRIENDLYURL_TYPE)
						return configSection;
				}
			}
			return configSection;
		}

		/// <summary>
		/// SaveConfig calls this with systemWebServer false: it reads the httpModules section of
		/// the system.web group and returns the first module whose name equals UrlRewrite, or null
		/// when none matches.
		/// </summary>
		private System.Web.Configuration.HttpModuleAction returnUrlRewriteModule (
						Configuration config, bool systemWebServer)
		{
			string path = "system.web";
			ConfigurationSection configSection;
			if (systemWebServer)
			{
				path = "system.webServer";
				configSection = config.GetSection ( path);

				if( configSection != null)
					foreach (System.Configuration.PropertyInformation pi in configSection.ElementInformation.Properties)
						if (pi.Name == "UrlRewrite")
						{
							break;
						}
			}


				
			ConfigurationSectionGroup modulesGroup = config.SectionGroups[path ];

			if( modulesGroup != null){
				configSection = modulesGroup.Sections["httpModules"];
				System.Web.Configuration.HttpModulesSection httpSection  = (System.Web.Configuration.HttpModulesSection)configSection;

				foreach (System.Web.Configuration.HttpModuleAction js in httpSection.Modules)
					if (js.Name == "UrlRewrite")
						return js;
			}
			return null;
		}

		
		/// <summary>Checks if compilation batch attribute is set to false, otherwise adds batch="false"</summary>
		/// <returns>True if compilation batch setting was added.</returns>
		/// <remarks>Compilation setting batch="false" is neccessary for dnnFriendlyUrl to work without a restart. 
		/// It forces the compiler to compile the dll immediately after dnnFriendlyUrl package installation</remarks>
		public static bool IsCompilationBatchattributeAdded()
		{
			// Returns true whenever the compilation element exists, both when batch was just added
			// and when a batch attribute was already there with any value; it returns false only
			// when the element is missing. The file is rewritten only when the attribute is added.
			string configFilePath =DotNetNuke.Common.Globals.ApplicationMapPath + "\\" + "web.config";
			XmlDocument xmlWebConfig = new XmlDocument();
			xmlWebConfig.XmlResolver = null;
			FileStream configFile = new FileStream(configFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
			try
			{
				xmlWebConfig.Load(configFile);

				//Get the compilation node if it exists
				XmlNode dnnCompilationNode = 
					xmlWebConfig.SelectSingleNode("//configuration/system.web/compilation");

				if (dnnCompilationNode != null)
				{
					XmlAttribute batchAttribute = dnnCompilationNode.Attributes["batch"];
					if(batchAttribute == null)
					{
						batchAttribute = xmlWebConfig.CreateAttribute("batch");
						batchAttribute.Value = "false";
						dnnCompilationNode.Attributes.Append(batchAttribute);

						// Same truncate-then-save as in SaveConfig, so the file holds exactly the
						// new document.
						configFile.Seek(0, SeekOrigin.Begin);
						configFile.SetLength(0);
						xmlWebConfig.Save(configFile);
					}

					return (batchAttribute != null);

				}
			}
			finally
			{
				// Runs even when Load throws on malformed XML, so the file handle is always
				// released.
				configFile.Close();
				configFile.Dispose();
				xmlWebConfig = null;
			}

			return false;

		}


		#endregion


	}
}
