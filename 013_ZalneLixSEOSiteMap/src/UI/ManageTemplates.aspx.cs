/*
 * Runs a five-step wizard for building, previewing, saving and deleting site map templates, each
 * stored in a templates folder as a .tpl XML file with a matching "_stylesheet.css" file. The
 * current step lives in a hidden field, and the chosen header, content, footer and per-level
 * pictures live in two session Hashtables. That lets the picks survive postbacks while the user
 * switches between tab elements and levels. generateXMLDoc turns the form and session state into
 * template XML. bindTemplate reads that XML back to configure the site map control, and bindNodes
 * fills it with dummy nodes to render the live preview.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;

using DotNetNuke.UI.Utilities;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using ZalneLix.SEO.SiteMap.Utils;
using ZalneLix.SEO.SiteMap.Utils.Templates;
using System.Collections.Generic;
using DotNetNuke.Common;

namespace ZalneLix.SEO.SiteMap.UI
{
    public class ManageTemplates : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        #region " Controls "

        protected DropDownList _ddlLayoutType;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.SiteMap _ctlSiteMap;
        protected ImageButton _imbRefresh;
        protected DropDownList _ddlTabPicElem;
        protected DropDownList _ddlLevel;
        protected DropDownList _ddlCells;
        protected DropDownList _ddlRoots;
        protected DotNetNuke.UI.UserControls.UrlControl _urlTabPic;
        protected DotNetNuke.UI.UserControls.UrlControl _urlLevelImage;
        protected RadioButtonList _rblPictureLoc;
        protected DropDownList _ddlTabPic;
        protected DropDownList _ddlLevelPic;
        protected TextBox _txbTemplateName;
        protected LinkButton _lnkDeleteTemplate;
        protected TextBox _txbCss;
        protected Literal _litCSS;
        protected LinkButton _lnkBack;
        protected HtmlTable _tblStep1;
        protected HtmlTable _tblStep2;
        protected HtmlTable _tblStep3;
        protected HtmlTable _tblStep4;
        protected HtmlTable _tblStep5;
        protected HtmlTableCell _tdPreview;
        protected ListBox _lbxTemplates;
        protected HiddenField _hfStep;
        protected ImageButton _imbBack;
        protected ImageButton _imbNext;

        #endregion

        #region " Private Vars & Properties "

        /// <summary>
        /// Header and node server templates for the site map; bindTemplate replaces both on every
        /// call, so the starting instances are never used for rendering.
        /// </summary>
        private NavigationCustomTemplate _myTH = new NavigationCustomTemplate();
        private NavigationCustomTemplate _myTN = new NavigationCustomTemplate();

        /// <summary>
        /// Wizard step from 1 to 6, kept in the hidden field so it survives postbacks; an empty
        /// field, as on first load, reads as step 1.
        /// </summary>
        private int currentStep
        {
            get
            {
               if(!string.IsNullOrEmpty(_hfStep.Value))
               {
                   return int.Parse(_hfStep.Value);
               }
               return 1;
            }
            set
            {
                _hfStep.Value=value.ToString();
            }
        }

        #endregion

        #region " Web Form Designer Generated Code "

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
            _ctlSiteMap.AppKey = "YOUR_COMPONENTART_APP_KEY";
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
            _imbRefresh.Click += new ImageClickEventHandler(_imbRefresh_Click);
            _rblPictureLoc.SelectedIndexChanged += new EventHandler(_rblPictureLoc_SelectedIndexChanged);
            _ddlLevel.SelectedIndexChanged += new EventHandler(_ddlLevel_SelectedIndexChanged);
            _ddlTabPicElem.SelectedIndexChanged += new EventHandler(_ddlTabPicElem_SelectedIndexChanged);
            _lnkDeleteTemplate.Click += new EventHandler(_lnkDeleteTemplate_Click);
            _lnkBack.Click += new EventHandler(_lnkBack_Click);
            _imbNext.Click += new ImageClickEventHandler(_imbNext_Click);
            _imbBack.Click += new ImageClickEventHandler(_imbBack_Click);
        }

        #endregion

        #region " Event Handlers "

        /// <summary>
        /// On first load builds the dropdowns, applies CSS classes and renders a preview from the
        /// default form values; on postbacks the controls keep their own state and only the event
        /// handlers change the preview.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
                // These controls are registered so they cause full postbacks rather than partial
                // ones when an AJAX script manager is present.
                ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(_imbRefresh);
                ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(_urlTabPic);
                ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(_urlLevelImage);
            }

            if (!this.Page.IsPostBack)
            {
                setUI();
                setCss();
                _litCSS.Text = "<style type=\"text/css\">" + _txbCss.Text + "</style>";
                bindTemplate(generateXMLDoc());
                bindNodes();
            }
        }

        protected void _imbRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            refreshSitemap();
        }

        protected void _rblPictureLoc_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            setPicControls();
        }

        /// <summary>
        /// The level image is stored before the level index changes, so it goes under the
        /// previously selected level; the index is then moved to the new 1-based level and the
        /// dropdown reselects that level's stored picture.
        /// </summary>
        protected void _ddlLevel_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Storing level image to session
            storePicToSession("SiteMapPicsLevel", _urlLevelImage, _ddlLevelPic);
                        
            Session["SiteMapPicsLevelindex"] = _ddlLevel.SelectedIndex + 1;
            selectPicsControls();
        }

        /// <summary>
        /// Same order as the level handler: the picture is saved under the old element key
        /// ("headerpicture", "contentpicture" or "footerpicture") before the new element becomes
        /// the session key.
        /// </summary>
        protected void _ddlTabPicElem_SelectedIndexChanged(object sender, System.EventArgs e)
        {            
            // Storing Tab image to session
            storePicToSession("SiteMapPicsTab", _urlTabPic, _ddlTabPic);

            Session["SiteMapPicsTabindex"] = _ddlTabPicElem.SelectedValue;

            selectPicsControls();
        }

        /// <summary>
        /// "-1" is the new-template entry, not a file, so it passes the empty check; its derived
        /// paths simply point at files that do not exist, and nothing is deleted.
        /// </summary>
        protected void _lnkDeleteTemplate_Click(object sender, System.EventArgs e)
        {
            if (string.IsNullOrEmpty(_lbxTemplates.SelectedValue))
            {
                return;//if no template suitable is selected then return
            }

            string xmlFile = Server.MapPath(ResolveUrl("templates")+"//"+_lbxTemplates.SelectedValue);
            string CssFile = Server.MapPath(ResolveUrl("templates") + "//" + Path.GetFileNameWithoutExtension(_lbxTemplates.SelectedValue) + "_stylesheet.css");

            // Both paths are checked so a selected value holding ".." segments cannot reach files
            // outside the templates folder; if either fails, nothing is deleted.
            if (!isInTemplatesFolder(xmlFile) || !isInTemplatesFolder(CssFile))
            {
                return;
            }

            if (File.Exists(xmlFile))
            {
                File.Delete(xmlFile);
                
            }

            if (File.Exists(CssFile))
            {
                File.Delete(CssFile);
            }

            // Rebinding the list reselects the new-template entry, so the deleted file is no
            // longer selectable.
            _txbTemplateName.Text=string.Empty;
            bindTemplates();
        }

        /// <summary>
        /// Dropping both picture maps keeps stale picks from leaking into the next wizard session
        /// before returning to the module's Edit view.
        /// </summary>
        protected void _lnkBack_Click(object sender, EventArgs e)
        {
            Session.Remove("SiteMapPicsTab");
            Session.Remove("SiteMapPicsLevel");
            Response.Redirect(Globals.NavigateURL("Edit", "mid=" + ModuleId));
        }

        protected void _imbBack_Click(object sender, ImageClickEventArgs e)
        {
            navigate(false);
        }

        protected void _imbNext_Click(object sender, ImageClickEventArgs e)
        {
            navigate(true);
        }

        #endregion

        #region " Methods "

        /// <summary>
        /// Resolves both paths to absolute form and compares them by prefix, ignoring case. The
        /// trailing separator stops a sibling folder from matching: with base "C:\site\templates\",
        /// "C:\site\templates2\x.tpl" is rejected, while "C:\site\templates\a.tpl" passes.
        /// </summary>
        private bool isInTemplatesFolder(string filePath)
        {
            string baseDir = Path.GetFullPath(Server.MapPath(ResolveUrl("templates"))).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Records the currently chosen picture for the key saved under sessKey+"index", which is a
        /// level number or an element name. The value comes from the server image dropdown when
        /// picture location is "0", and from the URL control otherwise. An existing entry for that
        /// key is overwritten, so each level or element holds one picture.
        /// </summary>
        private void storePicToSession(string sessKey, DotNetNuke.UI.UserControls.UrlControl _url, DropDownList _ddl)
        {
            object pos = Session[sessKey+"index"];

            Hashtable myPics = new Hashtable();
            if (Session[sessKey] != null)
            {
                myPics = Session[sessKey] as Hashtable;
            }

            string value = "";
            if (_rblPictureLoc.SelectedValue == "0")
            {
                value = _ddl.SelectedValue;
            }
            else
            {
                value = _url.Url;
            }

            if (myPics != null && myPics.Contains(pos.ToString()))
            {
                myPics[pos.ToString()] = value;
            }
            else
            {
                myPics.Add(pos.ToString(), value);
            }

            Session[sessKey] = myPics;
        }


        /// <summary>
        /// Lists the .tpl files in the templates folder and appends a localized "new template"
        /// entry with value "-1", which is selected so step 2 starts with a blank template unless
        /// the user picks a file.
        /// </summary>
        private void bindTemplates()
        {
            _lbxTemplates.Items.Clear();
            Utils.Utils.BindDataFromFolder(_lbxTemplates, Server.MapPath(ResolveUrl("templates")), "tpl", false);
            _lbxTemplates.Items.Add(new ListItem(Localization.GetString("NewTemplate", this.LocalResourceFile), "-1"));
            _lbxTemplates.SelectedValue = "-1";
        }

        /// <summary>
        /// Fills the form from the selected .tpl file, then loads its paired stylesheet by the same
        /// base name (e.g. "Blue.tpl" gives "Blue_stylesheet.css"). The text box keeps its current
        /// CSS when that file is missing, and the preview is rebuilt from the loaded values.
        /// </summary>
        private void loadTemplate()
        {
            _txbTemplateName.Text = Path.GetFileNameWithoutExtension(_lbxTemplates.SelectedValue);
            setUIbyTemplate();

            // Loading CSS
            string cssFilePath = Server.MapPath(ResolveUrl("templates") + "/" + Path.GetFileNameWithoutExtension(_lbxTemplates.SelectedValue) + "_stylesheet.css");
            if (File.Exists(cssFilePath))
            {
                _txbCss.Text = File.ReadAllText(cssFilePath);
            }
            _litCSS.Text = "<style type=\"text/css\">" + _txbCss.Text + "</style>";
            bindTemplate(generateXMLDoc());
        }

        /// <summary>
        /// Resets to a new template: clears the name and both picture maps and reloads default.css
        /// into the editor and the preview style block.
        /// </summary>
        private void clearInterface()
        {
            _txbTemplateName.Text = String.Empty;
            Session.Remove("SiteMapPicsTab");
            Session.Remove("SiteMapPicsLevel");
            _txbCss.Text = File.ReadAllText(Server.MapPath(ResolveUrl("templates") + "/default.css"));
            _litCSS.Text = "<style type=\"text/css\">" + _txbCss.Text + "</style>";
        }

        /// <summary>
        /// Runs only on first load, because list items added here persist across postbacks and
        /// would be duplicated if added again.
        /// </summary>
        private void setUI()
        {
            DotNetNuke.UI.Utilities.ClientAPI.AddButtonConfirm(_lnkDeleteTemplate, Localization.GetString("DeleteItem"));
            
            #region " Binding Templates "
            bindTemplates();
            #endregion

            #region " Binding Layout "

            // One layout entry per enum name; the name is the value so it can round-trip through
            // Enum.Parse, while the label comes from the "<name>.Text" resource.
            string[] vals = Enum.GetNames(typeof(SiteMapLayoutType));
            for (int i = 0; i < vals.Length; i++)
            {
                string key = Localization.GetString(vals[i] + ".Text", this.LocalResourceFile);
                ListItem li = new ListItem(key, vals[i]);
                _ddlLayoutType.Items.Add(li);
            }
            #endregion

            #region " Binding Image Location "

            // Item values match the XML element names that generateXMLDoc writes and
            // setUIbyTemplate reads back.
            _ddlTabPicElem.Items.Add(new ListItem(Localization.GetString("Header.Text",this.LocalResourceFile),"headerpicture"));
            _ddlTabPicElem.Items.Add(new ListItem(Localization.GetString("Content.Text",this.LocalResourceFile),"contentpicture"));
            _ddlTabPicElem.Items.Add(new ListItem(Localization.GetString("Footer.Text",this.LocalResourceFile),"footerpicture"));
            // Seeds both session indexes to the first selections so the first storePicToSession
            // call has a key to store under.
            Session["SiteMapPicsTabindex"] = _ddlTabPicElem.SelectedValue;
            Utils.Utils.BindCboLevel(_ddlLevel, TabController.Instance.GetTabsByPortal(PortalSettings.PortalId), false, -1, false);
            Session["SiteMapPicsLevelindex"] = _ddlLevel.SelectedIndex + 1;
            #endregion 

            #region " Binding cell amount "
            // Offers 1 to 9 table cells for the layout.
            for (int i = 1; i < 10; i++)
            {
                _ddlCells.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }
            #endregion

            #region " Binding root per cell "
            
            Utils.Utils.BindCboRootAmount(_ddlRoots, TabController.Instance.GetTabsByPortal(PortalSettings.PortalId));
            #endregion 

            #region " Setting Picture Controls "

            Utils.Utils.SetCtlUrls(_urlTabPic);
            Utils.Utils.SetCtlUrls(_urlLevelImage);
            
            // Both picture dropdowns list the jpg, gif and png files from the module's images
            // folder.
            Utils.Utils.BindDataFromFolder(_ddlLevelPic, Server.MapPath(ResolveUrl("images")), "jpg,gif,png", true);
            Utils.Utils.BindDataFromFolder(_ddlTabPic, Server.MapPath(ResolveUrl("images")), "jpg,gif,png", true);

            #endregion

            #region " CSS "
            _txbCss.Text = File.ReadAllText(Server.MapPath(ResolveUrl("templates") + "/default.css"));
            _litCSS.Text = "<style type=\"text/css\">" + _txbCss.Text + "</style>";
            #endregion
        }

        /// <summary>
        /// Reads the saved template XML and pushes each setting into the form, falling back to
        /// defaults for missing nodes: layout "Tree" and picture location "0".
        /// </summary>
        private void setUIbyTemplate()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(Server.MapPath(ResolveUrl("templates\\" + _lbxTemplates.SelectedValue)));
            XmlNode template = xmlDoc.SelectSingleNode("template");

            _ddlLayoutType.SelectedValue = Enum.Parse(typeof(SiteMapLayoutType),  XmlUtils.GetNodeValue(template, "layout", "Tree")).ToString();
            _rblPictureLoc.SelectedValue = XmlUtils.GetNodeValue(template, "picture_loc", "0");
            setPicControls();

            #region " cell amount "
            // A missing tableCell reads as -1, which is not among the 1–9 items, so the selection
            // stays at "1".
            _ddlCells.SelectedValue = "1";
            int tableCell = XmlUtils.GetNodeValueInt(template, "tableCell", -1);
            if (_ddlCells.Items.FindByValue(tableCell.ToString()) != null)
            {
                _ddlCells.SelectedValue = tableCell.ToString();
            }
            #endregion 

            #region " root per cell "
            // The same fallback for roots per cell: a missing or unlisted value leaves no root
            // count selected.
            _ddlRoots.SelectedValue = string.Empty;
            int rootCell = XmlUtils.GetNodeValueInt(template, "rootPerCell", -1);
            if (_ddlRoots.Items.FindByValue(rootCell.ToString()) != null)
            {
                _ddlRoots.SelectedValue = rootCell.ToString();
            }
            #endregion 

            #region " By Level image "

            // Each <level nr="n"> child becomes entry n in the level map. Children without an "nr"
            // attribute are skipped, and if the levelpicture node is absent the current session
            // map is left unchanged.
            XmlNode levelPics = template.SelectSingleNode("levelpicture");
            if (levelPics != null)
            {
                Hashtable myLevelPics = new Hashtable();
                foreach (XmlNode node in levelPics.ChildNodes)
                {
                    if (node.Attributes["nr"] != null)
                    {
                        myLevelPics.Add(node.Attributes["nr"].Value, node.InnerXml);
                    }
                }
                Session["SiteMapPicsLevel"] = myLevelPics;

            }
            #endregion 

            #region " By Tab image "
            // Only non-empty element pictures are stored, so an unset footer leaves no key and the
            // dropdown stays unselected for it.
            Hashtable myTabPics = new Hashtable();
            string header = XmlUtils.GetNodeValue(template, "headerpicture", "");
            string content = XmlUtils.GetNodeValue(template, "contentpicture", "");
            string footer = XmlUtils.GetNodeValue(template, "footerpicture", "");

            if (!string.IsNullOrEmpty(header)) myTabPics.Add("headerpicture", header);
            if (!string.IsNullOrEmpty(content)) myTabPics.Add("contentpicture", content);
            if (!string.IsNullOrEmpty(footer)) myTabPics.Add("footerpicture", footer);

            Session["SiteMapPicsTab"] = myTabPics;
            #endregion

            selectPicsControls();
        }

        /// <summary>
        /// Picture location "1" shows the URL pickers and "0" shows the server image dropdowns;
        /// only one pair is visible at a time.
        /// </summary>
        private void setPicControls()
        {
            _urlTabPic.Visible = _rblPictureLoc.SelectedValue == "1";
            _urlLevelImage.Visible = _rblPictureLoc.SelectedValue == "1";
            _ddlLevelPic.Visible = _rblPictureLoc.SelectedValue == "0";
            _ddlTabPic.Visible = _rblPictureLoc.SelectedValue == "0";
        }

        /// <summary>
        /// Reselects the stored pictures for the current tab element and level in the server
        /// dropdowns. Both selections are cleared first, and a stored value is applied only if that
        /// file is still listed. In URL mode nothing is reselected.
        /// </summary>
        private void selectPicsControls()
        {
            /* tab image */
            _ddlTabPic.SelectedValue = string.Empty;
            if (Session["SiteMapPicsTab"] != null)
            {
                if (_rblPictureLoc.SelectedValue == "0") //By server
                {
                    Hashtable currTabPics = Session["SiteMapPicsTab"] as Hashtable;
                    if (currTabPics[_ddlTabPicElem.SelectedValue] != null && _ddlTabPic.Items.FindByValue(currTabPics[_ddlTabPicElem.SelectedValue].ToString()) != null)
                    {
                        _ddlTabPic.SelectedValue = currTabPics[_ddlTabPicElem.SelectedValue].ToString();
                    }
                }
            }

            /* level image*/
            _ddlLevelPic.SelectedValue = string.Empty;
            if (Session["SiteMapPicsLevel"] != null)
            {
                if (_rblPictureLoc.SelectedValue == "0") //By server
                {
                    Hashtable currLevelPics = Session["SiteMapPicsLevel"] as Hashtable;

                    //if level image already exists in session binds it 
                    string key = (_ddlLevel.SelectedIndex + 1).ToString();
                    if (currLevelPics[key] != null)
                    {
                        string fileValue = currLevelPics[key].ToString();
                        if (_ddlLevelPic.Items.FindByValue(fileValue) != null)
                        {
                            _ddlLevelPic.SelectedValue = fileValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the preview from the template XML. The header template renders root nodes and the
        /// node template renders children, matched through the IDs that addNode assigns. New
        /// template instances are added to the control's ServerTemplates on each call.
        /// </summary>
        private void bindTemplate(XmlNode myTemplate)
        {

            XmlNode template = myTemplate.SelectSingleNode("template");
            _myTH = new NavigationCustomTemplate();
            _myTN = new NavigationCustomTemplate();


            _myTH.ID = "TitleTemplate";
            _myTN.ID = "NodeTemplate";

            // Both templates are given the template XML, the images and portal home URLs, and the
            // active tab's level.
            var titleTemplate = new HeaderTemplate(template, ResolveUrl("images"), ResolveUrl(PortalSettings.HomeDirectory), 1, PortalSettings.ActiveTab.Level)
            {
                _portalId = PortalId,
                _server = Server,
                _mySiteMap = _ctlSiteMap
            };
            titleTemplate.SetMainTable();
            _myTH.Template = titleTemplate;

            NodeTemplate nodeTemplate = new NodeTemplate(template, ResolveUrl("images"), ResolveUrl(PortalSettings.HomeDirectory), 1, PortalSettings.ActiveTab.Level)
            {
                _tabDisabled = "javascript:alert('" + Localization.GetString("TabDisabled.Text", this.LocalResourceFile) + "')",
                _childTabs = 1,
                _activeTabLevel = PortalSettings.ActiveTab.Level
            };
            _myTN.Template = nodeTemplate;

            _ctlSiteMap.ServerTemplates.Add(_myTH);
            _ctlSiteMap.ServerTemplates.Add(_myTN);

            _ctlSiteMap.SiteMapLayout = (SiteMapLayoutType)(Enum.Parse(typeof(SiteMapLayoutType), XmlUtils.GetNodeValue(template, "layout", "Tree")));

            string tableCell = XmlUtils.GetNodeValue(template, "tableCell", "");
            int rootPerCell = XmlUtils.GetNodeValueInt(template, "rootPerCell", -1);

            // An empty tableCell means no table layout. Otherwise one row gets that many cells,
            // each taking rootPerCell root nodes: "3" with rootPerCell 2 gives three top-aligned
            // cells of two roots each. A missing rootPerCell passes -1 as the per-cell count.
            if (tableCell != "")
            {
                SiteMapTable _tbl = new SiteMapTable();
                SiteMapTableRow tr = new SiteMapTableRow();

                _tbl.Rows.Add(tr);

                for (int i = 0; i < int.Parse(tableCell); i++)
                {
                    SiteMapTableCell td = new SiteMapTableCell();
                    td.RootNodes = rootPerCell;
                    td.VerticalAlign = VerticalAlign.Top;
                    tr.Cells.Add(td);
                }

                _ctlSiteMap.Table.Controls.Add(tr);
            }

        }

        /// <summary>
        /// Serializes the form into the template XML: layout, picture_loc, tableCell and
        /// rootPerCell, one element per tab picture named by its key, and a levelpicture element
        /// with &lt;level nr="n"&gt;file&lt;/level&gt; children. Readers look nodes up by name, so
        /// the Hashtable's enumeration order does not matter.
        /// </summary>
        private XmlDocument generateXMLDoc()
        {

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement template=XmlUtils.CreateElement(xmlDoc, "template", null);
            xmlDoc.AppendChild(template);
            template.AppendChild(XmlUtils.CreateElement(xmlDoc, "layout", _ddlLayoutType.SelectedValue));
            template.AppendChild(XmlUtils.CreateElement(xmlDoc, "picture_loc", _rblPictureLoc.SelectedValue));
            template.AppendChild(XmlUtils.CreateElement(xmlDoc, "tableCell", _ddlCells.SelectedValue));
            template.AppendChild(XmlUtils.CreateElement(xmlDoc, "rootPerCell", _ddlRoots.SelectedValue));

            //Generating tab image values
            if (Session["SiteMapPicsTab"] != null)
            {
                Hashtable tabPics = (Hashtable)Session["SiteMapPicsTab"];
                IDictionaryEnumerator en = tabPics.GetEnumerator();

                while (en.MoveNext())
                {
                    template.AppendChild(XmlUtils.CreateElement(xmlDoc, en.Key.ToString(), en.Value.ToString()));
                }
            }

            // The levelpicture element is always written, even when empty, so every saved template
            // has the same shape.
            XmlElement levelPictureElement = XmlUtils.CreateElement(xmlDoc, "levelpicture", null);
            template.AppendChild(levelPictureElement);

            //Generating level image values
            if (Session["SiteMapPicsLevel"] != null)
            {
                Hashtable levelPics = (Hashtable)Session["SiteMapPicsLevel"];
                IDictionaryEnumerator en = levelPics.GetEnumerator();
                
                while (en.MoveNext())
                {
                    XmlElement levelNode = XmlUtils.CreateElement(xmlDoc, "level", en.Value.ToString());
                    levelPictureElement.AppendChild(levelNode);
                    levelNode.Attributes.Append(XmlUtils.CreateAttribute(xmlDoc, "nr", en.Key.ToString()));
                }
            }

            return xmlDoc;
        }

        /// <summary>
        /// These fixed class names are the selectors the user's stylesheet is expected to target.
        /// </summary>
        private void setCss()
        {
            _ctlSiteMap.RootNodeCssClass = "RootNode";
            _ctlSiteMap.ParentNodeCssClass = "ParentNode";
            _ctlSiteMap.LeafNodeCssClass = "LeafNode";
            _ctlSiteMap.CssClass = "SiteMap";
            _ctlSiteMap.DropDownCssClass = "DropDownCssClass";
        }

        /// <summary>
        /// Builds dummy nodes for the preview: five roots, the second of which carries a single
        /// chain one level deep per entry in the level dropdown. Each child is tagged with its
        /// level number so per-level pictures can show up. With three levels, "Level 0 N 2" leads
        /// to "Level 1 N 1", then "Level 2 N 1", then "Level 3 N 1".
        /// </summary>
        private void bindNodes()
        {
            _ctlSiteMap.Nodes.Clear();
            for (int i = 1; i <= 5; i++)
            {
                SiteMapNode mynode = addNode("Level 0 N " + i, true);

                if (i == 2)
                {
                    SiteMapNode node = mynode;

                    for (int j = 1; j <= _ddlLevel.Items.Count; j++)
                    {
                        SiteMapNode childNode = addNode("Level " + j + " N 1",false);
                        childNode.Attributes.Add("level", j.ToString());
                        node.Nodes.Add(childNode);
                        node = childNode;
                    }

                }
                
                _ctlSiteMap.Nodes.Add(mynode);
            }
        }

        /// <summary>
        /// Every preview node links to "#", and its ID doubles as its text.
        /// </summary>
        private SiteMapNode addNode(string id, bool root)
        {
            SiteMapNode node = new SiteMapNode() { NavigateUrl = "#",
                ID = id,
                Text = id
            };
            
            if (root)
            {
                node.ServerTemplateId = "TitleTemplate";
            }
            else
            {
                node.ServerTemplateId = "NodeTemplate";
            }
            return node;
        }

        /// <summary>
        /// Captures the pictures currently shown in both pickers before regenerating the XML, so
        /// the preview reflects unsaved edits as well as the edited CSS.
        /// </summary>
        private void refreshSitemap()
        {
            storePicToSession("SiteMapPicsLevel", _urlLevelImage, _ddlLevelPic);
            storePicToSession("SiteMapPicsTab", _urlTabPic, _ddlTabPic);
            _litCSS.Text = "<style type=\"text/css\">" + _txbCss.Text + "</style>";
            bindTemplate(generateXMLDoc());
            bindNodes();
        }

        /// <summary>
        /// Moves the wizard one step. Leaving step 5 forward requires a template name. Entering
        /// step 2 forward loads the selected template or starts a blank one, while going back to
        /// step 2 keeps the current edits. Step 6 is never shown: it saves and returns to step 1.
        /// </summary>
        private void navigate(bool next)
        {
            if (currentStep == 5)
            {
                if (next && string.IsNullOrEmpty(_txbTemplateName.Text))
                {
                    return;
                }
            }

            if (next)
            {
                currentStep+=1;
            }
            else
            {
                currentStep-=1;
            }

            switch (currentStep)
            {
                case 2:
                    if (!next)
                    {
                        break;
                    }
                    if (_lbxTemplates.SelectedValue != "-1")
                    {
                        loadTemplate();
                    }
                    else
                    {
                        clearInterface();
                    }

                    break;
                case 6:
                    //Saving configurations.
                    string tplFilePath = Server.MapPath(ResolveUrl("templates"))+"\\"+_txbTemplateName.Text.Trim()+".tpl";
                    string cssFilePath = Server.MapPath(ResolveUrl("templates") + "/" + _txbTemplateName.Text.Trim() + "_stylesheet.css");
                    if (!isInTemplatesFolder(tplFilePath) || !isInTemplatesFolder(cssFilePath))
                    {
                        currentStep = 5;
                        break;
                    }

                    XmlDocument xmlDoc = generateXMLDoc();
                    // An existing template with the same name is overwritten by both writes.
                    xmlDoc.Save(tplFilePath);

                    //Saving CSS config
                    File.WriteAllText(cssFilePath, _txbCss.Text);
                    bindTemplates();
                    _txbTemplateName.Text = string.Empty;
                    currentStep = 1;
                    break;
            }

            // Only the current step's table is shown; the back link to the Edit view appears only
            // on step 1.
            _tblStep1.Visible = currentStep == 1;
            _tblStep2.Visible = currentStep == 2;
            _tblStep3.Visible = currentStep == 3;
            _tblStep4.Visible = currentStep == 4;
            _tblStep5.Visible = currentStep == 5;
            _lnkBack.Visible = currentStep == 1;

            _imbNext.Visible = currentStep <= 5;
            _imbBack.Visible = currentStep > 1;

            // The preview and refresh button are hidden on steps 1 and 5. The preview is still
            // rebuilt after every move, so it is current when it next appears.
            _tdPreview.Visible = currentStep != 1 && currentStep != 5;
            _imbRefresh.Visible = currentStep != 1 && currentStep != 5;
            refreshSitemap();
        }

        #endregion
        
    }
}
