/*
 * Lets a portal user list, add and delete their own videos. The list merges two sources: entries
 * kept in a semicolon-separated profile property, which get MediaID -1, and database records of
 * the MyVideo type from MediaController. generatePlayerUrl turns each entry into an encoded
 * Player.aspx URL. Uploads are saved under the user's MyVideo folder and converted on a separate
 * thread, while the database record already names the .flv output. checkLimit hides the upload
 * panel once the combined count reaches the portal's VideoLimit, and it runs again after every add
 * or delete. CurrentUser must be set before OnInit, because binding starts there.
 */
using System;
using System.Data;
using System.IO ; 
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Security;
using DotNetNuke.Services.Localization;
using System.Collections;
using DotNetNuke.Entities.Users;
using ZalneLix.UserMediaComponents.BLL;
using ZalneLix.UserMediaComponents.Utilities;
using System.Threading;
using DotNetNuke.Framework;
using DotNetNuke.UI.Utilities;
namespace ZalneLix.UserMediaComponents.MyVideo
{
    public class ManageVideos : PortalModuleBase
    {
        protected DataList _dlVideos;
        protected TextBox _txbVideoTitle;
        protected RadioButtonList _rblSource;
        protected HtmlTableRow _trFile;
        protected FileUpload _fuVideo;
        protected HtmlTableRow _trUrl;
        protected TextBox _txbUrl;
        protected LinkButton _lnkSave;
        protected Panel _pnlUpload;
        protected Label _lblNoCodecs;
        protected CustomValidator _valExt;
        protected LicensingControl _ctlLicensing;

        /// <summary>
        /// One controller per control instance, used both to read media rows for the list and to
        /// add or delete them.
        /// </summary>
        MediaController _medCtrl = new MediaController();

        /// <summary>
        /// When non-empty, getProfPropValue returns this instead of reading the profile property.
        /// The profile-stored part of the list then comes from here, but deletes still rewrite the
        /// real profile property.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The user whose videos are shown. Almost every method reads its UserID, Username, Profile
        /// or PortalID, so it must be assigned before OnInit runs.
        /// </summary>
        public UserInfo CurrentUser { get; set; }

        /// <summary>
        /// When true and the portal's VideoConfig.ProfileUpload is false, checkLimit hides the
        /// upload panel whatever the count.
        /// </summary>
        public bool ProfileControl { get; set; }

        #region Private Methods
        /// <summary>
        /// Creates ArrayList with user videos
        /// </summary>
        /// <returns>ArrayList with videos</returns>
        private ArrayList arrayVideos()
        {
                
            ArrayList al = new ArrayList();

            // The numbering runs across both sources. Profile entries take 0..n-1 and database
            // records follow, so two profile entries and one record get ItemIndex 0, 1 and 2.
            // GetVideosCode uses this index to name the popup windows.
            int counter = 0;

            //profile properties videos
            if (!string.IsNullOrEmpty(getProfPropValue()))
            {
                // Empty segments are skipped, so a value such as "a;b;" yields two entries, not
                // three.
                string[] userVideos = getProfPropValue().Split(';');
                foreach (string vidItem in userVideos)
                {
                    if (!string.IsNullOrEmpty(vidItem))
                    {
                        MediaInfo mi = new MediaInfo();
                        mi.ItemIndex = counter;
                        mi.Item = generatePlayerUrl(vidItem, -1);
                        // -1 marks a profile-stored entry. ItemDataBound and GetVideosCode use it
                        // to take the title from the URL instead of from Title.
                        mi.MediaID = -1;
                        al.Add(mi);
                        counter++;
                    }
                }
            }
            //new videos
            ArrayList videos = _medCtrl.GetMedias(CurrentUser.UserID, (int)Constants.MediaType.MyVideo);
            foreach (MediaInfo mi in videos)
            {
                mi.ItemIndex = counter;
                // An empty propVal together with the real MediaID makes generatePlayerUrl build an
                // itemid URL. This replaces the stored Item (file name or web URL) in the returned
                // objects, so they must not be saved back.
                mi.Item = generatePlayerUrl(string.Empty, mi.MediaID);
                al.Add(mi);
                counter++;
            }

            return al;
        }

        /// <summary>
        /// This is a virtual path. _lnkSave_Click maps it to disk, while ItemCommand builds the
        /// same folder from HomeDirectoryMapPath directly.
        /// </summary>
        private string videoDirectory
        {
            get
            {
                return PortalSettings.HomeDirectory + "MyVideo/" + CurrentUser.Username + "/";
            }
        }
        #endregion
        
        #region Events
        /// <summary>
        /// The list and the source options are bound on every request, before Page_Load.
        /// bindSourceTypes rebuilds the radio items and selects HardDisk each time, and on a
        /// postback the posted selection is applied afterwards.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
            bindVideos();
            bindSourceTypes();                
        }

        #region Web Form Designer generated code
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            _dlVideos.ItemCommand += new DataListCommandEventHandler(_dlVideos_ItemCommand);
            _dlVideos.ItemDataBound += new DataListItemEventHandler(_dlVideos_ItemDataBound);

            _rblSource.SelectedIndexChanged += new EventHandler(_rblSource_SelectedIndexChanged);
            _lnkSave.Click += new EventHandler(_lnkSave_Click);
        }
        #endregion

        private void LoadFromResources()
        {
        }

        protected void Page_Load(System.Object sender, System.EventArgs e)
        {
            // A FileUpload's file is not sent in a partial (async) postback. When AJAX is present,
            // the save button is registered as a full postback control so uploads arrive.
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
                ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(_lnkSave);
            }

            // Both checks run on every load, so the upload panel and the file input follow the
            // current count and whether the codecs exist.
            checkLimit();
            checkCodecs();

            // If there is neither a valid license nor a running trial, this hides every sibling
            // control in the parent, leaving only the registration UI.
            _ctlLicensing.CheckLicensing();            

            if (!IsPostBack)
            {
                bindVideos();                
            }


        }

        protected void _rblSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Shows only the input row for the chosen source. The values are compared as the enum
            // integers in string form ("1" is Internet, "0" is HardDisk).
            _trUrl.Visible = _rblSource.SelectedValue == ((int)Constants.MediaSource.Internet).ToString();
            _trFile.Visible = _rblSource.SelectedValue == ((int)Constants.MediaSource.HardDisk).ToString();
        }
        #region Datalist Events
        protected void _dlVideos_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            // The config is read for every bound item; only WindowHeight and WindowWidth are used
            // here, to size the popup.
            VideoConfig _Settings = VideoConfig.LoadConfig(PortalId);

            MediaInfo dv = (MediaInfo)e.Item.DataItem;
            if (dv == null)
            {
                return;
            }

            HyperLink _hypOpen = (HyperLink)e.Item.FindControl("_hypOpen");
            // Item holds the URL-encoded Player.aspx address from generatePlayerUrl, and decoding
            // it gives the link target.
            string song = this.Server.UrlDecode(dv.Item);
            string title = dv.MediaID != -1 ? dv.Title : Utils.GetTitle(song);
            _hypOpen.Text = HttpUtility.HtmlEncode(title);
            _hypOpen.NavigateUrl = song;
            // The player opens in an iframe popup through hs.htmlExpand at the configured size.
            // The handler returns that call's result, which decides whether the link also
            // navigates.
            string onclick = "return hs.htmlExpand(this, { objectType: 'iframe', allowSizeReduction: true, height: " + _Settings.WindowHeight + ", width: " + _Settings.WindowWidth + ", preserveContent: false, objectLoadTime: 'after' } );";
            _hypOpen.Attributes.Add("onclick", onclick);

            LinkButton _lnkDelete = (LinkButton)e.Item.FindControl("_lnkDelete");
            // Adds a client-side confirm prompt with the localized DeleteItem text before the
            // delete postback.
            ClientAPI.AddButtonConfirm(_lnkDelete, Localization.GetString("DeleteItem"));

        }

        protected void _dlVideos_ItemCommand(object source, DataListCommandEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            string userPath = PortalSettings.HomeDirectoryMapPath + "MyVideo/" + CurrentUser.Username + "/";

            // The command argument tells the two kinds apart: database entries are addressed by
            // "itemid=". The profile branch rewrites the property without the clicked entry, then
            // removes the matching file and its .flv copy.
            if (!e.CommandArgument.ToString().Contains("itemid"))
            {
                string prop = getProfPropValue();
                string[] userVideos = prop.Split(';');
                string tmpValue = string.Empty;

                //rearange videos
                for (int i = 0; i < userVideos.Length; i++)
                {
                    if (i != e.Item.ItemIndex)
                    {
                        if (!string.IsNullOrEmpty(userVideos[i]))
                            tmpValue = tmpValue + userVideos[i] + ";";
                    }
                }
                updateProfPropValue(tmpValue);

                //get file 
                if (e.CommandArgument == null)
                {
                    return;
                }

                // Only the text between the first and second '=' of the decoded argument is
                // examined. When it mentions MyVideo, its file name, with any "&vidTit" removed,
                // is looked up in the user's folder.
                string[] item = HttpUtility.UrlDecode(e.CommandArgument.ToString()).Split('=');
                if (item[1].Contains("MyVideo"))
                {
                    string file = userPath + Path.GetFileName(item[1].Replace("&vidTit", ""));
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                    // Also deletes the converted .flv that shares the base name, for example
                    // clip.flv next to clip.avi.
                    if (File.Exists(Path.ChangeExtension(file, ".flv")))
                    {
                        File.Delete(Path.ChangeExtension(file, ".flv"));
                    }
                }

            }
            else
            {
                string args = this.Server.UrlDecode(e.CommandArgument.ToString());
                // Takes everything after "itemid=" (7 characters) as the id, so
                // "...Player.aspx?itemid=42" gives 42.
                int itemID = int.Parse(args.Substring(args.IndexOf("itemid=") + 7));
                MediaInfo mi = _medCtrl.GetMedia(itemID);
                // For uploads, Item is the saved .flv file name joined to the user folder. For
                // Internet entries, Item is a URL that names no file there, so only the record is
                // removed.
                if (File.Exists(userPath + mi.Item))
                {
                    File.Delete(userPath + mi.Item);
                }
                _medCtrl.DeleteMedia(mi.MediaID);
            }

            // Rebinding and rechecking let the upload panel reappear once the count drops below
            // the limit.
            bindVideos();
            checkLimit();
        }
        #endregion

        protected void _lnkSave_Click(object sender, EventArgs e)
        {
            // The old timeout is kept so it can be restored at the end. The raised value (in
            // seconds) gives large uploads time to arrive.
            int scriptTimeout = this.Server.ScriptTimeout;
            Server.ScriptTimeout = 50000;
            VideoConfig _Settings = VideoConfig.LoadConfig(PortalId);
            
            if (_rblSource.SelectedValue == ((int)Constants.MediaSource.HardDisk).ToString())
            {
                if (_fuVideo.PostedFile == null)
                {
                    return;
                }

                // The lowercased extension is searched for in the semicolon-joined _ext_Video
                // string. On a miss, the validator is flagged and nothing is saved.
                if (!Constants._ext_Video.Contains(Path.GetExtension(_fuVideo.PostedFile.FileName).ToLower()))
                {
                    _valExt.IsValid = false;
                    return;
                }
                
                string filename = Path.GetFileName(_fuVideo.PostedFile.FileName);
                // Spaces become underscores in both the full name and the base name, so the saved
                // source and its .flv output match: "My Clip.avi" becomes "My_Clip.avi" and
                // "My_Clip.flv".
                filename = filename.Replace(" ","_");
                string filenameonly = Path.GetFileNameWithoutExtension(_fuVideo.PostedFile.FileName);
                filenameonly = filenameonly.Replace(" ", "_");

                string portalVideosDir;
                string userVideoDir;
                string videoFilePath;


                portalVideosDir = videoDirectory;

                userVideoDir = Page.ResolveUrl(portalVideosDir);
                userVideoDir = Page.Server.MapPath(userVideoDir);
                // Creates the per-user folder when it is missing; an existing folder is left as it
                // is.
                Directory.CreateDirectory(userVideoDir);

                videoFilePath = userVideoDir + filename;

                
                //copy to videos
                string sourceVideoPath = PortalSettings.HomeDirectory + "MyVideo/" + CurrentUser.Username + "/" + filename;
                // Both paths stay virtual here and are mapped to disk for the conversion thread
                // below.
                string fileVideoPath = PortalSettings.HomeDirectory + "MyVideo/" + CurrentUser.Username + "/" + filenameonly + ".flv";

                _fuVideo.PostedFile.SaveAs(videoFilePath);

                // These defaults equal the Medium preset and remain in force when VideoQuality
                // matches none of the three names.
                double newAspectRatio = 0.75;
                int newVideoRate = 250000;
                int newVideoSize = 512;
                switch (_Settings.VideoQuality)
                {
                    case "Low":
                        newAspectRatio = 0.65;
                        newVideoRate = 150000;
                        newVideoSize = 320;
                        break;
                    case "Medium":
                        newAspectRatio = 0.75;
                        newVideoRate = 250000;
                        newVideoSize = 512;
                        break;
                    case "High":
                        newAspectRatio = 0.95;
                        newVideoRate = 350000;
                        newVideoSize = 640;
                        break;
                }

                ConversionThread ct = new ConversionThread();
                ct._aspectRatio = newAspectRatio;
                ct._bitRate = newVideoRate;
                ct._width = newVideoSize;
                ct._codecsPath = Page.Server.MapPath("~/DesktopModules/ZalneLix.UserMediaComponents/Codecs");
                ct._inputPath = Page.Server.MapPath(sourceVideoPath);
                ct._outputPath = Page.Server.MapPath(fileVideoPath);

                // The request does not wait for conversion. The record is added at once with the
                // .flv name, so the list can show an entry before its output file exists.
                Thread workerThread = new Thread(ct.DoWork);
                workerThread.Start();
                addVideo(Path.GetFileName(fileVideoPath), _txbVideoTitle.Text);
            }
            else
            {
                // A web entry is added only when the URL is non-empty, Utils.CheckVideo returns a
                // non-empty result and IsValidInternetFlv accepts the URL. Otherwise nothing is
                // added and no message is set.
                if (!string.IsNullOrEmpty(_txbUrl.Text) && Utils.CheckVideo(_txbUrl.Text, _txbVideoTitle.Text) != "")
                {
                    string flvPath = _txbUrl.Text;
                    if (Utils.IsValidInternetFlv(flvPath))
                    {
                        addVideo(flvPath, _txbVideoTitle.Text);
                    }
                }
            }           

            _txbUrl.Text = "http://";
            _txbVideoTitle.Text = "";
            bindVideos();
            checkLimit();
            Server.ScriptTimeout = scriptTimeout;
        }
        #endregion

        #region Page Layout Methods
        void bindVideos()
        {
            ArrayList al = arrayVideos();

            _dlVideos.DataSource = al;
            _dlVideos.DataBind();
        }

        void bindSourceTypes()
        {
            _rblSource.Items.Clear();
            // The item values are the MediaSource integers as strings, which _lnkSave_Click,
            // addVideo and the visibility handler compare against.
            _rblSource.Items.Add(new ListItem(Localization.GetString("SourceDisk", this.LocalResourceFile), ((int)Constants.MediaSource.HardDisk).ToString()));
            _rblSource.Items.Add(new ListItem(Localization.GetString("SourceWeb", this.LocalResourceFile), ((int)Constants.MediaSource.Internet).ToString()));

            _rblSource.SelectedValue = ((int)Constants.MediaSource.HardDisk).ToString();
        }

        void checkLimit()
        {
            VideoConfig _Settings = VideoConfig.LoadConfig(PortalId);

            // The panel shows only while the total is below the limit. With VideoLimit 3, two
            // profile entries plus one record give 3 and hide it. The count comes from a fresh
            // arrayVideos call, so the profile and the database are read again.
            _pnlUpload.Visible = arrayVideos().Count < _Settings.VideoLimit;

            //if control is inserted in profile and uploading is not allowed , we need to hide it
            if(ProfileControl && !_Settings.ProfileUpload)
            {
                _pnlUpload.Visible = false;
            }
        }

        private void checkCodecs()
        {
            string codecsPath = Page.ResolveUrl("~/DesktopModules/" + Utils._module_folder_name + "/Codecs/");
            codecsPath = Page.Server.MapPath(codecsPath);

            // If any of the four executables is missing from the module's Codecs folder, the file
            // input is hidden and the no-codecs label shown. The URL option stays usable.
            if (!File.Exists(codecsPath + "ffmpeg.0.4.9.exe") || !File.Exists(codecsPath + "ffmpeg.r7945.exe") || !File.Exists(codecsPath + "flvtool2.exe") || !File.Exists(codecsPath + "mencoder.exe"))
            {
                _fuVideo.Visible = false;
                _lblNoCodecs.Visible = true;
            }
        }
        #endregion
     
        #region Methods
        private void addVideo(string url, string title)
        {
            MediaInfo mi = new MediaInfo();
            mi.UserID = CurrentUser.UserID;
            // Source is read from the current radio selection, so this must be called while the
            // selection matches the branch that saved the video.
            mi.Source = int.Parse(_rblSource.SelectedValue);
            mi.Title = title;
            mi.Item = url;
            mi.Type = (int)Constants.MediaType.MyVideo;

            _medCtrl.AddMedia(mi);
        }
               

        private void updateProfPropValue(string newValue)
        {
            //we need to get the property name first 
            string profPropName = null;
            ListController objListController = new ListController();
            // The profile property is found by type: the one whose DataType equals the "MyVideo"
            // entry of the "DataType" list. If several match, the last one wins.
            ListEntryInfo _entryInfo = objListController.GetListEntryInfo("DataType", "MyVideo");

            ProfilePropertyDefinitionCollection miProfile = ProfileController.GetPropertyDefinitionsByPortal(PortalId);
            foreach (ProfilePropertyDefinition prop in miProfile)
            {
                if (prop.DataType == _entryInfo.EntryID)
                {
                    profPropName = prop.PropertyName;
                }
            }

            // Writes the whole new value and persists the user's profile at once.
            CurrentUser.Profile.SetProfileProperty(profPropName, newValue);
            ProfileController.UpdateUserProfile(CurrentUser);
        }

        private string getProfPropValue()
        {
            // A non-empty Value takes precedence. Otherwise the same type-based lookup as in
            // updateProfPropValue runs, using the user's own PortalID.
            if (string.IsNullOrEmpty(Value))
            {
                //we need to get the property name first 
                string profPropName = null;
                ListController objListController = new ListController();
                ListEntryInfo _entryInfo = objListController.GetListEntryInfo("DataType", "MyVideo");

                ProfilePropertyDefinitionCollection miProfile = ProfileController.GetPropertyDefinitionsByPortal(CurrentUser.PortalID);
                foreach (ProfilePropertyDefinition prop in miProfile)
                {
                    if (prop.DataType == _entryInfo.EntryID)
                    {
                        profPropName = prop.PropertyName;
                    }
                }

                return CurrentUser.Profile.GetPropertyValue(profPropName);
            }
            else
            {
                return Value;
            }

        }

        private string generatePlayerUrl(string propVal,int mediaID)
        {
            // There are three URL shapes. A database record gives "...Player.aspx?itemid=7". A
            // profile entry gives "...?user=<name>&item=" followed by text derived from propVal.
            // The result is always URL-encoded, and callers decode it.
            if (mediaID != -1)
            {
                return HttpUtility.UrlEncode(DotNetNuke.Common.Globals.ResolveUrl("~/DesktopModules/ZalneLix.UserMediaComponents/MyVideo/Player.aspx?itemid=" + mediaID));
            }
            string profileVideoUrl = DotNetNuke.Common.Globals.ResolveUrl("~/DesktopModules/ZalneLix.UserMediaComponents/MyVideo/Player.aspx?user=" + CurrentUser.Username + "&item=");
            // A value that already holds '|' is taken as the "path|title" form and appended
            // unchanged.
            if (propVal.Contains("|"))
            {
                profileVideoUrl += propVal;
            }
            else if (propVal.Contains("DesktopModules"))
            {
                string title = Utils.GetTitle(propVal);
                string url = Context.Server.UrlDecode(propVal);

                if (propVal.ToLower().Contains(".swf"))
                {
                    // For .swf paths, keeps the text after "<username>/" and drops everything from
                    // ".swf" on, so ".../MyVideo/bob/clip.swf" gives "clip", appended as
                    // "clip|<title>".
                    url = url.Substring(url.IndexOf(CurrentUser.Username) + CurrentUser.Username.Length + 1);
                    url = url.Replace(url.Substring(url.IndexOf(".swf")), "");

                    profileVideoUrl += url + '|' + title;
                }
                else
                {
                    // Other module URLs carry the video between "vidUrl=" and "&vidTit=", and that
                    // part becomes the item.
                    url = url.Substring(url.IndexOf("vidUrl=") + 7);
                    url = url.Remove(url.IndexOf("&vidTit="));

                    profileVideoUrl += url + '|' + title;
                }

            }
            return HttpUtility.UrlEncode(profileVideoUrl);


        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Generates javascript associated with this user videos
        /// </summary>
        /// <returns></returns>
        public string GetVideosCode()
        {
            // Builds one anchor per video that opens a radopen window named by ItemIndex, for
            // example VideoWindow0, and sets its title. The URL and title are escaped as
            // JavaScript strings, and the whole handler is then attribute-encoded.
            string players = string.Empty;
            ArrayList al = arrayVideos();
            foreach (MediaInfo mi in al)
            {
                string item = HttpContext.Current.Server.UrlDecode(mi.Item);
                string title = mi.MediaID!=-1?  mi.Title : Utils.GetTitle(item);
                string onclick = "var vidWindow" + mi.ItemIndex + " = window.radopen('" + HttpUtility.JavaScriptStringEncode(item) + "', 'VideoWindow" + mi.ItemIndex + "');" + "vidWindow" + mi.ItemIndex + ".SetTitle ('" + HttpUtility.JavaScriptStringEncode(title) + "');return false;";
                players += "<a href=\"#\" onclick=\"" + HttpUtility.HtmlAttributeEncode(onclick) + "\">" + HttpUtility.HtmlEncode(title) + " </a>";

            }
            return players;

        }
        #endregion
    }
}
