// Stand-in for DNN's file manager: the portal files of the Files table.
using System.Collections;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Services.FileSystem
{
    public interface IFileInfo
    {
        int FileId { get; }
        int PortalId { get; }
        string FileName { get; }
        string Folder { get; }
    }

    public class FileInfo : IFileInfo
    {
        public int FileId { get; set; }
        public int PortalId { get; set; }
        public string FileName { get; set; }
        public string Folder { get; set; }
    }

    public class FileManager
    {
        public IFileInfo GetFile(int fileID)
        {
            ArrayList files = CBO.FillCollection(HostData.Query("SELECT f.* FROM {databaseOwner}{objectQualifier}Files f WHERE f.FileId = @p0", fileID).CreateDataReader(), typeof(FileInfo));
            return files.Count == 0 ? null : (IFileInfo)files[0];
        }
    }
}
