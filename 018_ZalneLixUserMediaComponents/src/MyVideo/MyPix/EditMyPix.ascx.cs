/*
 * Edits the portal-wide picture settings held in PixConfig: size limits, thumbnail size, photo
 * count limit, profile uploads, optional resizing and captions. On the first request the form is
 * filled from the stored config, and the validators get their localized messages. Update builds a
 * fresh PixConfig from the form, saves it for the portal and returns to the module page; Cancel
 * only navigates back.
 */
namespace ZalneLix.UserMediaComponents.MyVideo.MyPix
{
    using System;
    using System.Data;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using ZalneLix.UserMediaComponents.Utilities;

    using DotNetNuke.Services.Localization;
    using DotNetNuke.Framework;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.UI.Utilities;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Common;
    using DotNetNuke.Common.Lists;
    using DotNetNuke.UI.Skins.Controls;
    using DotNetNuke.Entities.Profile;

    public class EditMyPix : PortalModuleBase
    {
        #region Controls

        protected TextBox _txtPicWidth;
        protected RegularExpressionValidator _val1;
        protected TextBox _txtPicHeight;
        protected RegularExpressionValidator _val2;
        protected TextBox _txtTumbWidth;
        protected RegularExpressionValidator _val3;
        protected TextBox _txtTumbHeight;
        protected RegularExpressionValidator _val4;
        protected TextBox _txtPhotoLimit;
        protected RegularExpressionValidator _val5;
        protected LinkButton _cmdUpdate;
        protected LinkButton _cmdCancel;
        protected CheckBox _chkProfileUpload;
        protected CheckBox _chResize;
        protected TextBox _txbResWidth;
        protected TextBox _txbResHeight;
        protected CheckBox _chkAllowTitles;

        #endregion

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Loading only on the first request keeps the user's edits on the postback that saves
            // them.
            if (!IsPostBack)
            {
                loadSettings();
            }
        }

        #endregion

        #region Private Methods

        private void loadSettings()
        {
            // Config is per portal, so these values apply to every user's picture manager in this
            // portal.
            PixConfig cnfg = PixConfig.LoadConfig(this.PortalId);
            setUIByConfig(cnfg);

            _val1.ErrorMessage = Localization.GetString("BadNumber.Text", LocalResourceFile);
            _val2.ErrorMessage = Localization.GetString("BadNumber.Text", LocalResourceFile);
            _val3.ErrorMessage = Localization.GetString("BadNumber.Text", LocalResourceFile);
            _val4.ErrorMessage = Localization.GetString("BadNumber.Text", LocalResourceFile);
            _val5.ErrorMessage = Localization.GetString("BadNumber.Text", LocalResourceFile);
        }

        private void setUIByConfig(PixConfig cnfg)
        {
            // A null config leaves the controls as the markup defines them.
            if (cnfg != null)
            {
                _txtPicHeight.Text = cnfg.PicHeight.ToString();
                _txtPicWidth.Text = cnfg.PicWidth.ToString();
                _txtTumbHeight.Text = cnfg.TumbHeight.ToString();
                _txtTumbWidth.Text = cnfg.TumbWidth.ToString();
                _txtPhotoLimit.Text = cnfg.PhotoLimit.ToString();
                _chkProfileUpload.Checked = cnfg.ProfileUpload;
                _chResize.Checked = cnfg.Resize;
                _txbResHeight.Text = cnfg.ResizeHeight.ToString();
                _txbResWidth.Text = cnfg.ResizeWidth.ToString();
                _chkAllowTitles.Checked = cnfg.AllowTitles;
            }
        }

        /// <summary>
        /// Builds a new config rather than editing the loaded one, so every saved setting comes
        /// from the form.
        /// </summary>
        private void updateSettings()
        {
            PixConfig cnfg = new PixConfig();

            // int.Parse throws on empty or non-numeric text in any of these five fields.
            cnfg.PicHeight = int.Parse(_txtPicHeight.Text);
            cnfg.PicWidth = int.Parse(_txtPicWidth.Text);
            cnfg.TumbHeight = int.Parse(_txtTumbHeight.Text);
            cnfg.TumbWidth = int.Parse(_txtTumbWidth.Text);
            cnfg.PhotoLimit = int.Parse(_txtPhotoLimit.Text);
            cnfg.ProfileUpload = _chkProfileUpload.Checked;
            // Resize sizes use TryParse, so blank or invalid entries leave whatever a new
            // PixConfig starts with.
            int resizeValue;
            if (int.TryParse(_txbResHeight.Text, out resizeValue))
                cnfg.ResizeHeight = resizeValue;
            if (int.TryParse(_txbResWidth.Text, out resizeValue))
                cnfg.ResizeWidth = resizeValue;
            cnfg.Resize = _chResize.Checked;
            cnfg.AllowTitles = _chkAllowTitles.Checked;
            

            // Saved under this portal's id, the same key LoadConfig reads in the picture manager
            // and in this form.
            cnfg.SaveConfig(this.PortalId);
        }


        #endregion

        #region Control Events


        protected void cmdCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Returns to the module's page without saving anything.
                Response.Redirect(Globals.NavigateURL(), true);
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        protected void cmdUpdate_Click(object sender, EventArgs e)
        {
            updateSettings();
            // The redirect ends the response, so nothing runs after the save except navigation
            // back to the module page.
            Response.Redirect(Globals.NavigateURL(), true);
        }

        #endregion
    }
}
