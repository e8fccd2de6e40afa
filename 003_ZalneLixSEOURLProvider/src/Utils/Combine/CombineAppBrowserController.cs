/*
 * Writes or deletes an App_Browsers file that registers a head adapter for HtmlHead controls under
 * refID Default. SaveHeaderAdapter first removes any existing file. It then builds the
 * browsers/browser/controlAdapters/adapter tree from scratch in memory and saves it.
 * RemoveHeaderAdapter only deletes the file. setAttribute updates an attribute in place, or
 * creates and appends it when it is absent.
 */
using System.Xml;
using System.IO;
using DotNetNuke.Common;
namespace ZalneLix.SEO.URLProvider.Utils.Combine
{
    public class CombineAppBrowserController
    {
        /// <summary>
        /// Saves the header adapter.
        /// </summary>
          public void SaveHeaderAdapter()
        {
            string _Path = Globals.ApplicationMapPath + "\\App_Browsers\\HeadAdapter.browser";

            // Deleting first means each save rebuilds the file completely instead of merging into
            // an old one.
            if (File.Exists(_Path))
            {
                File.Delete(_Path);
            }

            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();

          
            XmlElement myParentBrowers = xmldoc.CreateElement("browsers");
            xmldoc.AppendChild(myParentBrowers);

            XmlElement myBrowser = xmldoc.CreateElement("browser");
            myParentBrowers.AppendChild(myBrowser);
            setAttribute("refID", "Default", myBrowser, xmldoc);


            XmlElement myController = xmldoc.CreateElement("controlAdapters");
            myBrowser.AppendChild(myController);

            if (myController != null)
            {
                // controlAdapters was just created empty, so this lookup finds nothing and the
                // adapter element is always added.
                XmlNode myadapter = myController.SelectSingleNode("adapter[@adapterType='ZalneLix.SEO.URLProvider.Utils.Combine.HeadAdapter']");
                if (myadapter == null)
                {
                    myadapter = xmldoc.CreateElement("adapter");
                    myController.AppendChild(myadapter);
                        setAttribute("controlType", "System.Web.UI.HtmlControls.HtmlHead", myadapter, xmldoc);
                        setAttribute("adapterType", "ZalneLix.SEO.URLProvider.Utils.Combine.HeadAdapter", myadapter, xmldoc);
               }
            }

            // Save throws if the App_Browsers folder is missing, because XmlDocument.Save does not
            // create directories.
            xmldoc.Save(_Path);

            xmldoc = null;
        }

          /// <summary>
          /// Removes the header adapter.
          /// </summary>
          public void RemoveHeaderAdapter()
          {
              string _Path = Globals.ApplicationMapPath + "\\App_Browsers\\HeadAdapter.browser";
              if (File.Exists(_Path))
              {
                  File.Delete(_Path);
              }
          }

        /// <summary>
        /// Sets the attribute.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="node">The node.</param>
        /// <param name="configFile">The config file.</param>
        private static void setAttribute(string name, string value, XmlNode node, XmlDocument configFile)
        {
            // The string indexer of XmlAttributeCollection returns null for a missing attribute,
            // which leads to it being created.
            var att = node.Attributes[name];
            if (att == null)
            {
                att = configFile.CreateAttribute(name);
                node.Attributes.Append(att);
            }
            att.Value = value;
        }
    }
}
