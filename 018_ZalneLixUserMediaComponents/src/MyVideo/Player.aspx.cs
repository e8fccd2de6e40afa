/*
 * Renders a video player page into a literal. The video is named either by an item "file|title"
 * pair plus a user name, or by the id of a saved media record. Each path resolves realPath and
 * sets two flags: isNetItem marks a linked video, which gets the external player, and isImporting
 * marks a local file that is not ready, which gets a conversion message. Any other request goes to
 * runLocalVideo, which builds the local player markup. Local files live under the portal home
 * directory in MyVideo/<username>/.
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using ZalneLix.UserMediaComponents;
using ZalneLix.UserMediaComponents.BLL;
using System.IO;
using System.Web;
using DotNetNuke.Entities.Users;
using ZalneLix.UserMediaComponents.Utilities;

namespace ZalneLix.UserMediaComponents.MyVideo
{
	public class Player : System.Web.UI.Page
	{
		protected Literal _litPlayer;
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!Page.IsPostBack)
			{
				// PortalSettings is read from the request items, so this page relies on the
				// platform having placed it there for this request.
				PortalSettings pst=(PortalSettings)HttpContext.Current.Items["PortalSettings"];
				bool isNetItem = false; //flag if it's from source = 0 (mine upload) or 1 (external upload based on a link)
				bool isImporting = false;
				string realPath = string.Empty;					

				if(Request.QueryString["item"]!=null && Request.QueryString["user"]!=null){	//show my video player
					// The item parameter is expected as "file|title"; both parts come from
					// splitting on '|' and are URL-decoded separately.
					string file_video = HttpUtility.UrlDecode(Request.QueryString["item"].Split('|')[0]);
					string file_title = HttpUtility.UrlDecode(Request.QueryString["item"].Split('|')[1]);					
					string username = HttpUtility.UrlDecode(Request.QueryString["user"]);

					realPath = Utils.CheckVideo(file_video,file_title);

                    if (realPath.ToLower().Contains("http://") == false)
					{
                        string path = pst.HomeDirectory + "MyVideo/" + username + "/" + file_video;
						
						// Resolving the .swf path against MyVideo/ rejects names that leave that
						// folder, for example a user value of "../x"; such requests get the
						// conversion message and no file is touched.
						if(!IsInsideFolder(path + ".swf", pst.HomeDirectory + "MyVideo/"))
						{
							isImporting=true;
						}
						else
						{
							if(File.Exists(MapPath(path + ".swf")))
							{
								// An upload still stored as .swf is renamed to .flv once, so later
								// requests find the .flv directly.
								System.IO.File.Move(MapPath(path + ".swf"), MapPath(path + ".flv"));
							}
							realPath = path + ".flv";						
							if(!System.IO.File.Exists(Server.MapPath(realPath)))
							{
								isImporting=true;
							}
						}
					}
					else
					{
						realPath = Utils.CheckVideo(file_video,file_title);
                        isNetItem = true;
					}
								
									
				}else if(Request.QueryString["itemid"]!=null){	//show a saved video in an external content					
					MediaController objController = new MediaController();
					UserController objUserController = new UserController();
									
					var objInfo = objController.GetMedia(int.Parse(Request.QueryString["itemid"]));
					UserInfo user = objUserController.GetUser(pst.PortalId,objInfo.UserID);	

					if(objInfo.Source == (int)Constants.MediaSource.HardDisk)
					{
                        // For saved records the Item value is used as the full file name, so no
                        // .swf or .flv suffix is added here.
                        var path = pst.HomeDirectory + "MyVideo/" + user.Username + "/" + objInfo.Item;
						realPath = path;
						if(!File.Exists(Server.MapPath(realPath)))
						{
							isImporting=true;
						}
					}
					else
					{
						realPath = Utils.CheckVideo(objInfo.Item, objInfo.Title);
						isNetItem = true;
					}
				}						                                
				// --- Run Player ---
				if(isNetItem)
				{
					runNetVideo(realPath);
				}
                else if (!isImporting)
				{
					runLocalVideo(realPath, pst);
				}
                else
				{
					_litPlayer.Text = "<center><tt><b>Conversion in progress. Try again later.</b></tt></center>";
				}
				// --- end RUN ---
			}
		}
	
	
        private bool IsInsideFolder(string virtualPath, string baseVirtualPath)
        {
            // A trailing separator is forced on the base so that a sibling such as MyVideoX does
            // not count as inside MyVideo; GetFullPath collapses any ".." segments before the
            // ordinal, case-insensitive prefix test.
            string basePath = Path.GetFullPath(MapPath(baseVirtualPath)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(MapPath(virtualPath));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        // run external player
        private void runNetVideo(string videoURL)
        {
            string content = "<script src=\"../tools/swfobject.js\" language=\"javascript\"></script>";
            content += "<div id=\"MyVideo\"><p class=Normal><center><tt><b>Your Flash Player is too old or we cannot detect it.<BR>";
            content += "<p class=Normal>To view this video properly, please install Flash Player 7.0 or above.";
            content += "<p class=SubHead><a href=http://www.adobe.com/go/getflash/ target=_blank>Click here to get the latest Flash Player!</a></b></tt></center></div>";
            content += "<script type=\"text/javascript\">";
            content = content + "var fObj = new FlashObject('" + videoURL;
            content += "', 'ZalneLix MyVideo', \"100%\", \"100%\", 7, \"\");";
            content += "fObj.write(\"MyVideo\");";
            content += "</script>";
            _litPlayer.Text = content;
        }
        // run local player
        private void runLocalVideo(string videoURL, PortalSettings pst)
        {
            var cnfg = VideoConfig.LoadConfig(pst.PortalId);            
            string content = "<script src=\"../tools/flowplayer-3.1.4.min.js\" language=\"javascript\"></script>";
            // The anchor's href is the video address the player script reads; its id "player" must
            // match the first argument of the player call below.
            content += "<a href=\"" + videoURL + "\" style=\"display:block;width:100%;height:95%\" id=\"player\"></a>";
            // AutoPlay is written as a script literal: True becomes "true".
            content += "<script>flowplayer(\"player\", \"../tools/flowplayer-3.1.5.swf\",{clip:{autoPlay: " + cnfg.AutoPlay.ToString().ToLower() + ", autoBuffering: true}});</script>";                                    
            _litPlayer.Text = content;
        }

	}
}
