/*
 * Lets a user manage their own audio files. Uploads are saved under the portal's MyAudio folder in
 * a subfolder named after the user and recorded as media rows. The list shows one link per row,
 * and deleting an item removes both the file and its row. Every change rebinds the list and calls
 * checkLimit, which shows the upload panel only while the user is below the configured limit.
 * CurrentUser must be set before OnInit, because binding starts there.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using ZalneLix.UserMediaComponents.BLL;
using ZalneLix.UserMediaComponents.Utilities;

namespace ZalneLix.UserMediaComponents.MyAudio
{
    /// <summary>
    /// Lists, uploads and deletes the user's audio files, as ManageVideos does for videos.
    /// </summary>
    public class ManageAudios : PortalModuleBase
    {
        protected DataList _dlAudios;
        protected TextBox _txbAudioTitle;
        protected FileUpload _fuAudio;
        protected LinkButton _lnkSave;
        protected Panel _pnlUpload;
        protected CustomValidator _valExt;
        protected LicensingControl _ctlLicensing;

        MediaController _medCtrl = new MediaController();

        public string Value { get; set; }

        public UserInfo CurrentUser { get; set; }

        public bool ProfileControl { get; set; }

        /// <summary>
        /// Virtual path of the user's folder; Server.MapPath turns it into the disk folder when
        /// saving or deleting.
        /// </summary>
        private string audioDirectory
        {
            get
            {
                return PortalSettings.HomeDirectory + "MyAudio/" + CurrentUser.Username + "/";
            }
        }

        #region Events
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
            // Binding during init rebuilds the list's items on every request, so they exist when a
            // postback's ItemCommand is raised.
            bindAudios();
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            _dlAudios.ItemCommand += new DataListCommandEventHandler(_dlAudios_ItemCommand);
            _dlAudios.ItemDataBound += new DataListItemEventHandler(_dlAudios_ItemDataBound);
            _lnkSave.Click += new EventHandler(_lnkSave_Click);
        }

        protected void Page_Load(System.Object sender, System.EventArgs e)
        {
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
                // A file upload needs a full postback, so the save button is registered to post
                // back normally inside an AJAX update.
                ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(_lnkSave);
            }

            checkLimit();

            _ctlLicensing.CheckLicensing();

            if (!IsPostBack)
            {
                bindAudios();
            }
        }

        protected void _dlAudios_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            MediaInfo mi = (MediaInfo)e.Item.DataItem;
            // Header and footer items carry no data item and get no link.
            if (mi == null)
            {
                return;
            }

            HyperLink _hypOpen = (HyperLink)e.Item.FindControl("_hypOpen");
            // An empty title falls back to the stored file name. The text is HTML-encoded before
            // it is shown.
            _hypOpen.Text = HttpUtility.HtmlEncode(string.IsNullOrEmpty(mi.Title) ? mi.Item : mi.Title);
            _hypOpen.NavigateUrl = audioDirectory + mi.Item;

            LinkButton _lnkDelete = (LinkButton)e.Item.FindControl("_lnkDelete");
            ClientAPI.AddButtonConfirm(_lnkDelete, Localization.GetString("DeleteItem"));
        }

        protected void _dlAudios_ItemCommand(object source, DataListCommandEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            // The command argument is the row's media ID; int.Parse throws if it is not a number.
            MediaInfo mi = _medCtrl.GetMedia(int.Parse(e.CommandArgument.ToString()));
            // Only a row owned by the current user is deleted. A row of another user, or one
            // already gone, only causes a rebind.
            if (mi != null && mi.UserID == CurrentUser.UserID)
            {
                // Path.GetFileName drops any directory part of the stored name, so only a file
                // directly in the user's folder is deleted.
                string file = Server.MapPath(audioDirectory) + Path.GetFileName(mi.Item);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                _medCtrl.DeleteMedia(mi.MediaID);
            }

            bindAudios();
            checkLimit();
        }

        protected void _lnkSave_Click(object sender, EventArgs e)
        {
            if (_fuAudio.PostedFile == null || string.IsNullOrEmpty(_fuAudio.PostedFile.FileName))
            {
                return;
            }

            // The extension is lower-cased before the lookup, so "Song.MP3" is checked as ".mp3".
            if (!Constants._ext_Audio.Contains(Path.GetExtension(_fuAudio.PostedFile.FileName).ToLower()))
            {
                _valExt.IsValid = false;
                return;
            }

            // Spaces become underscores, so "My Song.mp3" is saved as "My_Song.mp3", and that name
            // is stored as the item.
            string filename = Path.GetFileName(_fuAudio.PostedFile.FileName).Replace(" ", "_");
            string userAudioDir = Server.MapPath(audioDirectory);
            // Creates the user's folder on the first upload and does nothing if it already exists.
            Directory.CreateDirectory(userAudioDir);
            _fuAudio.PostedFile.SaveAs(userAudioDir + filename);

            MediaInfo mi = new MediaInfo();
            mi.UserID = CurrentUser.UserID;
            mi.Source = (int)Constants.MediaSource.HardDisk;
            mi.Title = _txbAudioTitle.Text;
            mi.Item = filename;
            mi.Type = (int)Constants.MediaType.MyAudio;
            _medCtrl.AddMedia(mi);

            _txbAudioTitle.Text = "";
            bindAudios();
            checkLimit();
        }
        #endregion

        #region Page Layout Methods
        void bindAudios()
        {
            ArrayList al = _medCtrl.GetMedias(CurrentUser.UserID, (int)Constants.MediaType.MyAudio);
            _dlAudios.DataSource = al;
            _dlAudios.DataBind();
        }

        void checkLimit()
        {
            AudioConfig _Settings = AudioConfig.LoadConfig(PortalId);

            // The panel stays visible only while the count is below AudioLimit. With a limit of 5,
            // the fifth upload hides it, and deleting one shows it again.
            _pnlUpload.Visible = _medCtrl.GetMedias(CurrentUser.UserID, (int)Constants.MediaType.MyAudio).Count < _Settings.AudioLimit;

            //if control is inserted in profile and uploading is not allowed , we need to hide it
            if (ProfileControl && !_Settings.ProfileUpload)
            {
                _pnlUpload.Visible = false;
            }
        }
        #endregion
    }
}
