/*
 * Plain data holders for a user import: ImportDataInfo groups the import id, package size, trial
 * flag and an encryption key with nested objects for user-handling options, the source file,
 * internal working data and the results. The nested objects are created along with their owner, so
 * callers can fill their fields directly.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using DotNetNuke.Entities.Profile;

namespace ZalneLix.UMS_Pro.Components.ImportExport
{
    public class ImportDataInfo
    {
        public string EncryptionKey;
        

        public int ImportId;
        public int PackageSize;
        public bool IsTrial;

        /// <summary>
        /// Each nested object is created with the instance, so these fields start out non-null.
        /// </summary>
        public ImportResultsInfo Results = new ImportResultsInfo();
        public UserLayerInfo UserLayerData = new UserLayerInfo();
        public FileInfo FileData = new FileInfo();
        internal ImportDetailsInfo ImportDetailsData = new ImportDetailsInfo();
        public FileInfo FileDataRecByRec = new FileInfo();
    }

    public class UserLayerInfo
    {
        public string PortalEmail;
        public Object AdditionalRolesXML;
        public ImportType TypeOfImport;
        public int PortalID;
        public string PortalName;        
        public Object ExpiryDate;
        public bool ImportExistsAsNew;
        public string SuffixForAddingExists;
        public bool Authorized;
        public bool SendNotification;
        public AutogeneratePasswordType AutogeneratePassword;
        public bool ImportExistsUpdateUserData;
        public bool ImportControlled;
        public bool ImportExistsUpdate_PasswordUpdate;
        public string EmailTemplate;
        public string MappingSchema;
        public string MappingType;
        public bool ReadFirstRow;
        public string SearchUsersToDeleteBy;
        public bool ImportNotEmptyProfileData;
        public bool EnableAuditTracking;

        /// <summary>
        /// Every field except MappingType keeps its type's default value.
        /// </summary>
        public UserLayerInfo()
        {
            MappingType = "LT";
        }
    }

    /// <summary>
    /// Internal working state for an import: XML payloads per entity, which kinds of entity to add,
    /// and the tables and list of added and existing users.
    /// </summary>
    internal class ImportDetailsInfo
    {
        internal Object UsersXML;
        internal Object RolesXML;
        internal Object UserRolesXML;
        internal Object ProfileXML;
        internal bool AddUsers;
        internal bool AddRoles;
        internal bool AddUserRoles;
        internal DataTable UsersAdded;
        internal ArrayList UsersExistsID;
        internal DataTable UsersAddedOneByOneInfo;
    }

    /// <summary>
    /// Inside this namespace the name FileInfo refers to this class, not System.IO.FileInfo; it
    /// only carries paths, a name and an optional open stream.
    /// </summary>
    public class FileInfo
    {
        public string FilePath;
        public string FileName;
        public string DirExport;
        public string DirExportExceptions;
        public Stream FileStream;
    }

    /// <summary>
    /// Counts and status flags filled in by an import; the numbers start at zero and the flags at
    /// false.
    /// </summary>
    public class ImportResultsInfo
    {
        public int UsersInBackup;
        public int RolesInBackup;
        public int UserRolesInBackup;

        public int UsersAdded;
        public int UsersExists;
        public int UsersImported;
        public int RolesAdded;
        public int UserRolesAdded;
        public long ExistsUsersBackupZipSize;
        public long UsersRecByRecSize;

        public string Error;
        public string Info;
        public ImportExportFormat ImpExpFormat;
        public bool IMPORT_OK;
        public bool NOTIFICATION_SENDED_OK;
        public string NOTIFICATION_SEND_ERROR;
        public bool EXPORT_EXISTS_USERS_OK;
        public string EXPORT_EXISTS_USERS_ERROR;
    }
}
