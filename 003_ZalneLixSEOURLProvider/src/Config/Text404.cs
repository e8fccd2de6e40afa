/*
 * Keeps per-portal 404 texts, each keyed by a code, and maps them to an XML file in the module's
 * configuration folder with XmlSerializer. AddText and LoadAll fill the in-memory list of Portal
 * and Message objects, and Save writes that list back. GetText reads the list or, when it is
 * empty, queries the file directly. A lookup that reaches neither an in-memory portal nor a file
 * match ends in the localized default text from the module's resource file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using DotNetNuke.Services.Localization;

namespace ZalneLix.SEO.URLProvider.Config
{
    [Serializable]
    [XmlRoot("ZalneLix.SEO.URLProvider_404-ML-MP-Text")]
    public class Text404
    {
        /// <summary>
        /// Public so XmlSerializer writes it as a Portals element holding Portal items.
        /// </summary>
        [XmlArray("Portals")]
        [XmlArrayItem("Portal", typeof(Portal))]
        public List<Portal> _listPortals;

        public Text404()
        {
            _listPortals = new List<Portal>();
        }

        public Text404(string moduleFolderName)
        {
            _listPortals = new List<Portal>();
            this.moduleFolderName = moduleFolderName;
        }

        /// <summary>
        /// Private, so XmlSerializer neither writes nor reads it; it is set only by the second
        /// constructor and is used to build the file path.
        /// </summary>
        private string moduleFolderName { get; set; }

        /// <summary>
        /// Works as an upsert: an existing portal and code gets its text overwritten, a known
        /// portal gains a new message, and an unknown portal is created holding just this message.
        /// </summary>
        public void AddText(int portalID, string code, string text)
        {
            Portal portal = _listPortals.Find(p => p.ID == portalID);
            if (portal != null)
            {
                Message msg = portal._listMessages.Find(m => m._code == code);
                if (msg != null)
                {
                    msg._text = text;
                }
                else
                {
                    portal.AddItem(new Message(code, text));
                }
            }
            else
            {
                var newPortal = new Portal(portalID);
                newPortal.AddItem(new Message(code, text));
                _listPortals.Add(newPortal);
            }
        }

        public string GetText(int portalID, string code)
        {
            // Example: with portals loaded, portal 2 present but lacking the code returns an empty
            // string, while a portal ID missing from the list falls through to the resource
            // default; portal -1 is not tried on this path.
            if (_listPortals.Count > 0)
            {
                Portal portal = _listPortals.Find(p => p.ID == portalID);
                if (portal != null)
                {
                    Message msg = portal._listMessages.Find(m => m._code == code);
                    if (msg != null)
                    {
                        return msg._text;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            else
            {
                // The list is empty, so the file is queried directly, first for the given portal
                // and then for portal -1, without filling the list.
                string _path = HttpContext.Current.Server.MapPath("~//DesktopModules" + "//" + moduleFolderName + "//" + Consts._c_CONFIGURATION_FOLDERNAME + "//" + Consts._c_404TEXT_FILENAME);
                if (File.Exists(_path))
                {
                    var doc = new XmlDocument();
                    // With no resolver, Load resolves no external DTDs or entities.
                    doc.XmlResolver = null;
                    doc.Load(_path);
                    if (doc.DocumentElement != null)
                    {
                        XmlNode node =
                            doc.DocumentElement.SelectSingleNode("//Portals/Portal[@ID='" + portalID +
                                                                 "']/Messages/Message[@code='" + code + "']");
                        if (node != null)
                        {
                            return node.InnerText;
                        }
                        else
                        {
                            node =
                                doc.DocumentElement.SelectSingleNode(
                                    "//Portals/Portal[@ID='-1']/Messages/Message[@code='" + code + "']");
                            if (node != null)
                            {
                                return node.InnerText;
                            }
                        }
                    }
                }
            }
            // Reached when neither path returned a text.
            string defaultLocalizedFile = "~//DesktopModules" + "//" + moduleFolderName + "//" + "UI//PnF//App_LocalResources//SEOUP_404.ascx.resx";
            return Localization.GetString("404TextDefault.Text", defaultLocalizedFile);
        }

        public void LoadAll()
        {
            string _path = HttpContext.Current.Server.MapPath("~//DesktopModules" + "//" + moduleFolderName + "//" + Consts._c_CONFIGURATION_FOLDERNAME + "//" + Consts._c_404TEXT_FILENAME);
            // Replaces the whole in-memory list with the file's list; a missing file leaves the
            // current list as it is.
            if (File.Exists(_path))
            {
                var serializer = new XmlSerializer(typeof(Text404));
                Stream stream = File.OpenRead(_path);
                // The loaded instance comes from the parameterless constructor, so only its list
                // is taken and this instance keeps its folder name.
                var loadedTexts = (Text404)serializer.Deserialize(stream);
                _listPortals = loadedTexts._listPortals;
                stream.Close();
            }
        }


        public void Save()
        {
            string path = HttpContext.Current.Server.MapPath("~//DesktopModules" + "//" + moduleFolderName + "//" + Consts._c_CONFIGURATION_FOLDERNAME + "//" + Consts._c_404TEXT_FILENAME);
            var s = new XmlSerializer(typeof(Text404));
            // StreamWriter creates the file or overwrites an existing one, so the file then holds
            // exactly the current list.
            TextWriter w = new StreamWriter(path);
            s.Serialize(w, this);
            w.Close();
        }
    }

    public class Portal
    {
        /// <summary>
        /// The parameterless constructors here and on Message let XmlSerializer create these
        /// objects while reading.
        /// </summary>
        public Portal()
        {
            _listMessages = new List<Message>();
        }

        public Portal(int id)
        {
            _listMessages = new List<Message>();
            ID = id;
        }

        [XmlAttribute("ID")]
        public int ID { get; set; }

        [XmlArray("Messages")]
        [XmlArrayItem("Message", typeof(Message))]
        public List<Message> _listMessages;

        public void AddItem(Message msg)
        {
            _listMessages.Add(msg);
        }
    }

    public class Message
    {
        [XmlAttribute("code")]
        public string _code;

        [XmlElement("Text")]
        public string _text;

        public Message()
        {
        }

        public Message(string code, string text)
        {
            _code = code;
            _text = text;
        }
    }
}
