/*
 * Switches flags on the clientDependency providers already listed in web.config:
 * enableCompositeFiles on six file-registration providers, plus enableCssMinify, enableJsMinify
 * and persistFiles on CompositeFileProcessor. SaveConfig loads the file through a read-write
 * stream, passes each flag to setProviderAttributeValue, then truncates the stream and saves the
 * whole document back. Only attributes that already exist on a provider entry are changed; no
 * providers or attributes are ever added.
 */
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using DotNetNuke.Common;
using System.Xml;
using DotNetNuke.Security;

namespace ZalneLix.SEO.URLProvider.Utils.CorePerform
{
    public class CPWebConfigController
    {
        public void SaveConfig(bool pDnnBodyProvider, bool pDnnFormBottomProvider, bool pPageHeaderProvider,
            bool pLazyLoadProvider, bool pLoaderControlProvider, bool pDnnPageHeaderProvider, bool pEnableCssMinify,
            bool pEnableJsMinify, bool pPersistFiles)
        {
            var filePath = Globals.ApplicationMapPath + "\\web.config";
            var configFile = new XmlDocument();
            var objFileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            configFile.Load(objFileStream);


            //Providers
            var nodeProviders = configFile.SelectSingleNode("//configuration/clientDependency/fileRegistration/providers");
            // If the providers element is missing, the six enableCompositeFiles flags are dropped
            // without notice, while the processor flags below are still applied.
            if (nodeProviders != null)
            {
                // bool.ToString yields "True" or "False", so true here gives
                // enableCompositeFiles="True".
                setProviderAttributeValue(nodeProviders, "DnnBodyProvider", "enableCompositeFiles", pDnnBodyProvider.ToString(), configFile);
                setProviderAttributeValue(nodeProviders, "DnnFormBottomProvider", "enableCompositeFiles", pDnnFormBottomProvider.ToString(), configFile);
                setProviderAttributeValue(nodeProviders, "PageHeaderProvider", "enableCompositeFiles", pPageHeaderProvider.ToString(), configFile);
                setProviderAttributeValue(nodeProviders, "LazyLoadProvider", "enableCompositeFiles", pLazyLoadProvider.ToString(), configFile);
                setProviderAttributeValue(nodeProviders, "LoaderControlProvider", "enableCompositeFiles", pLoaderControlProvider.ToString(), configFile);
                setProviderAttributeValue(nodeProviders, "DnnPageHeaderProvider", "enableCompositeFiles", pDnnPageHeaderProvider.ToString(), configFile);
            }

            var nodeFileProcessingProviders = configFile.SelectSingleNode("//configuration/clientDependency/compositeFiles/fileProcessingProviders");
            if (nodeFileProcessingProviders != null)
            {
                setProviderAttributeValue(nodeFileProcessingProviders, "CompositeFileProcessor", "enableCssMinify", pEnableCssMinify.ToString(), configFile);
                setProviderAttributeValue(nodeFileProcessingProviders, "CompositeFileProcessor", "enableJsMinify", pEnableJsMinify.ToString(), configFile);
                setProviderAttributeValue(nodeFileProcessingProviders, "CompositeFileProcessor", "persistFiles", pPersistFiles.ToString(), configFile);
            }
          

            // Truncating before the save keeps the old file's trailing bytes out of the rewritten
            // document.
            objFileStream.Seek(0, SeekOrigin.Begin);
            objFileStream.SetLength(0);
            configFile.Save(objFileStream);
            objFileStream.Close();
            objFileStream.Dispose();

            configFile = null;
        }

        private static void setAttribute(string name, string value, XmlNode node, XmlDocument configFile)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr == null)
            {
                attr = configFile.CreateAttribute(name);
                node.Attributes.Append(attr);
            }
            attr.Value = value;
        }

        /// <summary>
        /// Only the first add element with the given name is used. If it does not already carry the
        /// attribute, nothing is written. Because the attribute exists, setAttribute only changes
        /// its value and never appends, so the collection being enumerated is not modified during
        /// the loop.
        /// </summary>
        private static void setProviderAttributeValue(XmlNode providers, string pProviderName, string pAttributeName, string pAttributeValue, XmlDocument configFile)
        {
            var providerNode = providers.SelectSingleNode("add[@name='" + pProviderName + "']");
            if (providerNode != null)
            {
                foreach (XmlAttribute attr  in providerNode.Attributes)
                {
                    if (attr.Name == pAttributeName)
                    {
                        setAttribute(pAttributeName, pAttributeValue, providerNode, configFile); 
                    }
                }
            }
        }
    }
}
