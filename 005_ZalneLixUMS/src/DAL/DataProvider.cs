/*
 * Defines the abstract data-access surface for the UMS module and hands out one shared
 * implementation of it. The static constructor asks DotNetNuke's Reflection.CreateObject for the
 * provider configured under "data" with the "ZalneLix.UMS.DAL" namespace and keeps the result in a
 * static readonly field. Instance() returns that object, so every controller works through the
 * same provider. Callers pass plain values positionally and get back ints, IDataReaders they must
 * close themselves, or DataTables. Import and delete work is split into packages: a void Create
 * call takes an import id and a package size, and separate calls read rows back by package id.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using DotNetNuke.Framework;
using DotNetNuke.Entities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.UI.Skins;
using System.Data.SqlTypes;


namespace ZalneLix.UMS.DAL
{
    /// <summary>
    /// Abstract, so the only instance comes from the reflection call. Every concrete provider must
    /// override each abstract member below, so adding one here breaks any provider that does not
    /// implement it.
    /// </summary>
    public abstract class DataProvider
    {
        #region Private Fields

        /// <summary>
        /// Assigned only in the static constructor and read-only afterwards, so it holds one object
        /// for the lifetime of the AppDomain and can be read without locking.
        /// </summary>
        private static readonly DataProvider _objProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// The CLR runs this once, before DataProvider is first used. If CreateObject throws, the
        /// type stays uninitialised, every later access throws TypeInitializationException, and
        /// there is no second attempt.
        /// </summary>
        static DataProvider()
        {
            // If the configured type does not derive from DataProvider, the cast throws
            // InvalidCastException, which surfaces through the type initializer.
            _objProvider = ((DataProvider)(DotNetNuke.Framework.Reflection.CreateObject("data", "ZalneLix.UMS.DAL", "")));
        }

        /// <summary>
        /// Protected, so only subclasses can construct an instance; callers use Instance() instead.
        /// </summary>
        protected DataProvider()
        {
        }

        /// <summary>
        /// Returns the stored reference without checks and without lazy creation. It is the same
        /// object on every call, so any state a concrete provider keeps is shared by all callers
        /// and threads.
        /// </summary>
        public static DataProvider Instance()
        {
            return _objProvider;
        }

        #endregion

        #region Properties

        public abstract SqlCommand Command();
        /// <summary>
        /// Returns the SqlClient type, while GetConnection below returns the IDbConnection
        /// interface.
        /// </summary>
        public abstract SqlCommand GetCommand(string procedureName);
        public abstract IDbConnection GetConnection();
        public abstract void UpdateRoleName(int roleID, string roleName);
        public abstract void AddUserToPortal(int userID, int portalID);
        public abstract void DeleteUserFromPortal(int userID, int portalID);
        public abstract void UpdateExpireDate(int userRoleID, DateTime newDate);
        /// <summary>
        /// recordcount is passed by ref, so the caller must assign it before the call and then
        /// reads whatever the implementation writes back. The result is a non-generic ArrayList, so
        /// its elements need casting. Arguments are positional, so the three search groups and
        /// three order fields must keep this exact order.
        /// </summary>
        public abstract ArrayList SearchUsers(int portalId, string search1name, string search1value, int search1profile, string search1operator, string search2name, string search2value, int search2profile, string search2operator, string search3name, string search3value, int search3profile, string search3operator, string mainoperator, int page, int size, string order1, string order2, string order3, string direction, ref int recordcount, string includeRoles, string excudeRoles);
        public abstract void RenameUser(int PortalId, int UserId, string NewUsername);
        public abstract DateTime GetLastModifiedDate(int userId);
        

        #endregion
    
        #region public abstract Methods


        //Imports

        public abstract void ZalneLix_UMS_ImportPackagesUpdate(int PackageId, int importId, int Status, DateTime ImportDate);
        public abstract int ZalneLix_UMS_ImportProfilesAdd(int PropertyDefinitionID, int ModuleDefID, bool Deleted, int DataType, string DefaultValue, string PropertyCategory, string PropertyName, int Length, bool Required, string ValidationExpression, int ViewOrder, bool Visible, int ImportId, string Visibility);
        public abstract int ZalneLix_UMS_ImportRolesAdd(int PackageId, int RoleId, int PortalId, string RoleName, string Description, float ServiceFee, string BillingFrequency, int TrialPeriod, string TrialFrequency, int BillingPeriod, float TrialFee, bool IsPublic, bool AutoAssignment, int ImportId);
        /// <summary>
        /// Twenty-five positional parameters, many of them bool. Swapping two of the bools still
        /// compiles, so callers and implementations must keep exactly this order.
        /// </summary>
        public abstract int ZalneLix_UMS_ImportsAdd(string FileName, DateTime UploadedDate, int UploadedBy, int PortalId, int ImportMode, string HandlingDuplicates, string ImportWithSuffix, bool SendNotification, bool Authorized, bool GeneratePasswords, int GeneratePasswordsType, bool ImportExistsUpdateUserData, bool ImportExistsUpdate_PasswordUpdate, bool AddRoles, bool AddUserRoles, string emailTemplate, bool importConrolled, string mappingSchema, string connectionString, string sqlString, string lDAPParameters, string AdditionalRolesXML, string MappingType, bool ImportNotEmptyProfileData, bool EnableAuditTracking);
        /// <summary>
        /// Takes a different set from ImportsAdd. It adds readFirstRow but has no
        /// ImportExistsUpdateUserData, ImportExistsUpdate_PasswordUpdate, importConrolled,
        /// connectionString, sqlString or lDAPParameters, so those values can only be supplied when
        /// the import is created.
        /// </summary>
        public abstract void ZalneLix_UMS_ImportsUpdate(int ImportId, string FileName, DateTime UploadedDate, int UploadedBy, int PortalId, int ImportMode, string HandlingDuplicates, string ImportWithSuffix, bool SendNotification, bool Authorized, bool GeneratePasswords, int GeneratePasswordsType, bool AddRoles, bool AddUserRoles, string emailTemplate, string mappingSchema, bool readFirstRow, string AdditionalRolesXML, string MappingType, bool ImportNotEmptyProfileData, bool EnableAuditTracking);
        public abstract void ZalneLix_UMS_ImportsDelete(int ImportId);
        public abstract IDataReader ZalneLix_UMS_ImportsGet(int ImportId);
        public abstract int ZalneLix_UMS_ImportUserRolesAdd(int UserRoleId, int UserId, int roleId, DateTime ExpiryDate, DateTime EffectiveDate, bool IsTrialUsed, int ImportId, string roleName, string userName);
        /// <summary>
        /// The import-user controller's Add passes its info object's fields in this order.
        /// IsImported and IsUserExists are both bool, so swapping them compiles without any error.
        /// </summary>
        public abstract int ZalneLix_UMS_ImportUsersAdd(int UserId, string UserName, string UserData, bool IsImported, string CreateStatusLog, int ImportId, bool IsUserExists, string UserImportInfo);
        /// <summary>
        /// Identifies the row by ImportUserId alone; it is the counterpart of the controller's
        /// Update.
        /// </summary>
        public abstract void ZalneLix_UMS_ImportUsersUpdate(int ImportUserId, bool IsImported, string CreateStatusLog, bool IsUserExists, string UserImportInfo);
        /// <summary>
        /// The import-user controller's GetItem closes this reader in a finally block, and any
        /// other caller takes on the same duty.
        /// </summary>
        public abstract IDataReader ZalneLix_UMS_ImportUsersGet(int ImportUserId);

        public abstract void ZalneLix_UMS_DeleteUsersAddByEmail(string email, int ImportId,string delType);
        /// <summary>
        /// Returns nothing. The packages it creates are read back through
        /// ZalneLix_UMS_DeleteUsersGet_ByPackageId, which takes a PackageId rather than the
        /// ImportId.
        /// </summary>
        public abstract void ZalneLix_UMS_CreatePackagesForDelete(int ImportId, int PackageSize);
        public abstract IDataReader ZalneLix_UMS_DeleteUsersGet_ByPackageId(int PackageId);
        /// <summary>
        /// Takes only a userID, unlike DeleteUserFromPortal above, which also takes a portal id.
        /// </summary>
        public abstract void ZalneLix_UMS_DeleteUserHard(int userID);


        //Tasks
        public abstract int ZalneLix_UMS_TasksAdd(DateTime TaskCreatedDate, int CreatedBy, string TaskType, string UserIP, DateTime StartTime, DateTime EndTime, int PortalId, string TaskStatus, int ImportId, string Exception, int ExportId, string TaskName);
        /// <summary>
        /// Compared with TasksAdd, this adds IsEnabled but has no ImportId, ExportId or TaskName,
        /// so those can only be set when the task is added.
        /// </summary>
        public abstract void ZalneLix_UMS_TasksUpdate(int TaskId, DateTime TaskCreatedDate, int CreatedBy, string TaskType, string UserIP, DateTime StartTime, DateTime EndTime, int PortalId, string TaskStatus, string Exception, bool IsEnabled);
        public abstract void ZalneLix_UMS_TasksDelete(int TaskId);
        public abstract IDataReader ZalneLix_UMS_TasksGet(int TaskId);
        public abstract IDataReader ZalneLix_UMS_TasksGet_ByImportId(int ImportId);
        /// <summary>
        /// The whole file is passed as one byte array, so its full size is held in memory at the
        /// call.
        /// </summary>
        public abstract void ZalneLix_UMS_TasksFilesAdd(int TaskId, Guid FileGuid, byte[] FileData, bool IsZipped, string FileExt);
        public abstract void ZalneLix_UMS_TasksFilesDelete(int TaskId);
        public abstract IDataReader ZalneLix_UMS_TasksFilesGet(int TaskId);
        public abstract void ZalneLix_UMS_TasksRefreshStatuses();
        public abstract IDataReader ZalneLix_UMS_Tasks_ByUserId(int userId, int portalId, string taskType, string cultureCode);

        /// <summary>
        /// Returns nothing. The packages it creates are seen through ImportPackagesGet_ByImportId,
        /// and their users and user roles through the ByPackageId readers below.
        /// </summary>
        public abstract void ZalneLix_UMS_CreatePackagesForImport(int ImportId, int PackageSize);
        public abstract IDataReader ZalneLix_UMS_ImportProfilesGet_ByImportId(int ImportId);
        /// <summary>
        /// notImportedOnly narrows the reader to packages not yet imported; false returns them all
        /// for the import.
        /// </summary>
        public abstract IDataReader ZalneLix_UMS_ImportPackagesGet_ByImportId(int ImportId, bool notImportedOnly);
        public abstract IDataReader ZalneLix_UMS_ImportUsersGet_ByPackageId(int PackageId);
        public abstract IDataReader ZalneLix_UMS_ImportRolesGet_byImportID(int ImportId);
        public abstract IDataReader ZalneLix_UMS_ImportUserRolesGet_ByPackageId(int PackageId);
        /// <summary>
        /// Takes no import id, so its scope is not limited to one import.
        /// </summary>
        public abstract IDataReader ZalneLix_UMS_ImportPackagesGet_NotImported();

        /// <summary>
        /// Returns a filled DataTable that stays usable after the call, while the roles method
        /// below returns a reader the caller must close.
        /// </summary>
        public abstract DataTable ZalneLix_UMS_GetExportUsers(int portalId);
        public abstract IDataReader ZalneLix_UMS_GetExportUsersRoles(int portalId);


        // PackageExceptionFiles        
        public abstract void ZalneLix_UMS_PackageExceptionFilesAdd(string FileName, byte[] FileData, int PackageId);
        public abstract IDataReader ZalneLix_UMS_PackageExceptionFilesGet(int ExceptionId);
        public abstract IDataReader ZalneLix_UMS_PackageExceptionFilesGet_ByTaskId(int taskId);

        /// <summary>
        /// Takes no arguments, so which users it affects is decided entirely by the implementation.
        /// </summary>
        public abstract void ZalneLix_UMS_UnlockUsers();

        #region Scheduler
        public abstract int ZalneLix_UMS_AS_SchedulesAdd(string StartingParams, DateTime NextStart, bool Enabled, string ObjectParams, string ObjectClassPath, string ObjectAssemblyName, int taskID);
        public abstract void ZalneLix_UMS_AS_SchedulesUpdate(int ScheduleId, string StartingParams, DateTime NextStart, bool Enabled, string ObjectParams, string ObjectClassPath, string ObjectAssemblyName, int taskID);
        public abstract void ZalneLix_UMS_AS_SchedulesDelete(int ScheduleId);
        public abstract IDataReader ZalneLix_UMS_AS_SchedulesGet(int ScheduleId);
        public abstract IDataReader ZalneLix_UMS_AS_SchedulesGetAll();
        public abstract IDataReader ZalneLix_UMS_AS_SchedulesGetByObject(string ObjectParam, string ObjectClassPath);

        public abstract void ZalneLix_UMS_AS_SchedulesItemSettingsAdd(int ScheduleID, string SettingName, string SettingValue);
        /// <summary>
        /// Takes a SettingName besides ScheduleID and returns a reader rather than a string, so the
        /// caller reads the value from the row and then closes the reader.
        /// </summary>
        public abstract IDataReader ZalneLix_UMS_AS_SchedulesItemSettingsGet(int ScheduleID, string SettingName);
        #endregion

        #region QueryManager
        public abstract int ZalneLix_UMS_QueriesAdd(string name, string description, string query);
        public abstract void ZalneLix_UMS_QueriesUpdate(int queryId, string name, string description, string query);
        public abstract void ZalneLix_UMS_QueriesDelete(int queryId);
        public abstract IDataReader ZalneLix_UMS_QueriesGet(int queryId);
        public abstract int ZalneLix_UMS_QueriesCountAll();
        public abstract IDataReader ZalneLix_UMS_QueriesGetAll();
        public abstract void ZalneLix_UMS_QueriesDeleteAll();
        /// <summary>
        /// Returns a reader rather than one object, so whether several rows can match one name
        /// depends on the implementation.
        /// </summary>
        public abstract IDataReader ZalneLix_UMS_QueriesGetByName(string queryName);
        /// <summary>
        /// Takes query text rather than a query id, so the columns of the returned reader are
        /// whatever that query produces.
        /// </summary>
        public abstract IDataReader ZalneLix_UMS_ExecuteQuery(string query);
        #endregion

        #region ActionManager

        public abstract int ZalneLix_UMS_ActionsAdd(string symbol, string name);
        public abstract void ZalneLix_UMS_ActionsUpdate(int actionId, string symbol, string name);
        public abstract void ZalneLix_UMS_ActionsDelete(int actionId);
        public abstract IDataReader ZalneLix_UMS_ActionsGet(int actionId);
        public abstract int ZalneLix_UMS_ActionsCountAll();
        public abstract IDataReader ZalneLix_UMS_ActionsGetAll();
        public abstract void ZalneLix_UMS_ActionsDeleteAll();

        /// <summary>
        /// Scoped by portalId, unlike ActionsAdd and QueriesAdd, which take no portal.
        /// </summary>
        public abstract int ZalneLix_UMS_ActionsQueriesAdd(int portalId, int actionId, int queryId, string actionParams, string name);
        public abstract void ZalneLix_UMS_ActionsQueriesUpdate(int actionQueryId, int portalId, int actionId, int queryId, string actionParams, string name);
        public abstract void ZalneLix_UMS_ActionsQueriesDelete(int actionQueryId);
        public abstract IDataReader ZalneLix_UMS_ActionsQueriesGet(int actionQueryId);
        public abstract int ZalneLix_UMS_ActionsQueriesCountAll(int portalId); 
        public abstract IDataReader ZalneLix_UMS_ActionsQueriesGetAll(int portalId);
        /// <summary>
        /// Takes a portalId, while ActionsDeleteAll and QueriesDeleteAll take none.
        /// </summary>
        public abstract void ZalneLix_UMS_ActionsQueriesDeleteAll(int portalId);
        public abstract IDataReader ZalneLix_UMS_ActionsQueriesGetByName(int portalID, string aqName);
        #endregion

        #region Audit
        /// <summary>
        /// Old and new property values are both passed as strings, whatever the property's data
        /// type.
        /// </summary>
        public abstract int ZalneLix_UMS_Audit_ProfileAdd(int PropertyDefinitionID, int LastModifiedByUserID, DateTime LastModifiedOnDate, string PropertyValueOld, string PropertyValueNew, int UserId);
        public abstract void ZalneLix_UMS_Audit_ProfileUpdate(int AuditProfileId, int PropertyDefinitionID, int LastModifiedByUserID, DateTime LastModifiedOnDate, string PropertyValueOld, string PropertyValueNew, int UserId);
        public abstract void ZalneLix_UMS_Audit_ProfileDelete(int AuditProfileId);
        public abstract IDataReader ZalneLix_UMS_Audit_ProfileGet(int AuditProfileId);
        public abstract int ZalneLix_UMS_Audit_ProfileCountAll();
        public abstract IDataReader ZalneLix_UMS_Audit_ProfileGetAll();
        public abstract void ZalneLix_UMS_Audit_ProfileDeleteAll();
        public abstract int ZalneLix_UMS_Audit_UserRoleAdd(int RoleId, int UserId, int LastModifiedByUserID, DateTime LastModifiedOnDate, bool IsRoleAdded);
        public abstract void ZalneLix_UMS_Audit_UserRoleUpdate(int AuditUserRoleId, int RoleId, int UserId, int LastModifiedByUserID, DateTime LastModifiedOnDate, bool IsRoleAdded);
        public abstract void ZalneLix_UMS_Audit_UserRoleDelete(int AuditUserRoleId);
        public abstract IDataReader ZalneLix_UMS_Audit_UserRoleGet(int AuditUserRoleId);
        public abstract int ZalneLix_UMS_Audit_UserRoleCountAll();
        public abstract IDataReader ZalneLix_UMS_Audit_UserRoleGetAll();
        public abstract void ZalneLix_UMS_Audit_UserRoleDeleteAll();
        public abstract int ZalneLix_UMS_Audit_UsersAdd(int UserId, string FieldName, int LastModifiedByUserID, DateTime LastModifiedOnDate, string FieldValueOld, string FieldValueNew);
        public abstract void ZalneLix_UMS_Audit_UsersUpdate(int AuditUserId, int UserId, string FieldName, int LastModifiedByUserID, DateTime LastModifiedOnDate, string FieldValueOld, string FieldValueNew);
        public abstract void ZalneLix_UMS_Audit_UsersDelete(int AuditUserId);
        public abstract IDataReader ZalneLix_UMS_Audit_UsersGet(int AuditUserId);
        public abstract int ZalneLix_UMS_Audit_UsersCountAll();
        public abstract IDataReader ZalneLix_UMS_Audit_UsersGetAll();
        public abstract void ZalneLix_UMS_Audit_UsersDeleteAll();

        /// <summary>
        /// TotalRows is an out parameter, so every implementation must assign it before returning,
        /// even when no rows match. Callers need not initialise it, unlike the ref recordcount in
        /// SearchUsers.
        /// </summary>
        public abstract DataTable ZalneLix_UMS_Audit_ProfileAllSearch(int pageSize, int PageIndex, out int TotalRows, string pSort, string searchFieldName, string searchFieldValue, string searchFieldOperator, string searchFilter, int PortalId);
        public abstract DataTable ZalneLix_UMS_Audit_UserRoleGetAllSearch(int pageSize, int PageIndex, out int TotalRows, string pSort, string searchFieldName, string searchFieldValue, string searchFieldOperator, string searchFilter, int PortalId);
        public abstract DataTable ZalneLix_UMS_Audit_UsersGetAllSearch(int pageSize, int PageIndex, out int TotalRows, string pSort, string searchFieldName, string searchFieldValue, string searchFieldOperator, string searchFilter, int PortalId);

   
        #endregion
        #region LicenseDomains
        /// <summary>
        /// LastCheck and DomainStatus are strings because ZalneLix_UMS_LicenseDomainsInfo may hand
        /// them over as base64 ciphertext.
        /// </summary>
        public abstract int ZalneLix_UMS_LicenseDomainsAdd(string Domain, string LastCheck, string DomainStatus);
        /// <summary>
        /// Keyed by DomainLicId. Domain is also a string that the license-domain info object's
        /// setter encrypts when EncryptInput is true, so it too can arrive here as base64
        /// ciphertext.
        /// </summary>
        public abstract void ZalneLix_UMS_LicenseDomainsUpdate(int DomainLicId, string Domain, string LastCheck, string DomainStatus);
        public abstract void ZalneLix_UMS_LicenseDomainsDelete(int DomainLicId);
        /// <summary>
        /// The license-domain controller's GetItem and GetAll close this reader in finally blocks.
        /// </summary>
        public abstract IDataReader ZalneLix_UMS_LicenseDomainsGet(int DomainLicId);
        public abstract int ZalneLix_UMS_LicenseDomainsCountAll();
        public abstract IDataReader ZalneLix_UMS_LicenseDomainsGetAll();
        public abstract void ZalneLix_UMS_LicenseDomainsDeleteAll();
        #endregion

        #region UMS
        /// <summary>
        /// Identifies the user by username rather than id; pLock chooses between locking and
        /// unlocking.
        /// </summary>
        public abstract void ZalneLix_UMS_User_LockUnlock(string pUsername, bool pLock);
        public abstract IDataReader ZalneLix_UMS_GetDomainAliasByTabs();

        #endregion
        #region Exports

        public abstract int ZalneLix_UMS_ExportPackagesAdd(int ExportId, int UserId, bool IsExported, int PackageNo);
        public abstract void ZalneLix_UMS_ExportPackagesUpdate(int ExportPackageId, int ExportId, int UserId, bool IsExported, int PackageNo);
        public abstract void ZalneLix_UMS_ExportPackagesDelete(int ExportPackageId);
        public abstract IDataReader ZalneLix_UMS_ExportPackagesGet(int ExportPackageId);
        public abstract int ZalneLix_UMS_ExportPackagesCountAll();
        public abstract IDataReader ZalneLix_UMS_ExportPackagesGetAll();
        public abstract void ZalneLix_UMS_ExportPackagesDeleteAll();
        public abstract IDataReader ZalneLix_UMS_ExportPackagesByZalneLix_UMS_Exports(int ExportId);

        public abstract int ZalneLix_UMS_ExportsAdd(int PortalId, string ExportTemplate, string DataFormat, bool ZipFile, int PackageSize, bool PackageDisabled);
        public abstract void ZalneLix_UMS_ExportsUpdate(int ExportId, int PortalId, string ExportTemplate, string DataFormat, bool ZipFile, int PackageSize, bool PackageDisabled);
        public abstract void ZalneLix_UMS_ExportsDelete(int ExportId);
        public abstract IDataReader ZalneLix_UMS_ExportsGet(int ExportId);
        public abstract int ZalneLix_UMS_ExportsCountAll();
        public abstract IDataReader ZalneLix_UMS_ExportsGetAll();
        public abstract void ZalneLix_UMS_ExportsDeleteAll();

        /// <summary>
        /// Returns nothing. The prepared packages are reached through _GetCount and the two
        /// ByExportPackage reads, which take the same ExportId plus a PackageNo.
        /// </summary>
        public abstract void ZalneLix_UMS_ExportUsersPackages_Prepare(int PortalId, int ExportId);
        public abstract int ZalneLix_UMS_ExportUsersPackages_GetCount(int ExportId);
        public abstract DataTable ZalneLix_UMS_GetExportUsers_ByExportPackage(int portalId, int ExportId, int PackageNo);
        public abstract IDataReader ZalneLix_UMS_GetExportUsersRoles_ByExportPackage(int portalId, int ExportId, int PackageNo);
#endregion
        #region External Tables

public abstract IDataReader ZalneLix_UMS_ExternalTablesGetAll();
public abstract IDataReader ZalneLix_UMS_ExternalTablesColumnsGetAll(int tableId);
/// <summary>
/// Looks data up by table name, while ExternalTablesColumnsGetAll takes a numeric tableId.
/// </summary>
public abstract IDataReader ZalneLix_UMS_ExternalTablesGetData(string CustomTableName);
#endregion
        /// <summary>
        /// Keyed by TaskId rather than ImportId; UsersFilter is passed as a plain string.
        /// </summary>
        public abstract IDataReader ZalneLix_UMS_ImportUsers_Search(int TaskId, string UsersFilter);
        #endregion
    }
}
