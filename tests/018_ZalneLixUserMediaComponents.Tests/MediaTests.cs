/*
 * Drives the user media modules over HTTP against one shared host site. The fixture starts the
 * site, copies MediaBehindLicence.aspx and adds Media profile properties; each test then posts
 * forms the way a browser does and checks the returned markup, the files under the admin media
 * folders and the records read through MediaController. Form field names are built from the
 * module's ctr ID and the manager's control path, while delete links and validator state are read
 * back from the rendered HTML with regular expressions. All tests share one database and web root,
 * so each removes the records, files and config files it made in a finally block; several assert
 * exact counts that leftover records would spoil.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using Microsoft.ApplicationBlocks.Data;
using Xunit;
using ZalneLix.Tests;
using ZalneLix.UserMediaComponents.BLL;
using ZalneLix.UserMediaComponents.Utilities;

namespace ZalneLix.UserMediaComponents.Tests
{
    /// <summary>
    /// Part 018's modules in the host, on the port its licence address names: the host's licence server refuses, so the
    /// media managers show the refusal, and the tests of what they guard begin behind it (MediaBehindLicence.aspx).
    /// The portal's admin has given the portal a profile property of each of the part's data types.
    /// </summary>
    public class MediaTests : IClassFixture<MediaTests.MediaSite>
    {
        /// <summary>
        /// xUnit builds this once for the whole class, so the constructor's profile rows are
        /// inserted only once and every test shares the same client, web root and database.
        /// </summary>
        public class MediaSite : HostSite
        {
            public readonly HttpClient Client;

            public MediaSite()
            {
                // The alias's port; the licence server that the part's AssemblyInfo names answers on the app.config's LicenseServerPort.
                Client = Serve(8080);
                File.Copy("MediaBehindLicence.aspx", Path.Combine(WebRoot, "MediaBehindLicence.aspx"), true);
                // Adds one Media-category profile property for portal 1 for each DataType list
                // entry whose value is MyVideo or MyPix. Each property is named by that value,
                // typed by its EntryID and ordered at 20 + EntryID; the profile editor test
                // depends on these rows.
                SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, CommandType.Text,
                    "INSERT INTO ProfilePropertyDefinition (PortalID, PropertyCategory, PropertyName, DataType, ViewOrder) " +
                    "SELECT 1, @category, Value, EntryID, 20 + EntryID FROM Lists WHERE ListName = @list AND Value IN (@video, @pix)", new SqlParameter("@category", "Media"),
                    new SqlParameter("@list", "DataType"), new SqlParameter("@video", "MyVideo"), new SqlParameter("@pix", "MyPix"));
            }

            /// <summary>
            /// Fails the test on any non-success status, with the response body as the message, so
            /// a server error page appears in the failure instead of as a later missing-string
            /// assertion.
            /// </summary>
            public string Get(string url)
            {
                HttpResponseMessage response = Client.GetAsync(url).Result;
                string body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, body);
                return body;
            }

            /// <summary>Posts the page back as a browser does, with a file in the file field where one is given.</summary>
            public string Post(string url, string page, string eventTarget, string fileField, string fileName, byte[] file, params string[] nameValues)
            {
                // Every field from the page's postback state and from the given name/value pairs
                // goes in as its own UTF-8 text part. A null fileField sends no file part at all.
                MultipartFormDataContent content = new MultipartFormDataContent();
                foreach (KeyValuePair<string, string> field in WebForm.PostBackFields(page, eventTarget, nameValues))
                {
                    content.Add(Part(field.Key, null, Encoding.UTF8.GetBytes(field.Value)));
                }
                if (fileField != null)
                {
                    content.Add(Part(fileField, fileName, file));
                }
                HttpResponseMessage response = Client.PostAsync(url, content).Result;
                string body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, body);
                return body;
            }

            /// <summary>A part of the form as a browser sends it.</summary>
            private static HttpContent Part(string name, string fileName, byte[] value)
            {
                ByteArrayContent part = new ByteArrayContent(value);
                part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                // The quotes are written into the value so the header reads name="..." as a
                // browser sends it. A file part also gets a filename and a binary content type.
                part.Headers.ContentDisposition.Name = "\"" + name + "\"";
                if (fileName != null)
                {
                    part.Headers.ContentDisposition.FileName = "\"" + fileName + "\"";
                    part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                }
                return part;
            }

            public string UserFolder(string media)
            {
                // Uploads for portal 1 land under Portals/1/<media>/admin, with picture thumbnails
                // in its Thumbnail subfolder.
                return Path.Combine(WebRoot, "Portals/1/" + media + "/admin");
            }
        }

        private readonly MediaSite _site;

        public MediaTests(MediaSite site)
        {
            _site = site;
        }

        private static ModuleInfo Module(string definition)
        {
            // Finds portal 1's module by its definition name; its ModuleID and TabID are used to
            // build field names and page addresses.
            return new ModuleController().GetModuleByDefinition(1, definition);
        }

        /// <summary>The module's view behind the licence refusal, and the name prefix of its media manager's fields.</summary>
        private static string Behind(string definition, string src, string manager, out string fields)
        {
            // Control names are "ctr" + ModuleID + "$" + the manager's path + "$". For example,
            // ModuleID 42 with ManageVideos makes the save button ctr42$ManageVideos$_lnkSave.
            fields = "ctr" + Module(definition).ModuleID + "$" + manager + "$";
            // Both values are escaped because definitions contain spaces, such as My Video, and
            // source paths contain slashes.
            return "MediaBehindLicence.aspx?def=" + Uri.EscapeDataString(definition) + "&src=" + Uri.EscapeDataString(src);
        }

        private static ArrayList Medias(int type)
        {
            return new MediaController().GetMedias(1, type);
        }

        private static void DeleteMedias(int type)
        {
            foreach (MediaInfo media in Medias(type))
            {
                new MediaController().DeleteMedia(media.MediaID);
            }
        }

        /// <summary>
        /// Only the first span whose id ends with the validator's name is looked at. The upload
        /// counts as refused when that opening tag carries no display:none; a page without the span
        /// counts as not refused.
        /// </summary>
        private static bool Refused(string page, string validator)
        {
            Match span = Regex.Match(page, "<span id=\"[^\"]*" + validator + "\"[^>]*>");
            return span.Success && !span.Value.Contains("display:none");
        }

        /// <summary>The delete link of the list item that shows the text.</summary>
        private static string DeleteOf(string page, string text)
        {
            // Searches from the first occurrence of the text onward, so the first delete postback
            // after it is taken as that item's, and the id between the encoded apostrophes is
            // returned as the event target. Text absent from the page makes IndexOf return -1, and
            // Substring then throws.
            return Regex.Match(page.Substring(page.IndexOf(text)), "__doPostBack\\(&#39;([^&]+_lnkDelete)&#39;").Groups[1].Value;
        }

        private static byte[] Picture(int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                // Saves a blank PNG of the given size; the managers are expected to store it as
                // .jpg.
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static Size SizeOf(string path)
        {
            // Image.FromFile keeps the file open until the image is disposed, so the using block
            // releases it before cleanup deletes the folder.
            using (Image image = Image.FromFile(path))
            {
                return image.Size;
            }
        }

        /// <summary>A two-second test video (AVI) made by this machine's ffmpeg.</summary>
        private static byte[] Video()
        {
            // A fresh random name on each call keeps repeated calls from writing to the same file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".avi");
            // Generates two seconds of test pattern at 320x240 and 15 frames a second, with a sine
            // tone. The -nostdin option keeps ffmpeg from waiting on input; if nothing is written,
            // ReadAllBytes below throws.
            ProcessStartInfo start = new ProcessStartInfo("ffmpeg", "-nostdin -v error -f lavfi -i testsrc=duration=2:size=320x240:rate=15 -f lavfi -i sine=duration=2 \"" + path + "\"");
            start.UseShellExecute = false;
            using (Process ffmpeg = Process.Start(start))
            {
                ffmpeg.WaitForExit();
            }
            byte[] video = File.ReadAllBytes(path);
            File.Delete(path);
            return video;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 250 ms for up to a minute and returns quietly on timeout, so the caller
            // must assert the condition again afterwards.
            DateTime giveUp = DateTime.Now.AddMinutes(1);
            while (!condition() && DateTime.Now < giveUp)
            {
                System.Threading.Thread.Sleep(250);
            }
        }

        [Fact]
        public void LicenceServerRefusesAndTheManagerShowsOnlyTheRegistration()
        {
            string url = "Default.aspx?tabid=" + Module("My Video").TabID;
            string view = _site.Get(url);
            // Before registration the view shows the registration table but neither the upload
            // panel nor the trial table.
            Assert.Contains("_ctlLicensing__tblReg", view);
            Assert.DoesNotContain("_pnlUpload", view);
            Assert.DoesNotContain("_ctlLicensing__tblTrial", view);

            // A key entered is asked of the licence server (over https), which refuses it: the page still shows the registration.
            string licensing = "ctr" + Module("My Video").ModuleID + "$ManageVideos$_ctlLicensing$";
            // The reply to this postback is not read. The fresh GET below shows that the
            // registration table stays and that the entered key is echoed back.
            _site.Client.PostAsync(url, new FormUrlEncodedContent(WebForm.PostBackFields(view, licensing + "_lnkRegister", licensing + "_txbLicenseKey", "NO-SUCH-KEY"))).Wait();
            view = _site.Get(url);
            Assert.Contains("_ctlLicensing__tblReg", view);
            Assert.Contains("NO-SUCH-KEY", view);
        }

        [Fact]
        public void VideoIsUploadedConvertedListedAndDeletedAndAnotherAddedByItsAddress()
        {
            string m;
            string url = Behind("My Video", "ZalneLix.UserMediaComponents/MyVideo/View.ascx", "ManageVideos", out m);
            string flv = Path.Combine(_site.UserFolder("MyVideo"), "my_clip.flv");
            try
            {
                string page = _site.Get(url);
                // The absence of the no-codecs label is taken as the converter being available,
                // which the video upload below needs.
                Assert.DoesNotContain("_lblNoCodecs", page);
                // With source 0, a .txt name fails the extension validator, so no record is added.
                page = _site.Post(url, page, m + "_lnkSave", m + "_fuVideo", "notes.txt", new byte[] { 1, 2, 3 }, m + "_rblSource", "0");
                Assert.True(Refused(page, "_valExt"));
                Assert.Empty(Medias((int)Constants.MediaType.MyVideo));

                page = _site.Post(url, page, m + "_lnkSave", m + "_fuVideo", "my clip.avi", Video(), m + "_rblSource", "0", m + "_txbVideoTitle", "Holiday");
                MediaInfo video = (MediaInfo)Assert.Single(Medias((int)Constants.MediaType.MyVideo));
                // The stored name already has the space replaced by an underscore and .avi
                // replaced by .flv.
                Assert.Equal("my_clip.flv", video.Item);
                Assert.Contains("MyVideo/Player.aspx?itemid=" + video.MediaID + "\">Holiday</a>", page);
                // Converted in the background by part 011; the upload goes once the video is there.
                string upload = Path.Combine(_site.UserFolder("MyVideo"), "my_clip.avi");
                WaitFor(delegate { return !File.Exists(upload); });
                Assert.False(File.Exists(upload));
                Assert.True(new FileInfo(flv).Length > 0);

                // Posting with the radio item's own name as the event target switches the source
                // to 1, so the next post can fill and save the address field.
                page = _site.Post(url, page, m + "_rblSource$1", null, null, null, m + "_rblSource", "1");
                page = _site.Post(url, page, m + "_lnkSave", null, null, null, m + "_rblSource", "1", m + "_txbUrl", "http://www.youtube.com/watch?v=abc123", m + "_txbVideoTitle", "Tube");
                Assert.Equal(2, Medias((int)Constants.MediaType.MyVideo).Count);
                // The address record is read at index 1, after the uploaded one, so GetMedias is
                // expected to list records in the order they were added.
                MediaInfo byAddress = (MediaInfo)Medias((int)Constants.MediaType.MyVideo)[1];
                Assert.Equal((int)Constants.MediaSource.Internet, byAddress.Source);
                Assert.Equal("http://www.youtube.com/watch?v=abc123", byAddress.Item);

                // Deleting the uploaded video also removes its converted file and leaves only the
                // address record.
                page = _site.Post(url, page, DeleteOf(page, ">Holiday</a>"), null, null, null);
                Assert.False(File.Exists(flv));
                Assert.Equal(byAddress.MediaID, ((MediaInfo)Assert.Single(Medias((int)Constants.MediaType.MyVideo))).MediaID);
                Assert.DoesNotContain(">Holiday</a>", page);
            }
            finally
            {
                // Runs even after a failed assertion, so later tests that expect no video records
                // start empty.
                DeleteMedias((int)Constants.MediaType.MyVideo);
                File.Delete(flv);
            }
        }

        [Fact]
        public void PlayerWaitsForTheConversionThenPlaysTheVideoAndPlaysAddressesInFlash()
        {
            MediaController media = new MediaController();
            // The records are added directly, without an upload, so the player can be checked both
            // before and after the converted file exists.
            int local = media.AddMedia(new MediaInfo { UserID = 1, Source = 0, Type = (int)Constants.MediaType.MyVideo, Title = "Clip", Item = "player_clip.flv" });
            int web = media.AddMedia(new MediaInfo { UserID = 1, Source = 1, Type = (int)Constants.MediaType.MyVideo, Title = "Tube", Item = "http://www.youtube.com/watch?v=xyz789" });
            string flv = Path.Combine(_site.UserFolder("MyVideo"), "player_clip.flv");
            try
            {
                string player = "DesktopModules/ZalneLix.UserMediaComponents/MyVideo/Player.aspx?itemid=";
                Assert.Contains("Conversion in progress", _site.Get(player + local));

                Directory.CreateDirectory(Path.GetDirectoryName(flv));
                // Any non-empty file under the expected name is enough for the player to stop
                // showing the conversion notice and link the file.
                File.WriteAllBytes(flv, new byte[] { 70, 76, 86 });
                string page = _site.Get(player + local);
                Assert.Contains("<a href=\"/Portals/1/MyVideo/admin/player_clip.flv\"", page);
                Assert.Contains("flowplayer(\"player\"", page);

                // For an address record, the expected markup moves the v parameter, xyz789, into
                // the embed path of the Flash object.
                Assert.Contains("new FlashObject('http://www.youtube.com/v/xyz789'", _site.Get(player + web));
            }
            finally
            {
                media.DeleteMedia(local);
                media.DeleteMedia(web);
                File.Delete(flv);
            }
        }

        private static object SavePixSettings()
        {
            // Sets a limit of two pictures, 80 by 80 thumbnails, resizing to 400 by 300, and
            // titles allowed. The settings are saved for portal 1 to the config file that the
            // picture tests delete afterwards.
            PixConfig settings = new PixConfig();
            settings.PhotoLimit = 2;
            settings.TumbWidth = 80;
            settings.TumbHeight = 80;
            settings.Resize = true;
            settings.ResizeWidth = 400;
            settings.ResizeHeight = 300;
            settings.AllowTitles = true;
            settings.SaveConfig(1);
            return null;
        }

        [Fact]
        public void PictureIsUploadedWithThumbnailResizedAndTitledUpToTheLimitAndDeleted()
        {
            string m;
            string url = Behind("My Pix", "ZalneLix.UserMediaComponents/MyPix/ViewMyPix.ascx", "ManageImages", out m);
            string folder = _site.UserFolder("MyPix");
            // The settings are saved inside the web app, where the manager reads them on its next
            // request.
            _site.RunInWebApp(SavePixSettings);
            try
            {
                string page = _site.Get(url);
                page = _site.Post(url, page, m + "_lnkSaveImage", m + "_fuImage", "card.png", Picture(800, 600), m + "_txbPicTitle", "Test card");
                // 800x600 shrinks to exactly 400x300. The thumbnail keeps the ratio within 80 by
                // 80, so width 80 gives height 600 × 80 / 800 = 60.
                Assert.Equal(new Size(400, 300), SizeOf(Path.Combine(folder, "card.jpg")));
                Assert.Equal(new Size(80, 60), SizeOf(Path.Combine(folder, "Thumbnail/card.jpg")));
                Assert.Contains("<a href=\"/Portals/1/MyPix/admin/card.jpg\" rel=\"lightbox[roadtrip]\" title=\"Test card\"><img src=\"/Portals/1/MyPix/admin/Thumbnail/card.jpg\"></a>", page);
                Assert.Equal("Test card", ((MediaInfo)Assert.Single(Medias((int)Constants.MediaType.MyPix))).Title);

                // The same name again is numbered; the second picture reaches the limit of two.
                page = _site.Post(url, page, m + "_lnkSaveImage", m + "_fuImage", "card.png", Picture(200, 100), m + "_txbPicTitle", "");
                Assert.True(File.Exists(Path.Combine(folder, "card001.jpg")));
                Assert.DoesNotContain("_pnlUpload", page);

                // Deleting card.jpg also removes its thumbnail and leaves card001.jpg as the only
                // record. That drops the count below the limit, so the upload panel returns.
                page = _site.Post(url, page, DeleteOf(page, "admin/card.jpg\""), null, null, null);
                Assert.False(File.Exists(Path.Combine(folder, "card.jpg")));
                Assert.False(File.Exists(Path.Combine(folder, "Thumbnail/card.jpg")));
                Assert.Equal("card001.jpg", ((MediaInfo)Assert.Single(Medias((int)Constants.MediaType.MyPix))).Item);
                Assert.Contains("_pnlUpload", page);
            }
            finally
            {
                DeleteMedias((int)Constants.MediaType.MyPix);
                // Removes pictures and thumbnails together, and deletes the settings file so no
                // later test inherits these settings.
                Directory.Delete(folder, true);
                File.Delete(Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.UserMediaComponents/Config/MyPix1.xml"));
            }
        }

        [Fact]
        public void PictureNamedByANumberIsNumberedAgainAndItsTitleKeptWhole()
        {
            string m;
            string url = Behind("My Pix", "ZalneLix.UserMediaComponents/MyPix/ViewMyPix.ascx", "ManageImages", out m);
            string folder = _site.UserFolder("MyPix");
            _site.RunInWebApp(SavePixSettings);
            try
            {
                string page = _site.Get(url);
                page = _site.Post(url, page, m + "_lnkSaveImage", m + "_fuImage", "7.png", Picture(200, 100), m + "_txbPicTitle", "Say \"cheese\"");
                // The title's quotes come back encoded inside the title attribute, so the whole
                // title survives.
                Assert.Contains("title=\"Say &quot;cheese&quot;\"", page);

                page = _site.Post(url, page, m + "_lnkSaveImage", m + "_fuImage", "7.png", Picture(200, 100), m + "_txbPicTitle", "");
                // Only counts are checked: a second distinct .jpg and a second record, with 7.jpg
                // kept, whatever number the new name gets.
                Assert.Equal(2, Directory.GetFiles(folder, "*.jpg").Length);
                Assert.True(File.Exists(Path.Combine(folder, "7.jpg")));
                Assert.Equal(2, Medias((int)Constants.MediaType.MyPix).Count);
            }
            finally
            {
                DeleteMedias((int)Constants.MediaType.MyPix);
                Directory.Delete(folder, true);
                File.Delete(Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.UserMediaComponents/Config/MyPix1.xml"));
            }
        }

        [Fact]
        public void ProfileEditorLoadsTheMediaManagersAsEditorsOfTheirPropertiesAndTheyUpload()
        {
            string m;
            // The picture manager sits inside the profile editor, under the MyPix property the
            // fixture added; the video manager's file field shows the same nesting.
            string url = Behind("User Profile", "Admin/Security/Profile.ascx", "ProfileProperties$MyPix$ManageImages", out m);
            string folder = _site.UserFolder("MyPix");
            try
            {
                string page = _site.Get(url);
                Assert.Contains("ProfileProperties$MyVideo$ManageVideos$_fuVideo", page);
                // No title is posted and no settings are saved here, so the upload runs under
                // whatever MyPix settings are present.
                page = _site.Post(url, page, m + "_lnkSaveImage", m + "_fuImage", "face.png", Picture(300, 300));
                Assert.True(File.Exists(Path.Combine(folder, "face.jpg")));
                Assert.Contains("/Portals/1/MyPix/admin/Thumbnail/face.jpg", page);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SettingsAreSavedToTheirFilesAndVideoSettingsEditWebConfig()
        {
            string webConfig = Path.Combine(_site.WebRoot, "web.config");
            string config = Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.UserMediaComponents/Config/");
            string original = File.ReadAllText(webConfig);
            ModuleInfo video = Module("My Video");
            ModuleInfo pix = Module("My Pix");
            try
            {
                // ctl=Edit opens the module's settings control on its tab; c is the prefix of that
                // control's field names.
                string url = "Default.aspx?tabid=" + video.TabID + "&mid=" + video.ModuleID + "&ctl=Edit";
                string c = "ctr" + video.ModuleID + "$";
                string page = _site.Get(url);
                Assert.Contains("value=\"8\"", page);
                // A null value stands for an unticked box, so AutoPlay is expected to be saved as
                // false; ticking advanced upload is expected to add the upload module and handler
                // to web.config.
                _site.Post(url, page, c + "cmdUpdate", null, null, null, c + "txtWindowWidth", "480", c + "txtWindowHeight", "360", c + "txtVideoLimit", "5",
                    c + "ddVideoQuality", "High", c + "_chkAutoplay", null, c + "_chkAdvancedUpload", "on", c + "txbUploadLimit", "20");
                XmlDocument saved = new XmlDocument();
                saved.Load(config + "MyVideo1.xml");
                Assert.Equal("480", saved.SelectSingleNode("/Config/WindowWidth").InnerText);
                Assert.Equal("5", saved.SelectSingleNode("/Config/VideoLimit").InnerText);
                Assert.Equal("High", saved.SelectSingleNode("/Config/VideoQuality").InnerText);
                Assert.Equal("false", saved.SelectSingleNode("/Config/AutoPlay").InnerText);
                XmlDocument web = new XmlDocument();
                web.Load(webConfig);
                Assert.NotNull(web.SelectSingleNode("//system.web/httpModules/add[@type='ZalneLix.UMC.Telerik.Web.UI.RadUploadHttpModule']"));
                Assert.NotNull(web.SelectSingleNode("//system.web/httpHandlers/add[@path='Telerik.RadUploadProgressHandler.ashx']"));
                // maxRequestLength is counted in kilobytes, so the upload limit of 20 becomes 20 ×
                // 1024 = 20480.
                Assert.Equal("20480", ((XmlElement)web.SelectSingleNode("//system.web/httpRuntime")).GetAttribute("maxRequestLength"));

                page = _site.Get(url);
                Assert.Contains("value=\"20\"", page);
                // Unticking advanced upload is expected to remove the module and handler again.
                _site.Post(url, page, c + "cmdUpdate", null, null, null, c + "_chkAdvancedUpload", null);
                web.Load(webConfig);
                Assert.Null(web.SelectSingleNode("//system.web/httpModules/add[@type='ZalneLix.UMC.Telerik.Web.UI.RadUploadHttpModule']"));
                Assert.Null(web.SelectSingleNode("//system.web/httpHandlers/add[@path='Telerik.RadUploadProgressHandler.ashx']"));

                url = "Default.aspx?tabid=" + pix.TabID + "&mid=" + pix.ModuleID + "&ctl=Edit";
                c = "ctr" + pix.ModuleID + "$";
                page = _site.Get(url);
                // PicWidth is not posted, yet 1024 is expected in the saved file; resize is turned
                // off by posting its box as null.
                _site.Post(url, page, c + "_cmdUpdate", null, null, null, c + "_txtTumbWidth", "64", c + "_chkAllowTitles", "on", c + "_chResize", null);
                saved.Load(config + "MyPix1.xml");
                Assert.Equal("64", saved.SelectSingleNode("/Config/TumbWidth").InnerText);
                Assert.Equal("true", saved.SelectSingleNode("/Config/AllowTitles").InnerText);
                Assert.Equal("false", saved.SelectSingleNode("/Config/Resize").InnerText);
                Assert.Equal("1024", saved.SelectSingleNode("/Config/PicWidth").InnerText);
            }
            finally
            {
                // Writes back the web.config text read before the test, undoing the module,
                // handler and request-length changes even after a failure.
                File.WriteAllText(webConfig, original);
                File.Delete(config + "MyVideo1.xml");
                File.Delete(config + "MyPix1.xml");
            }
        }

        [Fact]
        public void AudioIsUploadedListedAndDeletedAndOtherFilesAreRefused()
        {
            string m;
            string url = Behind("My Audio", "ZalneLix.UserMediaComponents/MyAudio/ViewMyAudio.ascx", "ManageAudios", out m);
            string mp3 = Path.Combine(_site.UserFolder("MyAudio"), "a_tone.mp3");
            try
            {
                string page = _site.Get(url);
                // The space in "a tone.mp3" is stored as an underscore, both on disk and in the
                // record's Item.
                page = _site.Post(url, page, m + "_lnkSave", m + "_fuAudio", "a tone.mp3", new byte[] { 73, 68, 51 }, m + "_txbAudioTitle", "Tone");
                Assert.True(File.Exists(mp3));
                MediaInfo audio = (MediaInfo)Assert.Single(Medias((int)Constants.MediaType.MyAudio));
                Assert.Equal("a_tone.mp3", audio.Item);
                Assert.Contains("href=\"/Portals/1/MyAudio/admin/a_tone.mp3\">Tone</a>", page);

                // The extension validator refuses the .txt file, and the record count stays at
                // one.
                page = _site.Post(url, page, m + "_lnkSave", m + "_fuAudio", "notes.txt", new byte[] { 1 }, m + "_txbAudioTitle", "Notes");
                Assert.True(Refused(page, "_valExt"));
                Assert.Single(Medias((int)Constants.MediaType.MyAudio));

                // Deleting through the list's link removes both the file and the record.
                page = _site.Post(url, page, DeleteOf(page, ">Tone</a>"), null, null, null);
                Assert.False(File.Exists(mp3));
                Assert.Empty(Medias((int)Constants.MediaType.MyAudio));
                Assert.DoesNotContain(">Tone</a>", page);
            }
            finally
            {
                // Runs even after a failed assertion, so later tests that expect no audio records
                // start empty.
                DeleteMedias((int)Constants.MediaType.MyAudio);
                File.Delete(mp3);
            }
        }
    }
}
