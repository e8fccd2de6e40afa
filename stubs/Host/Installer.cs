using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using DotNetNuke.Data;
using MySqlConnector;

namespace ZalneLix.Host
{
    /// <summary>
    /// Does the part of DNN's installer that the parts need: the database with DNN's tables (Schema.sql), each part's
    /// install scripts and modules from its manifest, the host's GUID, and one portal with its admin user.
    /// </summary>
    public class Installer
    {
        /// <summary>The project's root: the folder above this program that holds ZalneLix.sln.</summary>
        public static string FindRoot()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (folder != null && !File.Exists(Path.Combine(folder.FullName, "ZalneLix.sln")))
            {
                folder = folder.Parent;
            }
            if (folder == null)
            {
                throw new InvalidOperationException("ZalneLix.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
            }
            return folder.FullName;
        }

        /// <summary>Each part's manifest (the .dnn file beside its src folder), then those of the stand-ins of other modules in stubs/.</summary>
        public static List<Manifest> ReadManifests(string root)
        {
            List<Manifest> manifests = new List<Manifest>();
            string[] parts = Directory.GetDirectories(root, "0??_*");
            Array.Sort(parts, StringComparer.Ordinal);
            string[] stubs = Directory.GetDirectories(Path.Combine(root, "stubs"));
            Array.Sort(stubs, StringComparer.Ordinal);
            foreach (string part in new List<string>(parts).Concat(stubs))
            {
                foreach (string file in Directory.GetFiles(part, "*.dnn"))
                {
                    manifests.Add(new Manifest(file));
                }
            }
            return manifests;
        }

        /// <summary>Creates the database anew and installs every part that has a manifest.</summary>
        public static void Install(string root)
        {
            CreateDatabase();
            RunScript(Path.Combine(root, "stubs/DotNetNuke/Schema.sql"));
            List<Manifest> manifests = ReadManifests(root);
            foreach (Manifest manifest in manifests)
            {
                foreach (string script in manifest.InstallScripts())
                {
                    RunScript(script);
                }
            }
            Execute("INSERT INTO {databaseOwner}{objectQualifier}HostSettings (SettingName, SettingValue) VALUES ('GUID', @p0)", Guid.NewGuid().ToString());
            int portalId = CreatePortal();
            AddProfileDefinitions(portalId);
            foreach (Manifest manifest in manifests)
            {
                manifest.RegisterModules(portalId);
            }
        }

        public static void CreateDatabase()
        {
            OnServer("DROP DATABASE IF EXISTS `{0}`; CREATE DATABASE `{0}` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci");
        }

        public static void DropDatabase()
        {
            OnServer("DROP DATABASE IF EXISTS `{0}`");
        }

        /// <summary>Runs SQL on the database server, with {0} standing for the configured database.</summary>
        private static void OnServer(string sql)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(DataProvider.Instance().ConnectionString);
            string database = builder.Database;
            builder.Database = "";
            using (MySqlConnection connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = string.Format(sql, database);
                command.ExecuteNonQuery();
            }
        }

        public static void RunScript(string file)
        {
            string errors = DataProvider.Instance().ExecuteScript(File.ReadAllText(file));
            if (errors.Length > 0)
            {
                throw new InvalidOperationException(file + ":" + Environment.NewLine + errors);
            }
        }

        /// <summary>One portal with its alias, roles and admin user, from the host's settings.</summary>
        private static int CreatePortal()
        {
            int portalId = Execute("INSERT INTO {databaseOwner}{objectQualifier}Portals (PortalName, HomeDirectory) VALUES (@p0, '')", ConfigurationManager.AppSettings["PortalName"]);
            Execute("UPDATE {databaseOwner}{objectQualifier}Portals SET HomeDirectory = @p0 WHERE PortalID = @p1", "Portals/" + portalId, portalId);
            Execute("INSERT INTO {databaseOwner}{objectQualifier}PortalAlias (PortalID, HTTPAlias) VALUES (@p0, @p1)", portalId, ConfigurationManager.AppSettings["PortalAlias"]);
            int administrators = Execute("INSERT INTO {databaseOwner}{objectQualifier}Roles (PortalID, RoleName) VALUES (@p0, 'Administrators')", portalId);
            int registered = Execute("INSERT INTO {databaseOwner}{objectQualifier}Roles (PortalID, RoleName) VALUES (@p0, 'Registered Users')", portalId);
            string username = ConfigurationManager.AppSettings["AdminUsername"];
            int adminId = Execute("INSERT INTO {databaseOwner}{objectQualifier}Users (Username, DisplayName, Email) VALUES (@p0, @p0, @p1)", username, ConfigurationManager.AppSettings["AdminEmail"]);
            Execute("INSERT INTO {databaseOwner}{objectQualifier}UserPortals (UserId, PortalId) VALUES (@p0, @p1)", adminId, portalId);
            Execute("INSERT INTO {databaseOwner}{objectQualifier}UserRoles (UserID, RoleID) VALUES (@p0, @p1), (@p0, @p2)", adminId, administrators, registered);
            Execute("UPDATE {databaseOwner}{objectQualifier}Portals SET AdministratorId = @p0, AdministratorRoleId = @p1 WHERE PortalID = @p2", adminId, administrators, portalId);
            // The host's portal and mail address, as DNN's install sets them.
            Execute("INSERT INTO {databaseOwner}{objectQualifier}HostSettings (SettingName, SettingValue) VALUES ('HostPortalId', @p0), ('HostEmail', @p1)",
                portalId.ToString(), ConfigurationManager.AppSettings["AdminEmail"]);
            // The file extensions users may upload, as DNN's install sets them.
            Execute("INSERT INTO {databaseOwner}{objectQualifier}HostSettings (SettingName, SettingValue) VALUES ('FileExtensions', @p0)",
                "swf,jpg,jpeg,jpe,gif,bmp,png,doc,docx,xls,xlsx,ppt,pptx,pdf,txt,xml,xsl,xsd,css,zip,ico,avi,mpg,mpeg,mp3,wmv,mov,wav,mp4,webm,ogv");
            // The SMTP settings, as DNN's install sets them (no server: the web.config's pickup folder takes the mail).
            Execute("INSERT INTO {databaseOwner}{objectQualifier}HostSettings (SettingName, SettingValue) VALUES ('SMTPServer', ''), ('SMTPAuthentication', '0'), " +
                "('SMTPUsername', ''), ('SMTPPassword', '')");
            return portalId;
        }

        /// <summary>Runs one statement with {databaseOwner}/{objectQualifier} tokens and @p0, @p1, ... values; returns the new row's id.</summary>
        internal static int Execute(string sql, params object[] values)
        {
            using (MySqlCommand command = Command(sql, values))
            using (command.Connection)
            {
                command.ExecuteNonQuery();
                return (int)command.LastInsertedId;
            }
        }

        /// <summary>Runs one query as Execute does; returns its rows.</summary>
        internal static DataTable Query(string sql, params object[] values)
        {
            using (MySqlCommand command = Command(sql, values))
            using (command.Connection)
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                DataTable rows = new DataTable();
                rows.Load(reader);
                return rows;
            }
        }

        private static MySqlCommand Command(string sql, object[] values)
        {
            DataProvider provider = DataProvider.Instance();
            MySqlConnection connection = new MySqlConnection(provider.ConnectionString);
            connection.Open();
            MySqlCommand command = connection.CreateCommand();
            command.CommandText = sql.Replace("{databaseOwner}", provider.DatabaseOwner).Replace("{objectQualifier}", provider.ObjectQualifier);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("p" + i, values[i]);
            }
            return command;
        }

        /// <summary>
        /// The portal's profile properties, as DNN's portal template gives them, and the host's encryption key, as
        /// DNN's install makes it.
        /// </summary>
        private static void AddProfileDefinitions(int portalId)
        {
            string[] names = { "Name:FirstName", "Name:LastName", "Address:Unit", "Address:Street", "Address:City", "Address:Region:Region", "Address:Country:Country",
                "Address:PostalCode", "Contact Info:Telephone", "Contact Info:Cell", "Contact Info:Fax", "Contact Info:Website", "Contact Info:IM",
                "Preferences:PreferredLocale", "Preferences:TimeZone", "Preferences:PreferredTimeZone:TimeZoneInfo", "Basic:Photo:Image" };
            for (int i = 0; i < names.Length; i++)
            {
                // Each with its data type (a DataType list entry; Text where the name gives none).
                string[] name = names[i].Split(':');
                Execute("INSERT INTO {databaseOwner}{objectQualifier}ProfilePropertyDefinition (PortalID, PropertyCategory, PropertyName, ViewOrder, DataType) " +
                    "SELECT @p0, @p1, @p2, @p3, EntryID FROM {databaseOwner}{objectQualifier}Lists WHERE ListName = 'DataType' AND Value = @p4",
                    portalId, name[0], name[1], i, name.Length > 2 ? name[2] : "Text");
            }
            Execute("INSERT INTO {databaseOwner}{objectQualifier}HostSettings (SettingName, SettingValue) VALUES ('EncryptionKey', @p0)", Guid.NewGuid().ToString("N"));
        }
    }

    /// <summary>A part's DNN manifest: its install scripts, module definitions and files.</summary>
    public class Manifest
    {
        private readonly string _partFolder;
        private readonly XmlDocument _document = new XmlDocument();

        public Manifest(string file)
        {
            _partFolder = Path.GetDirectoryName(file);
            _document.Load(file);
        }

        public string PartFolder
        {
            get { return _partFolder; }
        }

        /// <summary>The install scripts in the order of their versions.</summary>
        public List<string> InstallScripts()
        {
            List<string> scripts = new List<string>();
            List<Version> versions = new List<Version>();
            foreach (XmlElement script in _document.SelectNodes("//component[@type='Script']/scripts/script[@type='Install']"))
            {
                versions.Add(new Version(script.SelectSingleNode("version").InnerText));
                scripts.Add(Path.Combine(_partFolder, Local(script.SelectSingleNode("path").InnerText), script.SelectSingleNode("name").InnerText));
            }
            string[] ordered = scripts.ToArray();
            Array.Sort(versions.ToArray(), ordered);
            return new List<string>(ordered);
        }

        /// <summary>Each file of the File components: its source in the part and its place under the web root.</summary>
        public List<KeyValuePair<string, string>> Files()
        {
            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
            foreach (XmlElement component in _document.SelectNodes("//component[@type='File']/files"))
            {
                string basePath = Local(component.SelectSingleNode("basePath").InnerText);
                foreach (XmlElement file in component.SelectNodes("file"))
                {
                    XmlNode path = file.SelectSingleNode("path");
                    string name = file.SelectSingleNode("name").InnerText;
                    string target = Path.Combine(basePath, path == null ? "" : Local(path.InnerText), name);
                    XmlNode source = file.SelectSingleNode("sourceFileName");
                    files.Add(new KeyValuePair<string, string>(Path.Combine(_partFolder, source == null ? target : Local(source.InnerText)), target));
                }
            }
            return files;
        }

        /// <summary>Registers the desktop modules, their definitions and controls, and puts each definition on a page of its own.</summary>
        public void RegisterModules(int portalId)
        {
            foreach (XmlElement module in _document.SelectNodes("//component[@type='Module']/desktopModule"))
            {
                string moduleName = module.SelectSingleNode("moduleName").InnerText;
                XmlNode friendlyName = module.SelectSingleNode("../../../friendlyName");
                int desktopModuleId = Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}DesktopModules (ModuleName, FriendlyName, FolderName) VALUES (@p0, @p1, @p2)",
                    moduleName, friendlyName == null ? moduleName : friendlyName.InnerText, module.SelectSingleNode("foldername").InnerText);
                foreach (XmlElement definition in module.SelectNodes("moduleDefinitions/moduleDefinition"))
                {
                    string definitionName = definition.SelectSingleNode("friendlyName").InnerText;
                    int moduleDefId = Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}ModuleDefinitions (DesktopModuleID, FriendlyName) VALUES (@p0, @p1)", desktopModuleId, definitionName);
                    foreach (XmlElement control in definition.SelectNodes("moduleControls/moduleControl"))
                    {
                        XmlNode key = control.SelectSingleNode("controlKey");
                        XmlNode title = control.SelectSingleNode("controlTitle");
                        Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}ModuleControls (ModuleDefID, ControlKey, ControlSrc, ControlTitle) VALUES (@p0, @p1, @p2, @p3)",
                            moduleDefId, key == null ? "" : key.InnerText, control.SelectSingleNode("controlSrc").InnerText, title == null ? null : title.InnerText);
                    }
                    int tabId = Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}Tabs (PortalID, TabName, TabPath) VALUES (@p0, @p1, @p2)", portalId, definitionName, "//" + definitionName.Replace(" ", ""));
                    // The page may be viewed by all users (DNN's pseudo-role -1).
                    Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}TabPermission (TabID, RoleID, PermissionKey) VALUES (@p0, -1, 'VIEW')", tabId);
                    int moduleId = Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}Modules (ModuleDefID, PortalID) VALUES (@p0, @p1)", moduleDefId, portalId);
                    Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}TabModules (TabID, ModuleID, ModuleTitle) VALUES (@p0, @p1, @p2)", tabId, moduleId, definitionName);
                }
            }
        }

        /// <summary>
        /// Applies the Config components' web.config nodes, as DNN's installer merges them: "updateattribute" sets the
        /// attribute name to value on the node at path; "update" adds the node's children to the node at path, each in
        /// place of a child with the same key attribute. A path that selects nothing changes nothing.
        /// </summary>
        public void MergeConfig(XmlDocument config)
        {
            foreach (XmlElement node in _document.SelectNodes("//component[@type='Config']/config[configFile='web.config']/install/configuration/nodes/node"))
            {
                XmlElement target = (XmlElement)config.SelectSingleNode(node.GetAttribute("path"));
                if (target != null && node.GetAttribute("action") == "updateattribute")
                {
                    target.SetAttribute(node.GetAttribute("name"), node.GetAttribute("value"));
                }
                if (target != null && node.GetAttribute("action") == "update")
                {
                    string key = node.GetAttribute("key");
                    foreach (XmlElement child in node.SelectNodes("*"))
                    {
                        XmlElement existing = (XmlElement)target.SelectSingleNode(child.Name + "[@" + key + "='" + child.GetAttribute(key) + "']");
                        if (existing != null)
                        {
                            target.RemoveChild(existing);
                        }
                        target.AppendChild(config.ImportNode(child, true));
                    }
                }
            }
        }

        private static string Local(string path)
        {
            return path.Replace('\\', '/');
        }
    }
}
