/*
 * Edits the portal's video settings. On first load it fills the quality list, shows the saved
 * VideoConfig for PortalId and reads the upload limit from web.config. On update it builds a new
 * VideoConfig from the form, saves it and writes web.config. The advanced upload checkbox has no
 * stored setting of its own: it mirrors whether the upload module and handler entries exist in
 * web.config, and saving adds or removes them. Each web.config helper loads the file fresh,
 * changes it in memory and saves it, so each call sees the writes of the one before.
 */
using System;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules;
using System.Xml;
using System.Web;
using ZalneLix.UserMediaComponents.Utilities;
using DotNetNuke.Services.Localization;


namespace ZalneLix.UserMediaComponents.MyVideo
{
    public class EditMyVideo : PortalModuleBase
    {
        protected DotNetNuke.UI.UserControls.LabelControl lblWindowWidth;
        protected DotNetNuke.UI.UserControls.LabelControl lblAutoplay;
        protected DotNetNuke.UI.UserControls.LabelControl lblLoop;
        protected System.Web.UI.WebControls.CheckBox _chkAutoplay;
        protected System.Web.UI.WebControls.TextBox txtWindowWidth;
        protected System.Web.UI.WebControls.RegularExpressionValidator val1;
        protected DotNetNuke.UI.UserControls.LabelControl lblWindowHeight;
        protected System.Web.UI.WebControls.TextBox txtWindowHeight;
        protected System.Web.UI.WebControls.RegularExpressionValidator val2;
        protected DotNetNuke.UI.UserControls.LabelControl lblTumbWidth;
        protected System.Web.UI.WebControls.TextBox txtVideoLimit;
        protected System.Web.UI.WebControls.RegularExpressionValidator val3;
        protected DotNetNuke.UI.UserControls.LabelControl lblTumbHeight;
        protected System.Web.UI.WebControls.TextBox txtTumbHeight;
        protected System.Web.UI.WebControls.TextBox txbUploadLimit;
        protected System.Web.UI.WebControls.DropDownList ddVideoQuality;
        protected System.Web.UI.WebControls.LinkButton cmdUpdate;
        protected System.Web.UI.WebControls.LinkButton cmdCancel;
        protected System.Web.UI.WebControls.CheckBox _chkProfileUpload;
        protected System.Web.UI.WebControls.CheckBox _chkAdvancedUpload;

        #region Event Handlers

        /// <summary>
        /// Page_Load runs when the control is loaded. 
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Only the first request fills the form; on postback the posted values must survive so
            // cmdUpdate_Click can read what the user typed.
            if (!IsPostBack)
            {
                // The quality list is bound before the settings are loaded so the saved quality is
                // already among the items when setUIByConfig selects it.
                bindVideoQuality();
                loadSettings();
            }
        }

        /// <summary>
        /// cmdUpdate_Click runs when the cmdUpdate button is clicked. 
        /// </summary>
        protected void cmdUpdate_Click(Object sender, EventArgs e)
        {
            updateSettings();
            // Passing true ends the response here, so nothing after the redirect runs on this
            // request.
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), true);
        }

        private void loadSettings()
        {
            var cnfg = VideoConfig.LoadConfig(PortalId);
            setUIByConfig(cnfg);
            val1.ErrorMessage = Localization.GetString("BadNumber.Text", LocalResourceFile);            
            val2.ErrorMessage = Localization.GetString("BadNumber.Text", LocalResourceFile);
            val3.ErrorMessage = Localization.GetString("BadNumber.Text", LocalResourceFile);
            txbUploadLimit.Text = GetUploadLimitation(HttpContext.Current);
        }

        private void setUIByConfig(VideoConfig cnfg)
        {
            if (cnfg == null) return;            
            txtWindowHeight.Text = cnfg.WindowHeight.ToString();
            txtWindowWidth.Text = cnfg.WindowWidth.ToString();            
            txtVideoLimit.Text = cnfg.VideoLimit.ToString();            
            ddVideoQuality.SelectedValue = cnfg.VideoQuality;
            _chkAutoplay.Checked = cnfg.AutoPlay;
            _chkProfileUpload.Checked = cnfg.ProfileUpload;
            // Checked when either of the two web.config entries exists, even if only one of them
            // does.
            _chkAdvancedUpload.Checked = Utils.EntriesInWebConfig(1) || Utils.EntriesInWebConfig(2);                        
        }

        private void updateSettings()
        {            
            // The numeric fields go through int.Parse, so a non-numeric width, height or limit
            // throws here before anything is saved.
            var cnfg = new VideoConfig
                           {
                               WindowHeight = int.Parse(txtWindowHeight.Text.ToString()),
                               WindowWidth = int.Parse(txtWindowWidth.Text.ToString()),
                               VideoLimit = int.Parse(txtVideoLimit.Text.ToString()),                               
                               VideoQuality = ddVideoQuality.SelectedValue,
                               AutoPlay = _chkAutoplay.Checked,
                               ProfileUpload = _chkProfileUpload.Checked,
                           };
            // Removal runs when at least one entry exists and the box is cleared; for example,
            // with only the handler present and the box unchecked, removeRadEntries deletes the
            // handler and finds no module to remove.
            if (Utils.EntriesInWebConfig(1) || Utils.EntriesInWebConfig(2))
            {
                if (!_chkAdvancedUpload.Checked)
                {
                    removeRadEntries();
                }
            }

            // Addition runs when at least one entry is missing and the box is checked;
            // addRadEntries checks each entry again, so an entry already present is not added
            // twice.
            if (!Utils.EntriesInWebConfig(1) || !Utils.EntriesInWebConfig(2))
            {
                if (_chkAdvancedUpload.Checked)
                {
                    addRadEntries();
                }
            }

            cnfg.SaveConfig(PortalId);
            // The portal config is saved before the web.config limit is written; long.Parse throws
            // on a non-numeric limit box before SetUploadLimitation is reached.
            SetUploadLimitation(HttpContext.Current, long.Parse(txbUploadLimit.Text));
        }

        /// <summary>
        /// cmdCancel_Click runs when the cmdCancel button is clicked. 
        /// </summary>
        protected void cmdCancel_Click(Object sender, EventArgs e)
        {
            // Redirect User back to the appropriate page
            try
            {
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), true);
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        public static string GetUploadLimitation(HttpContext context)
        {
            string fileName;

            fileName = context.Server.MapPath("~/web.config");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(fileName);

            if (xmlDoc.DocumentElement != null)
            {
                XmlElement xmlRuntime = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("//system.web/httpRuntime");                
                // maxRequestLength is in kilobytes and is shown in megabytes by integer division:
                // 8192 gives "8", and 5000 gives "4" because the remainder is dropped.
                return (int.Parse(xmlRuntime.GetAttribute("maxRequestLength")) / 1024).ToString();
            }
            else
                return string.Empty;


        }

        public static void SetUploadLimitation(HttpContext context, long Value)
        {
            // Any failure, such as a missing httpRuntime element or a write error, is caught and
            // the method returns without notice.
            try
            {
                string fileName;

                fileName = context.Server.MapPath("~/web.config");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                xmlDoc.Load(fileName);                

                XmlElement xmlRuntime = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("//system.web/httpRuntime");

                // The megabyte value is converted back to kilobytes: 8 becomes "8192".
                xmlRuntime.SetAttribute("maxRequestLength", (Value * 1024).ToString());

                XmlNode oNode = xmlDoc.DocumentElement.SelectSingleNode("//system.web");
                // Appending a node that already belongs to the document moves it, so httpRuntime
                // ends up as the last child of the first system.web.
                oNode.AppendChild(xmlRuntime);

                xmlDoc.Save(fileName);
            }
            catch (Exception)
            {
                return;
            }
        }

        private void bindVideoQuality()
        {
            // Each string is both text and value of its item, so VideoQuality must hold one of
            // them for setUIByConfig to select it.
            string[] qualities = {"Low", "Medium", "High"};
            ddVideoQuality.DataSource = qualities;
            ddVideoQuality.DataBind();
        }

        private void addRadEntries()
        {
            try
            {
                string fileName;

                fileName = HttpContext.Current.Server.MapPath("~/web.config");
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);

                // Check 1 guards the module in httpModules and check 2 the handler in
                // httpHandlers; each is added only when its check reports it missing.
                if (!Utils.EntriesInWebConfig(1))
                {
                    XmlNode oNode = xmlDoc.DocumentElement.SelectSingleNode("//system.web/httpModules");
                    XmlElement xmlUpload = xmlDoc.CreateElement("add");
                    xmlUpload.SetAttribute("name", "UMCRadUploadModule");
                    xmlUpload.SetAttribute("type", "ZalneLix.UMC.Telerik.Web.UI.RadUploadHttpModule");                    
                    // The element goes under the first httpModules found; if that section is
                    // absent, oNode is null and the exception is caught, ending the method
                    // quietly.
                    oNode.AppendChild(xmlUpload);
                    xmlDoc.Save(fileName);
                }

                if (!Utils.EntriesInWebConfig(2))
                {
                    XmlNode oHandlerNode = xmlDoc.DocumentElement.SelectSingleNode("//system.web/httpHandlers");
                    XmlElement xmlHandler = xmlDoc.CreateElement("add");
                    xmlHandler.SetAttribute("verb", "*");
                    xmlHandler.SetAttribute("path", "Telerik.RadUploadProgressHandler.ashx");
                    xmlHandler.SetAttribute("validate", "false");
                    xmlHandler.SetAttribute("type", "ZalneLix.UMC.Telerik.Web.UI.RadUploadProgressHandler");
                    oHandlerNode.AppendChild(xmlHandler);
                    xmlDoc.Save(fileName);
                }
            }
            catch (Exception)
            {
                return;
            }


        }
        private void removeRadEntries()
        {
            try
            {
                string fileName;

                fileName = HttpContext.Current.Server.MapPath("~/web.config");
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);

                // Entries are matched by their type attribute alone, so an entry with another name
                // but the same type is also removed; only the first match of each is removed.
                XmlNode oModuleNode = xmlDoc.DocumentElement.SelectSingleNode("//system.web/httpModules/add[@type='ZalneLix.UMC.Telerik.Web.UI.RadUploadHttpModule']");
                if (oModuleNode != null) oModuleNode.ParentNode.RemoveChild(oModuleNode);

                XmlNode oHandlerNode = xmlDoc.DocumentElement.SelectSingleNode("//system.web/httpHandlers/add[@type='ZalneLix.UMC.Telerik.Web.UI.RadUploadProgressHandler']");
                if (oHandlerNode != null) oHandlerNode.ParentNode.RemoveChild(oHandlerNode);

                xmlDoc.Save(fileName);


            }
            catch (Exception)
            {
                return;
            }


        }

        #endregion
    }
}
