// Stand-in for DNN's folder manager: a portal's folders, as folders under the portal's home directory (no Folders table:
// the parts only ask for a folder's physical path, making it where missing).
using System.IO;
using System.Web.Hosting;
using DotNetNuke.ComponentModel;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Services.FileSystem
{
    public interface IFolderInfo
    {
        int PortalID { get; }
        string FolderPath { get; }
        string PhysicalPath { get; }
    }

    public class FolderInfo : IFolderInfo
    {
        public int PortalID { get; set; }
        public string FolderPath { get; set; }
        public string PhysicalPath { get; set; }
    }

    public interface IFolderManager
    {
        bool FolderExists(int portalId, string folderPath);

        IFolderInfo GetFolder(int portalId, string folderPath);

        IFolderInfo AddFolder(int portalId, string folderPath);
    }

    public class FolderManager : ComponentBase<IFolderManager, FolderManager>, IFolderManager
    {
        public bool FolderExists(int portalId, string folderPath)
        {
            return Directory.Exists(PhysicalPath(portalId, folderPath));
        }

        public IFolderInfo GetFolder(int portalId, string folderPath)
        {
            if (!FolderExists(portalId, folderPath))
            {
                return null;
            }
            FolderInfo folder = new FolderInfo();
            folder.PortalID = portalId;
            folder.FolderPath = folderPath.TrimEnd('/') + "/";
            folder.PhysicalPath = PhysicalPath(portalId, folderPath);
            return folder;
        }

        public IFolderInfo AddFolder(int portalId, string folderPath)
        {
            Directory.CreateDirectory(PhysicalPath(portalId, folderPath));
            return GetFolder(portalId, folderPath);
        }

        /// <summary>The folder's physical path as DNN writes it: the site's folder, then the portal's and the folder's path with backslashes (Mono maps them).</summary>
        private static string PhysicalPath(int portalId, string folderPath)
        {
            PortalInfo portal = new PortalController().GetPortal(portalId);
            return HostingEnvironment.MapPath("~/").TrimEnd('/') + "\\" + (portal.HomeDirectory.Trim('/') + "/" + folderPath.Trim('/')).Replace('/', '\\') + "\\";
        }
    }
}
