/*
 * Lets one user upload, list, caption and delete their pictures. Each picture is stored in a
 * per-user folder named after the username, with a same-named copy in a Thumbnail subfolder. The
 * hosting module must set CurrentUser and ProfileControl before adding the control, because OnInit
 * already binds the list from that user's folder. Uploads are checked against the allowed
 * extensions and the portal's PixConfig limits, copied to a thumbnail and optionally resized. When
 * titles are allowed, a MediaController record keyed by user, picture type and file name holds the
 * caption. checkLimit hides the upload panel at the configured count, and GetPhotosCode builds
 * lightbox markup from the same folder listing.
 */
namespace ZalneLix.UserMediaComponents.MyPix
{
    using System;
    using System.IO;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using DotNetNuke;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Security;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Utilities;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using ZalneLix.UserMediaComponents.BLL;
    using System.Collections;
    using System.Security.AccessControl;
    using System.Security.Permissions;
    using System.Web.Hosting;

    using ZalneLix.UserMediaComponents.Utilities;

    using ZalneLix.MediaConverter;
    using ZalneLix.MediaConverter.Utilities;
    using System.Web;
    using DotNetNuke.Framework;


    public class ManageImages : PortalModuleBase
    {
        #region Controls

        protected DataList _dlImages;
        protected FileUpload _fuImage;
        protected LinkButton _lnkSaveImage;
        protected Panel _pnlUpload;
        protected CustomValidator _valExt;
        protected HtmlTableRow _trTitle;
        protected TextBox _txbPicTitle;
        protected LicensingControl _ctlLicensing;

        #endregion

        #region Properties

        /// <summary>
        /// Shared by the upload, bind and delete handlers to read and write caption records.
        /// </summary>
        private MediaController _medCtrl = new MediaController();
        public string Value { get; set; }
        /// <summary>
        /// Its Username names the folder used by every path built here, and its UserID keys the
        /// caption records.
        /// </summary>
        public UserInfo CurrentUser { get; set; }
        /// <summary>
        /// True when hosted inside the profile editor; checkLimit then also needs
        /// PixConfig.ProfileUpload before it shows the upload panel.
        /// </summary>
        public bool ProfileControl { get; set; }


        /// <summary>
        /// Returns this control's path with "/MyPix" removed, which gives the folder one level up
        /// from this control's own folder.
        /// </summary>
        public string ScriptPath()
        {
            
            return ControlPath.Replace("/MyPix", "");
            
        }

        protected bool UseHostDirectory { get; set; }

        /// <summary>
        /// Root for all users' picture folders: a shared host-level folder when UseHostDirectory is
        /// true, otherwise MyPix/ under the portal's home directory; every caller appends Username
        /// + "/".
        /// </summary>
        private string pixDirectory
        {
            get
            {
                if (UseHostDirectory)
                {
                    return "~/Portals/_default/UserFiles/";
                }
                else
                {
                    return PortalSettings.HomeDirectory + "MyPix/";
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Lists the current user's picture files as MediaInfo items that carry only the file name
        /// in Item. It creates the user's folder first, so a new user gets an empty list rather
        /// than an error. Files are listed only when the root folder also exists, and the Thumbnail
        /// subfolder is left out because GetFiles does not recurse. Each call reads the disk again.
        /// </summary>
        private ArrayList arrayImages()
        {
            ArrayList ids = new ArrayList();
            string dr = pixDirectory + CurrentUser.Username + "/";
            var dpath = HostingEnvironment.MapPath(dr);
            if (!Directory.Exists(dpath))
            {
                Directory.CreateDirectory(dpath);
            }

            if (dpath != null && Directory.Exists(HostingEnvironment.MapPath(pixDirectory)))
            {
                string[] files = Directory.GetFiles(HostingEnvironment.MapPath(dr));

                if (Directory.Exists(dpath))
                {
                    files = Directory.GetFiles(dpath);
                    for (int i = 0; i < files.Length; i++)
                    {
                        MediaInfo im = new MediaInfo
                                           {
                                               Item = Path.GetFileName(files[i])
                                           };
                        ids.Add(im);
                    }
                }
            }
            return ids;
        }

        #endregion

        #region Event Handlers


        /// <summary>
        /// Binding during Init fills the list from disk on every request, first visit or postback,
        /// before Load and the event handlers run; handlers that change files bind again so the
        /// list shows the result.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();

            //  Use this method to bind the repater for the first time
            //  You can bind again after a delete
            bindImages();
        }

        /// <summary>
        /// Attaches Load and the list and save-button handlers; called once from OnInit after base
        /// initialization.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            _dlImages.ItemCommand += new DataListCommandEventHandler(_dlImages_ItemCommand);
            _dlImages.ItemDataBound += new DataListItemEventHandler(_dlImages_ItemDataBound);
            _lnkSaveImage.Click +=new System.EventHandler(_lnkSaveImage_Click);

        }

        /// <summary>
        /// Performs the same upload steps as _lnkSaveImage_Click; see the comments there.
        /// </summary>
        protected void _lnkTest_Click(object sender, EventArgs e)
        {
            int maxScriptTime = Server.ScriptTimeout;
            Server.ScriptTimeout = 50000;
            if (_fuImage.PostedFile != null && !string.IsNullOrEmpty(_fuImage.PostedFile.FileName))
            {
                string ext = Path.GetExtension(_fuImage.PostedFile.FileName).ToLower();
                if (!Constants._ext_Picture.Contains(ext))
                {
                    _valExt.IsValid = false;
                    return;
                }

                PixConfig cnfg = PixConfig.LoadConfig(this.PortalId);

                string fileName = Path.GetFileNameWithoutExtension(_fuImage.PostedFile.FileName);
                string dpath = Page.Server.MapPath(pixDirectory + CurrentUser.Username + "/");

                Directory.CreateDirectory(dpath);
                string name = fileName + ".jpg";
                string srcFile = dpath + name;

                while (System.IO.File.Exists(srcFile))
                {
                    string end = fileName.Length >= 3 ? fileName.Substring(fileName.Length - 3) : fileName;
                    short num;
                    short.TryParse(end, out num);
                    num++;

                    if (num > 1 && fileName.EndsWith((num - 1).ToString("000")))
                    {
                        fileName = fileName.Replace((num - 1).ToString("000"), num.ToString("000"));
                    }
                    else
                    {
                        fileName = fileName + num.ToString("000");

                    }
                    name = fileName + ".jpg";
                    srcFile = dpath + name;
                }


                _fuImage.PostedFile.SaveAs(srcFile);
                if (cnfg.AllowTitles)
                {
                    MediaInfo media = new MediaInfo()
                    {
                        UserID = CurrentUser.UserID,
                        Title = _txbPicTitle.Text,
                        Item = name,
                        Type = (int)Constants.MediaType.MyPix
                    };

                    _medCtrl.AddMedia(media);
                }

                System.Drawing.Image img = System.Drawing.Image.FromFile(srcFile);
                if (img.Width > cnfg.PicWidth || img.Height > cnfg.PicHeight)
                {
                    System.Web.HttpContext.Current.Response.Write("<script language=javascript>alert('Image is too large!');</script>");

                    img.Dispose();

                    File.Delete(srcFile);
                }
                else
                {
                    img.Dispose();
                    // create thumb and resized
                    if (!Directory.Exists(dpath + "Thumbnail"))
                    {
                        Directory.CreateDirectory(dpath + "Thumbnail");
                    }

                    string thumbFile = dpath + "Thumbnail/" + name;

                    File.Copy(srcFile, thumbFile);
                    ZalneLix.MediaConverter.Utilities.Utils.ResizeImage(thumbFile, cnfg.TumbWidth, cnfg.TumbHeight, false);

                    if (cnfg.Resize)
                    {
                        ZalneLix.MediaConverter.Utilities.Utils.ResizeImage(srcFile, cnfg.ResizeWidth, cnfg.ResizeHeight, false);
                    }
                }
            }

            checkLimit();
            bindImages();
            Server.ScriptTimeout = maxScriptTime;
        }



        /// <summary>
        /// Registers the upload button for full postbacks, queues the lightbox start-up script,
        /// sets the panel and title row from the config, and binds the list on the first request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
                // A FileUpload posts its file only in a full postback, so the save button is
                // excluded from partial rendering when a ScriptManager is present.
                ScriptManager.GetCurrent(Page).RegisterPostBackControl(_lnkSaveImage);
                

            }

            // Calls the client function SetLigntBox once the page loads, on every request
            // including postbacks.
            Page.RegisterStartupScript("lightbox", "<script language='JavaScript'>SetLigntBox();</script>");

            checkLimit();
            _ctlLicensing.CheckLicensing();



            PixConfig cnfg = PixConfig.LoadConfig(this.PortalId);
           
            // The title row shows only when captions are allowed, matching the caption handling in
            // upload and binding.
            _trTitle.Visible = cnfg.AllowTitles;

            // OnInit has already bound the list on every request; this extra bind runs only on the
            // first one.
            if (!IsPostBack)
            {
                bindImages();
            }
            
        }

        /// <summary>
        /// Renders one picture: a caption label, a lightbox link to the full file that wraps its
        /// thumbnail, and a confirm prompt on the delete link. PixConfig is loaded again for each
        /// item.
        /// </summary>
        protected void _dlImages_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            MediaInfo Mi = (MediaInfo)e.Item.DataItem;

            // Header, footer and separator items carry no data item and are skipped.
            if (Mi == null)
                return;


            PixConfig cnfg = PixConfig.LoadConfig(this.PortalId);

            // set title
            string title = string.Empty;
            if (cnfg.AllowTitles)
            {
                Label _lblTitle = e.Item.FindControl("_lblTitle") as Label;
                _lblTitle.Visible = true;
                // Captions are looked up by user, picture type and file name; when no record
                // exists, the label shows the localized NoTitle text.
                MediaInfo media = _medCtrl.GetMediaByItem(CurrentUser.UserID, (int)Constants.MediaType.MyPix, Mi.Item);
                if (media != null)
                {
                    // HTML-encoded for the label; the raw title is kept for the link's title
                    // attribute, which is attribute-encoded below.
                    _lblTitle.Text = HttpUtility.HtmlEncode(media.Title);
                    title = media.Title;
                }
                else
                {
                    _lblTitle.Text = Localization.GetString("NoTitle", LocalResourceFile);
                }
            }

            // set image
            Literal _litImage = e.Item.FindControl("_litImage") as Literal;
            if (_litImage != null)
            {
                // All links share the rel group lightbox[roadtrip], so the lightbox can page
                // through all of the user's pictures.
                _litImage.Text = "<a href=\"" + ResolveUrl(pixDirectory + CurrentUser.Username + "/" + Mi.Item) +
                    "\" rel=\"lightbox[roadtrip]\" title=\"" + HttpUtility.HtmlAttributeEncode(title) +
                    "\"><img src=\"" + ResolveUrl(pixDirectory + CurrentUser.Username + "/Thumbnail/" + Mi.Item) + "\"></a>";
            }


            LinkButton _lnkDelete = e.Item.FindControl("_lnkDelete") as LinkButton;
            // Adds a client-side confirm to the delete link using the shared DeleteItem text.
            ClientAPI.AddButtonConfirm(_lnkDelete, Localization.GetString("DeleteItem"));

        }

        /// <summary>
        /// Deletes the picture named by the command argument: the file, its thumbnail and its
        /// caption record. It then rebinds and rechecks the limit, so the upload panel can
        /// reappear.
        /// </summary>
        protected void _dlImages_ItemCommand(object source, DataListCommandEventArgs e)
        {
            if (e.Item == null)
                return;


            // The command argument carries the file name from the list
            string dpath = Page.Server.MapPath(pixDirectory + CurrentUser.Username + "/");
            // Path.GetFileName keeps only the final name segment and drops any directory part
            // before it is joined to the user's folder; an empty result ends the handler.
            string name = Path.GetFileName(e.CommandArgument.ToString());
            if (string.IsNullOrEmpty(name))
                return;


            // Each delete is guarded by an existence check, so a missing file or thumbnail is
            // skipped rather than raising an error.
            if (File.Exists(dpath + name))
            {
                File.Delete(dpath + name);
            }
            if (File.Exists(dpath + "Thumbnail/" + name))
            {
                File.Delete(dpath + "Thumbnail/" + name);
            }

            MediaInfo image = _medCtrl.GetMediaByItem(CurrentUser.UserID, (int)Constants.MediaType.MyPix, name);
            if (image != null)
            {
                _medCtrl.DeleteMedia(image.MediaID);
            }

            bindImages();
            checkLimit();
        }

        /// <summary>
        /// Handles one upload. It validates the extension, picks a free file name, saves the file
        /// and records the caption. It then either rejects the file as too large or makes a
        /// thumbnail and optionally resizes the original, and finally refreshes the panel and list.
        /// </summary>
        protected void _lnkSaveImage_Click(object sender, EventArgs e)
        {
            int maxScriptTime = Server.ScriptTimeout;
            // Raises the request's script timeout for the save and image processing; the previous
            // value is put back at the end.
            Server.ScriptTimeout = 50000;
            // With no file chosen nothing is saved, but the limit check and rebinding still run.
            if (_fuImage.PostedFile != null && !string.IsNullOrEmpty(_fuImage.PostedFile.FileName))
            {
                // Compared lower-cased, so ".JPG" and ".jpg" are treated alike against the allowed
                // picture extensions.
                string ext = Path.GetExtension(_fuImage.PostedFile.FileName).ToLower();
                if (!Constants._ext_Picture.Contains(ext))
                {
                    _valExt.IsValid = false;
                    return;
                }

                PixConfig cnfg = PixConfig.LoadConfig(this.PortalId);

                string fileName = Path.GetFileNameWithoutExtension(_fuImage.PostedFile.FileName);
                string dpath = Page.Server.MapPath(pixDirectory + CurrentUser.Username + "/");

                Directory.CreateDirectory(dpath);
                // Every upload is stored under a .jpg name whatever its original extension.
                string name = fileName + ".jpg";
                string srcFile = dpath + name;

                // Finds a free name by adding a three-digit suffix. Example: if photo.jpg exists,
                // the last three characters "oto" don't parse, num becomes 1 and the name becomes
                // photo001. If that exists too, "001" parses to 1, num becomes 2 and the suffix is
                // replaced, giving photo002.
                while (System.IO.File.Exists(srcFile))
                {
                    string end = fileName.Length >= 3 ? fileName.Substring(fileName.Length - 3) : fileName;
                    short num;
                    short.TryParse(end, out num);
                    num++;

                    // True when the last three characters parsed as a number and the name ends in
                    // that number padded to three digits; the suffix is then swapped instead of
                    // appended, so names don't grow.
                    if (num > 1 && fileName.EndsWith((num - 1).ToString("000")))
                    {
                        fileName = fileName.Replace((num - 1).ToString("000"), num.ToString("000"));
                    }
                    else
                    {
                        fileName = fileName + num.ToString("000");

                    }
                    name = fileName + ".jpg";
                    srcFile = dpath + name;
                }



                // The caption record is written right after the save and keyed by the final file
                // name, the same name ItemDataBound and the delete handler look up.
                _fuImage.PostedFile.SaveAs(srcFile);
                if (cnfg.AllowTitles)
                {
                    MediaInfo media = new MediaInfo()
                    {
                        UserID = CurrentUser.UserID,
                        Title = _txbPicTitle.Text,
                        Item = name,
                        Type = (int)Constants.MediaType.MyPix
                    };

                    _medCtrl.AddMedia(media);
                }

                // The picture is rejected if either dimension exceeds PicWidth or PicHeight.
                // Example: with 800 by 600 limits, an 801 by 400 picture is deleted.
                System.Drawing.Image img = System.Drawing.Image.FromFile(srcFile);
                if (img.Width > cnfg.PicWidth || img.Height > cnfg.PicHeight)
                {
                    System.Web.HttpContext.Current.Response.Write("<script language=javascript>alert('Image is too large!');</script>");

                    // The loaded image keeps the file open, so it is disposed before the delete.
                    img.Dispose();

                    File.Delete(srcFile);
                }
                else
                {
                    // Disposed before copying and resizing so the file is no longer held open.
                    img.Dispose();
                    // create thumb and resized
                    if (!Directory.Exists(dpath + "Thumbnail"))
                    {
                        Directory.CreateDirectory(dpath + "Thumbnail");
                    }

                    string thumbFile = dpath + "Thumbnail/" + name;

                    // The thumbnail starts as a full copy and is shrunk in place to the thumbnail
                    // size; it shares the original's file name so the list and delete code can
                    // find it.
                    File.Copy(srcFile, thumbFile);
                    ZalneLix.MediaConverter.Utilities.Utils.ResizeImage(thumbFile, cnfg.TumbWidth, cnfg.TumbHeight, false);

                    if (cnfg.Resize)
                    {
                        // Only when Resize is on is the stored original reduced to the resize
                        // dimensions, after the thumbnail was taken from it.
                        ZalneLix.MediaConverter.Utilities.Utils.ResizeImage(srcFile, cnfg.ResizeWidth, cnfg.ResizeHeight, false);
                    }
                }
            }

            // Runs after the upload so the panel hides as soon as the count reaches the limit,
            // then rebinds so the new picture appears.
            checkLimit();
            bindImages();
            Server.ScriptTimeout = maxScriptTime;
        }

        /// <summary>
        /// Reloads the DataList from the folder listing; each item's Item is the file name that
        /// ItemDataBound and the delete command work with.
        /// </summary>
        private void bindImages()
        {
            ArrayList ar = arrayImages();
            _dlImages.DataSource = ar;
            _dlImages.DataBind();
        }

        public string GetPhotosCode(bool showOnlyFirst, bool showFullSize, bool smallIcon)
        {
            return GetPhotosCode(showOnlyFirst, showFullSize, smallIcon, 0, 0);
        }

        /// <summary>
        /// Builds anchor markup for all the user's pictures, each linking to the full file in the
        /// lightbox group. Images are thumbnails unless showFullSize is set. With showOnlyFirst,
        /// only the first anchor holds an img, and the rest are empty links that still join the
        /// group. Paths are used as built, without ResolveUrl, and the result is empty when the
        /// user has no pictures.
        /// </summary>
        public string GetPhotosCode(bool showOnlyFirst, bool showFullSize, bool smallIcon, int width, int height)
        {
            string res = string.Empty;

            ArrayList ids = arrayImages();

            bool showMedium = true;

            string size=string.Empty;
            if (!showFullSize)
            {
                size = "Thumbnail/";
            }
            

            string small = string.Empty;

            // Example: smallIcon with width 0 and height 50 gives "width='33' height='50' "; a
            // positive width replaces the 33.
            if (smallIcon)
            {
                small = "width='33' ";
                if (width > 0)
                {
                    small = "width='" + width + "' ";
                }
                if (height > 0)
                {
                    small = small + "height='" + height + "' ";
                }
            }

            foreach (MediaInfo photo in ids)
            {
                string img = string.Empty;
                if (showMedium)
                {
                    img = "<img src=\"" + pixDirectory + CurrentUser.Username + "/" + size + photo.Item + "\" " + small + " />";
                }

                res = res + "<a href=\"" + pixDirectory + CurrentUser.Username + "/" + photo.Item + "\" rel=\"lightbox[roadtrip]\">" + img + "</a>";

                if (showOnlyFirst)
                {
                    showMedium = false;
                }

            }

            return res;
        }

        /// <summary>
        /// Static, so pages can add the lightbox scripts and stylesheet from the module's
        /// Tools/lightbox folder without an instance; the scriptaculous query string loads only its
        /// effects and builder parts.
        /// </summary>
        public static string GetLightboxScript()
        {
            string path = DotNetNuke.Common.Globals.ResolveUrl("~/DesktopModules/" + Constants._const_ModuleFolderName + "/Tools/lightbox/");

            return "<script src=\"" + path + "js/prototype.js\" type=\"text/javascript\"></script>" +
                    "<script src=\"" + path + "js/scriptaculous.js?load=effects,builder\" type=\"text/javascript\"></script>" +
                    "<script src=\"" + path + "js/lightbox.js\" type=\"text/javascript\"></script>" +
                    "<link rel=\"stylesheet\" href=\"" + path + "css/lightbox.css\" type=\"text/css\" media=\"screen\" />";
        }

        /// <summary>
        /// Shows the upload panel only while the user has fewer pictures than PhotoLimit: with a
        /// limit of 10, 9 pictures show it and 10 hide it. In profile-editor use, ProfileUpload off
        /// hides it regardless. Listing the pictures also creates the user's folder if needed.
        /// </summary>
        private void checkLimit()
        {
            PixConfig cnfg = PixConfig.LoadConfig(this.PortalId);

            _pnlUpload.Visible = arrayImages().Count < cnfg.PhotoLimit;

            if (ProfileControl && !cnfg.ProfileUpload)
            {
                _pnlUpload.Visible = false;
            }
        }

        #endregion

    }
}
