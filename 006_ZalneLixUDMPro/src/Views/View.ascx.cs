/*
 * Module view, bound to UserProfileViewPresenter, that prepares the user directory on every load.
 * It registers client libraries and seeds missing per-module rows: settings, table management,
 * search options, search operators and grid columns. It shows an evaluation warning when no domain
 * is licensed. It then either empties the listing when a user is being edited, or renders the main
 * page-view template and generates a script copy specific to this module. Per-module options are
 * exposed to the page through ActiveModuleId and GetSettings (as JSON), and the admin menu through
 * ModuleActions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using WebFormsMvp;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using Microsoft.ApplicationBlocks.Data;
using System.Net.NetworkInformation;
using ZalneLix.UDM_Pro.Views;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Tools;
using ZalneLix.UDM_Pro.Presenters;
using ZalneLix.UDM_Pro.Models;
using ZalneLix.UDM_Pro.Tools.Licensing;
using DotNetNuke.Framework;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Web.Mvp;
using DotNetNuke.Framework.JavaScriptLibraries;
using System.Net.Http;
using System.Data;

namespace ZalneLix.UDM_Pro.Views
{
    [PresenterBinding(typeof(UserProfileViewPresenter))]
    public partial class View : ModuleView<UserProfileModel>, IUserProfileView
    {
        public string ListViewTemplate { get; set; }

        /// <summary>
        /// Reads this module's stored "ModuleId" option on every access, using a new repository
        /// each time. It returns an empty string when the module context has no positive id.
        /// </summary>
        public string ActiveModuleId
        {
            get
            {
                string ModuleId = "";
                GlobalOptionsRepository _goRepo = new GlobalOptionsRepository();

                if (ModuleContext.ModuleId > 0)
                {
                    ModuleId = _goRepo.GetOption(ModuleContext.ModuleId, "ModuleId").Value;
                }
                return ModuleId;
            }
        }

        /// <summary>
        /// Serialises every global option row whose ModuleId matches this module into a JSON array.
        /// For a module id of zero or less it returns an empty string instead of an empty array, so
        /// client code must handle both.
        /// </summary>
        public string GetSettings
        {
            get
            {
                string settings = "";
                GlobalOptionsRepository _goRepo = new GlobalOptionsRepository();

                if (ModuleContext.ModuleId > 0)
                {
                    settings = JsonConvert.SerializeObject(_goRepo.GetItems().Where(q => q.ModuleId == ModuleContext.ModuleId).ToList());
                }
                return settings;
            }
        }

        /// <summary>
        /// Builds a new action collection on every read, so each access draws fresh ids from
        /// GetNextActionID.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                return GetModuleActions();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers AJAX services and anti-forgery support, plus the DNN plugins, Knockout,
            // jQuery and jQuery UI, so the module's client script can call services from the
            // rendered page.
            ServicesFramework.Instance.RequestAjaxScriptSupport();
            ServicesFramework.Instance.RequestAjaxAntiForgerySupport();
            JavaScript.RequestRegistration(CommonJs.DnnPlugins);
            JavaScript.RequestRegistration(CommonJs.Knockout);
            JavaScript.RequestRegistration(CommonJs.jQuery);
            JavaScript.RequestRegistration(CommonJs.jQueryUI);

            ModuleController objModules = new DotNetNuke.Entities.Modules.ModuleController();

            // Seeding runs on every load, postbacks included, before any template is rendered.
            // setDefaultSearchPanel inserts only rows that are missing for this module.
            setDefaultSettings();
            setDefaultTableManagement();
            setLabelInfo();
            setDefaultSearchPanel();

            // Edit mode depends on whether edituserid is in the request. With it, the listing
            // container is emptied so only the edit pane remains. Without it, the main template is
            // rendered, the edit pane is emptied and the per-module script is generated. Nothing
            // here runs when the page has no editUserView container.
            if (editUserView != null)
            {
                if (Request["edituserid"] != null)
                {
                    moduleView.InnerHtml = "";
                }
                else
                {
                    GlobalOptionsRepository _goRepo = new GlobalOptionsRepository();
                    // The template name comes from this module's MainTemplateName option; passing
                    // false replaces any text already in the literal instead of appending to it.
                    string MainTemplateName = _goRepo.GetOption(ModuleContext.ModuleId, "MainTemplateName").Value;
                    parsePageViewTemplate(MainTemplateName, ref _litMainTemplateName, false);
                    editUserView.InnerHtml = "";
                    parseModuleJSFiles();
                }
            }
            bindListTemplates();
        }

        /// <summary>
        /// Each entry opens one of this module's edit controls by its key (ModuleSettings,
        /// ModuleContacts, ModuleLicense), with ids drawn from the module context in that order.
        /// </summary>
        private ModuleActionCollection GetModuleActions()
        {
            var actions = new ModuleActionCollection();
            actions.Add(GetModuleSettingsAction(ModuleContext.GetNextActionID(), ModuleContext.EditUrl("ModuleSettings"), "Module Options"));
            actions.Add(GetModuleSettingsAction(ModuleContext.GetNextActionID(), ModuleContext.EditUrl("ModuleContacts"), "Manage Contacts"));
            actions.Add(GetModuleSettingsAction(ModuleContext.GetNextActionID(), ModuleContext.EditUrl("ModuleLicense"), "License"));      
            return actions;
        }

        /// <summary>
        /// Builds an admin-level menu entry with the edit icon. It is visible, opens in the same
        /// window and navigates by URL instead of raising a server action event.
        /// </summary>
        public static ModuleAction GetModuleSettingsAction(int actionId, string url, string actionName)
        {
            return new ModuleAction(actionId, actionName, "ContentOptions.Action", string.Empty, "edit.gif", url, string.Empty, false, SecurityAccessLevel.Admin, true, false);
        }

        /// <summary>
        /// Collects the .lpl files in the List templates folder as bare names. For example, a full
        /// path ending in \List\Cards.lpl becomes Cards, because the mapped folder path and the
        /// extension are both removed. A missing folder yields no names.
        /// </summary>
        private void bindListTemplates()
        {
            string strLPLFolder = System.Web.Hosting.HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/List/");

            // MapPath keeps the trailing separator of the virtual path; GetDirectoryName removes
            // it for the directory checks, while the original string, separator included, is what
            // gets stripped from each file path.
            string directory = Path.GetDirectoryName(strLPLFolder);
            List<string> files = new List<string>();

            if (Directory.Exists(directory))
            {
                foreach (var file in Directory.GetFiles(directory, "*.lpl"))
                {
                    files.Add(file.Replace(strLPLFolder, "").Replace(".lpl", ""));
                }
            }
        }

        /// <summary>
        /// Renders a page-view template for the user matching the request identity name, appending
        /// to the literal when addContent is true and overwriting it otherwise. A null literal
        /// leaves the page unchanged.
        /// </summary>
        private void parsePageViewTemplate(string templateName, ref Literal _litContent, bool addContent)
        {
            if (_litContent != null)
            {
                UserInfo objUser = UserController.GetUserByName(HttpContext.Current.User.Identity.Name);
                string strPortalName = PortalSettings.Current.PortalName;

                if (addContent)
                {
                    _litContent.Text += ZalneLix.UDM_Pro.Tools.TemplateItemParser.ParsePVTemplate(templateName, objUser, Page);
                }
                else
                {
                    _litContent.Text = ZalneLix.UDM_Pro.Tools.TemplateItemParser.ParsePVTemplate(templateName, objUser, Page);
                }                
            }
        }

        /// <summary>
        /// Makes a copy of each listed script for this module, with the __MODULE_ID placeholder
        /// replaced by the module id, and registers that copy. Several instances of the module on
        /// one page then each run against their own id. A module id of -1 produces nothing.
        /// </summary>
        private void parseModuleJSFiles()
        {
            if (ModuleContext.ModuleId == -1)
            {
                return;
            }

            var files = new[] { "ZalneLix.UDM_Pro.view.js" };
            foreach (string file in files)
            {
                string tempPath = "~/DesktopModules/ZalneLix.UDM_Pro/Resources/js/" + file;
                string path = tempPath;
                tempPath = "~/DesktopModules/ZalneLix.UDM_Pro/Resources/js/temp/" + file;

                // Creates the temp folder on demand, because File.WriteAllText does not create
                // missing directories.
                if (!Directory.Exists(Server.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Resources/js/temp/")))
                {
                    Directory.CreateDirectory(Server.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Resources/js/temp/"));
                }

                path = Server.MapPath(path);
                // For module 412 the copy is named ZalneLix.UDM_Pro.view_412.js. The replacement
                // runs on the lowercased path, so the folder part of tempPath becomes lowercase
                // while the new file name keeps its case.
                string filename = Path.GetFileNameWithoutExtension(file) + "_" + ModuleContext.ModuleId.ToString() + ".js";
                tempPath = tempPath.ToLower().Replace(file.ToLower(), filename);
                var filePath = Server.MapPath(tempPath);
                // Deletes any earlier copy first, so the check below normally passes and the copy
                // is rebuilt from the current source file on every load.
                if (System.IO.File.Exists(filePath)) System.IO.File.Delete(filePath);

                if (!System.IO.File.Exists(filePath))
                {
                    // A read, write or registration failure is ignored; the page still renders,
                    // just without this script.
                    try
                    {
                        var sourceFile = System.IO.File.ReadAllText(path);
                        // Replaces every occurrence of the placeholder, not only the first.
                        sourceFile = sourceFile.Replace("__MODULE_ID", ModuleContext.ModuleId.ToString());
                        System.IO.File.WriteAllText(filePath, sourceFile);
                        // Registers the script by its rewritten virtual path, so the browser loads
                        // the copy for this module.
                        ClientResourceManager.RegisterScript(Page, tempPath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Seeds, and on later loads extends, this module's search options, search operators and
        /// grid column settings. It returns at once for a module id of zero or less.
        /// </summary>
        public void setDefaultSearchPanel()
        {
            if (ModuleContext.ModuleId <= 0)
            {
                return;
            }

            UDMSearchOptionsRepository _soRepo = new UDMSearchOptionsRepository();
            List<UDMSearchOptions> _uso = _soRepo.GetItems().Where(q => q.ModuleId == ModuleContext.ModuleId).ToList();
            UDMSearchOperatorsRepository uSoRepo;
            UDMSearchOperators objUDMSearchOperators;
            UDMGridViewSettingsRepository _uGvsRepo;
            UDMGridViewSettings uDMGridViewSettings;
            
            // When the module has no search options yet, inserts one visible row for each built-in
            // field, searchable in all three slots. That gives 19 names with OrderId 1 to 19 and
            // IsDnn false.
            if (_uso == null || _uso.Count == 0)
            {
                string[] aliasName = new string[] { "FirstName","LastName","Email"
                    ,"Address1","Address2","City","Country"
                    ,"State","ZipCode","Phone1","Phone2"
                    ,"Mobile","Website","Skype","Twitter"
                    ,"Facebook","LinkedIn"
                    ,"Speciality"
                    ,"Photo" 
                };

                _uso = new List<UDMSearchOptions>();
                for (int i = 0; i < aliasName.Count(); i++)
                {
                    UDMSearchOptions searchOption = new UDMSearchOptions();
                    searchOption.OrderId = i + 1;
                    searchOption.Name = aliasName[i];
                    searchOption.Visibility = true;
                    searchOption.Header = aliasName[i];
                    searchOption.Search1 = true;
                    searchOption.Search2 = true;
                    searchOption.Search3 = true;
                    searchOption.ModuleId = ModuleContext.ModuleId;
                    searchOption.IsDnn = false;
                    _soRepo.InsertItem(searchOption);
                }
            }

            uSoRepo = new UDMSearchOperatorsRepository();
            // Search operators are stored once per module; only the first matching row is looked
            // at.
            objUDMSearchOperators = uSoRepo.GetItems().Where(q => q.ModuleId  == ModuleContext.ModuleId).FirstOrDefault();
            if (objUDMSearchOperators == null)
            {
                // Each of the three search slots receives all 14 condition names joined with
                // commas, from "equals" through "is not empty".
                string[] conditionNames = new string[] {"equals", "does not equal", "is greater than",
                                                    "is greater than or equal to", "is less than", "is less than or equal to",
                                                    "begins with", "does not begin with", "ends with",
                                                    "does not end with", "contains", "does not contain",
                                                    "is empty", "is not empty" };
                
                objUDMSearchOperators = new UDMSearchOperators();
                objUDMSearchOperators.ModuleId = ModuleContext.ModuleId;
                objUDMSearchOperators.Search1 = true;
                objUDMSearchOperators.Search2 = true;
                objUDMSearchOperators.Search3 = true;
                objUDMSearchOperators.Search1Operators = string.Join(",", conditionNames);
                objUDMSearchOperators.Search2Operators = string.Join(",", conditionNames);
                objUDMSearchOperators.Search3Operators = string.Join(",", conditionNames);
                uSoRepo.InsertItem(objUDMSearchOperators);               
            }

            _uGvsRepo = new UDMGridViewSettingsRepository();            
            uDMGridViewSettings = _uGvsRepo.GetItems().Where(q => q.ModuleId == ModuleContext.ModuleId).FirstOrDefault();
            // A module with no grid settings gets a full first-time seed. First come 20 built-in
            // columns (the search fields plus CategoryName). Then, for each name FilterList
            // returns for the portal, one search option and one grid column are added, so DNN-side
            // search options are seeded here and not in the block above.
            if (uDMGridViewSettings == null)
            {
                string[] aliasName = new string[] { "FirstName","LastName","Email"
                    ,"Address1","Address2","City","Country"
                    ,"State","ZipCode","Phone1","Phone2"
                    ,"Mobile","Website","Skype","Twitter"
                    ,"Facebook","LinkedIn","CategoryName"
                    ,"Speciality"
                    ,"Photo" };

                // Of the DNN-side names, only these four start visible and searchable; every other
                // name is inserted hidden, with all three search flags off.
                string[] defaultDnnColumns = new string[] { "UserName", "FirstName", "LastName", "Email" };
                
                for (int i = 0; i < aliasName.Count(); i++)
                {
                    uDMGridViewSettings = new UDMGridViewSettings();
                    uDMGridViewSettings.OrderId = i + 1;
                    uDMGridViewSettings.Name = aliasName[i];
                    uDMGridViewSettings.Visibility = true;
                    uDMGridViewSettings.ColumnName = aliasName[i];
                    uDMGridViewSettings.ModuleId = ModuleContext.ModuleId;
                    uDMGridViewSettings.IsDnn = false;
                    _uGvsRepo.InsertItem(uDMGridViewSettings);
                }

                List<string> dnnList = _uGvsRepo.FilterList(ModuleContext.PortalId);
                // DNN-side rows are numbered from 1 again, separately from the built-in rows;
                // IsDnn tells which of the two sequences a row belongs to.
                for (int i = 0; i < dnnList.Count(); i++)
                {
                    UDMSearchOptions searchOption = new UDMSearchOptions();
                    searchOption.OrderId = i + 1;
                    searchOption.Name = dnnList[i];
                    if (defaultDnnColumns.Contains(dnnList[i]))
                    {
                        searchOption.Visibility = true;
                        searchOption.Search1 = true;
                        searchOption.Search2 = true;
                        searchOption.Search3 = true;
                    }
                    else
                    {
                        searchOption.Visibility = false;
                        searchOption.Search1 = false;
                        searchOption.Search2 = false;
                        searchOption.Search3 = false;
                    }
                    
                    searchOption.Header = dnnList[i];
                    searchOption.ModuleId = ModuleContext.ModuleId;
                    searchOption.IsDnn = true;
                    _soRepo.InsertItem(searchOption);

                    uDMGridViewSettings = new UDMGridViewSettings();
                    uDMGridViewSettings.OrderId = i + 1;
                    uDMGridViewSettings.Name = dnnList[i];
                    if (defaultDnnColumns.Contains(dnnList[i]))
                    {
                        uDMGridViewSettings.Visibility = true;
                    }
                    else
                    {
                        uDMGridViewSettings.Visibility = false;
                    }
                    uDMGridViewSettings.ColumnName = dnnList[i];
                    uDMGridViewSettings.ModuleId = ModuleContext.ModuleId;
                    uDMGridViewSettings.IsDnn = true;
                    _uGvsRepo.InsertItem(uDMGridViewSettings);
                }
            }
            else
            {
                // Later loads only add names FilterList returns that have no DNN-side row yet;
                // existing rows and their order are left as they are.
                List<string> dnnList = _uGvsRepo.FilterList(ModuleContext.PortalId);

                for (int i = 0; i < dnnList.Count(); i++)
                {
                    if (_soRepo.GetItems().Where(q => q.ModuleId == ModuleContext.ModuleId && q.IsDnn && q.Name == dnnList[i]).FirstOrDefault() == null)
                    {
                        // A new row goes after the highest existing DNN-side OrderId, because
                        // OrderBy followed by LastOrDefault yields the maximum. Existing orders 1
                        // to 5 give 6, and with no rows the default 0 gives 1.
                        int OrderId = _soRepo.GetItems().Where(q => q.ModuleId == ModuleContext.ModuleId && q.IsDnn).OrderBy(q => q.OrderId).Select(q => q.OrderId).LastOrDefault();
                        UDMSearchOptions searchOption = new UDMSearchOptions();
                        searchOption.OrderId = OrderId + 1;
                        searchOption.Name = dnnList[i];
                        // A search option added here starts hidden but with all three search flags
                        // on, unlike the hidden DNN rows seeded on the first run.
                        searchOption.Visibility = false;                        
                        searchOption.Header = dnnList[i];
                        searchOption.Search1 = true;
                        searchOption.Search2 = true;
                        searchOption.Search3 = true;
                        searchOption.ModuleId = ModuleContext.ModuleId;
                        searchOption.IsDnn = true;
                        _soRepo.InsertItem(searchOption);   
                    }

                    if (_uGvsRepo.GetItems().Where(q => q.ModuleId == ModuleContext.ModuleId && q.IsDnn && q.Name == dnnList[i]).FirstOrDefault() == null)
                    {
                        // Grid columns follow the same numbering rule, based on the highest
                        // existing DNN-side grid OrderId.
                        int OrderId = _uGvsRepo.GetItems().Where(q => q.ModuleId == ModuleContext.ModuleId && q.IsDnn).OrderBy(q => q.OrderId).Select(q => q.OrderId).LastOrDefault();
                        OrderId = OrderId + 1;
                        uDMGridViewSettings = new UDMGridViewSettings();
                        uDMGridViewSettings.OrderId = OrderId;
                        uDMGridViewSettings.Name = dnnList[i];
                        uDMGridViewSettings.Visibility = false;
                        uDMGridViewSettings.ColumnName = dnnList[i];
                        uDMGridViewSettings.ModuleId = ModuleContext.ModuleId;
                        uDMGridViewSettings.IsDnn = true;
                        _uGvsRepo.InsertItem(uDMGridViewSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a yellow module warning about the evaluation period when no domain is licensed;
        /// once any domain is registered, nothing is shown.
        /// </summary>
        private void setLabelInfo()
        {
            string DomainName = LicenseUtilsConfig.ReturnProperAlias(Request);

            if (!LicenseTools.IsAnyDomainRegistered())
            {
                string RegisterLicense = string.Empty;              
                
                if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                {
                    RegisterLicense = string.Format("Evaluation has expired for domain: {0}", DomainName);
                }
                else
                {
                    // With 12 days left the text reads "Your evaluation will expire in 12 days for
                    // domain: " followed by the alias from ReturnProperAlias. The evaluation
                    // checks themselves use the request host.
                    RegisterLicense = string.Format("Your evaluation will expire in {0} days for domain: {1}", Convert.ToString(LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host)), DomainName);
                }

                // Administrators always see the message; other users see it only when the days
                // left are zero.
                if (LicenseTools.IsAdmin() || LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host) == 0)
                {
                    DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, RegisterLicense, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning);
                }
            }            
        }

        private void setDefaultTableManagement()
        {
            // Passes the module id through without the positive-id check that setDefaultSettings
            // applies.
            Utils.setDefaultTableManagement(ModuleContext.ModuleId);        
        }

        private void setDefaultSettings()
        {
            if (ModuleContext.ModuleId > 0)
            {
                Utils.setDefaultSettings(ModuleContext.ModuleId);
            }
        }
    }
}
