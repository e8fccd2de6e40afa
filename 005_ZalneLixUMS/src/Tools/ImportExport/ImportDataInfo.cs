using System;
using System.IO;

namespace ZalneLix.UMS.Tools.ImportExport
{
    /// <summary>
    /// Settings of one user import run, filled by the import screens and the scheduled import and read by ImportDB.
    /// </summary>
    public class ImportDataInfo
    {
        public int ImportId;
        public int PackageSize;
        public bool IsTrial;

        public ImportResultsInfo Results = new ImportResultsInfo();
        public UserLayerInfo UserLayerData = new UserLayerInfo();
        public FileInfo FileData = new FileInfo();
    }

    public class UserLayerInfo
    {
        public string PortalEmail;
        public Object AdditionalRolesXML;
        public ImportType TypeOfImport;
        public int PortalID;
        public string PortalName;
        public Object ExpirtyDate;
        public bool ImportExistsAsNew;
        public string SuffixForAddingExists;
        public bool Authorized;
        public bool SendNotification;
        public AutogeneratePasswordType AutogeneratePassword;
        public bool ImportExistsUpdateUserData;
        public bool ImportControlled;
        public bool ImportExistsUpdate_PasswordUpdate;
        public string MappingSchema;
        public string MappingType = "LT";
        public bool ReadFirstRow;
        public bool ImportNotEmptyProfileData;
        public bool EnableAuditTracking;
    }

    /// <summary>
    /// The import file: its path or name, the posted stream, and the export folders.
    /// </summary>
    public class FileInfo
    {
        public string FilePath;
        public string FileName;
        public string DirExport;
        public string DirExportExceptions;
        public Stream FileStream;
    }

    public class ImportResultsInfo
    {
        public int UsersAdded;
        public int UsersUpdated;
        public int UsersRejected;
        public int RolesAdded;
        public int UserRolesAdded;
    }
}
