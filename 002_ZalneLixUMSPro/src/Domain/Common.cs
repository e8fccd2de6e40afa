/*
 * Plain request and response shapes passed between the module's handlers and its services. Each
 * class only holds settable properties, and the only computed members are the two label properties
 * on UsersChartData. Most requests carry a PortalId to scope the work to one portal, and
 * ActionRequest, FileExportRequest and ImportRequest repeat the same block of scheduler fields.
 * Several responses pair an OK flag with Message or ErrorMessage text. No class validates its
 * values: unset ints are 0, bools false, and reference and nullable members null, except
 * EupResponse.ProfilesList, which starts empty.
 */
using ZalneLix.UMS_Pro.Entities;
using System.Collections.Generic;
using System;

namespace ZalneLix.UMS_Pro.Domain
{
    /// <summary>
    /// Identifies one user within one portal; both ids become 0 when the sender omits them.
    /// </summary>
    public class UserRoleRequest
    {
        public int UserId { get; set; }
        public int PortalId { get; set; }
    }

    /// <summary>
    /// TxtInfo and DataType are unparsed strings, so the consumer decides how to interpret them and
    /// must handle null when either is omitted.
    /// </summary>
    public class UserSwitcherRequest
    {
        public int PortalId { get; set; }
        public string TxtInfo { get; set; }
        public string DataType { get; set; }
    }

    /// <summary>
    /// Amount is a plain int with no bounds here, so a count of 0 or a negative count reaches the
    /// consumer unchanged; Prefix may be null.
    /// </summary>
    public class GenerateUsersRequest
    {
        public string Prefix { get; set; }
        public int Amount { get; set; }
        public int PortalId { get; set; }
    }

    /// <summary>
    /// Describes one action and, when SchedulerEnabled is set, when it recurs; ActionId and QueryId
    /// are 0 when absent.
    /// </summary>
    public class ActionRequest
    {
        public int ActionId { get; set; }
        public int QueryId { get; set; }
        public int PortalId { get; set; }
        public string ActionName { get; set; }

        // Actions
        public string ChoosenAction { get; set; }
        public string FromEmail { get; set; }
        public string ToEmail { get; set; }
        public string CCEmail { get; set; }
        public string BCCEmail { get; set; }
        public string SubjectEmail { get; set; }
        public string BodyEmail { get; set; }
        public bool NotifyUser { get; set; }
        public bool AllowDeleteAdmin { get; set; }
        public string RolesToRemove { get; set; }
        public string RolesToSet { get; set; }
        /// <summary>
        /// IsCopy is an int rather than a bool, so callers compare it numerically instead of
        /// testing true or false.
        /// </summary>
        public int IsCopy { get; set; }

        // Scheduler
        public bool SchedulerEnabled { get; set; }
        public DateTime? StartingDate { get; set; }
        public TimeSpan? StartTime { get; set; }
        public DateTime? EndingDate { get; set; }
        public TimeSpan? EndTime { get; set; }
        public string SpecifyWhen { get; set; }
        public List<int> DaysOfWeek { get; set; }
        /// <summary>
        /// NumberRepeat has no lower bound here, so 0 or a negative value arrives unchanged
        /// alongside the RepeatPeriod text.
        /// </summary>
        public int NumberRepeat { get; set; }
        public string RepeatPeriod { get; set; }
    }

    /// <summary>
    /// Shares OK and Message with AddEditResponse but adds PortalId to scope the request.
    /// </summary>
    public class AddEditRequest
    {
        public bool OK { get; set; }
        public string Message { get; set; }
        public int PortalId { get; set; }
    }

    /// <summary>
    /// Message and ErrorMessage are separate fields, so success text and failure text can be
    /// reported independently; UserId stays 0 until set.
    /// </summary>
    public class AddEditResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
        public string ErrorMessage { get; set; }
        public string HtmlResult { get; set; }
        public int UserId { get; set; }
    }

    /// <summary>
    /// Paged audit rows: data holds the rows, and recordsTotal and recordsFiltered are independent
    /// counts, so nothing here forces either to equal data.Count; data is null until assigned.
    /// AuditUserResponse and AuditUserRoleResponse have the same shape with other row types.
    /// </summary>
    public class AuditProfileResponse
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<AuditProfileInfo> data { get; set; }
    }

    /// <summary>
    /// FirstName, LastName, DisplayName and Email are bool flags, not the values themselves;
    /// ProfileList starts null.
    /// </summary>
    public class AuditRequest
    {
        public int PortalId { get; set; }
        public string PortalName { get; set; }
        public bool FirstName { get; set; }
        public bool LastName { get; set; }
        public bool DisplayName { get; set; }
        public bool Email { get; set; }
        public List<string> ProfileList { get; set; }
        public bool EnableAddUserRole { get; set; }
        public bool EnableDeleteUserRole { get; set; }
        public string ProviderName { get; set; }
    }

    public class AuditUserResponse
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<AuditUserInfo> data { get; set; }
    }

    public class AuditUserRoleResponse
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<AuditUserRoleInfo> data { get; set; }
    }

    /// <summary>
    /// Bundles a bulk role operation with its export and notification options. StartDate, EndDate
    /// and ExpiryDate are non-nullable, so an omitted date becomes DateTime.MinValue rather than
    /// null. UsersList holds users as strings while RolesList and RoleGroupList hold int ids, and
    /// all three lists start null.
    /// </summary>
    public class BulkActionsRolesRequest
    {
        public int TemplateId { get; set; }
        public int PortalId { get; set; }
        /// <summary>
        /// OldPortalId sits beside PortalId, so one request can name two portals at once.
        /// </summary>
        public int OldPortalId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public List<string> UsersList { get; set; }
        public List<int> RolesList { get; set; }
        public List<int> RoleGroupList { get; set; }
        public bool Notify { get; set; }
        public string NoticeType { get; set; }
        public bool IsAuthorized { get; set; }
        public bool IsLockout { get; set; }
        /// <summary>
        /// ExportType is an int code and ExportPackageSize has no bounds here; both arrive
        /// unchanged.
        /// </summary>
        public int ExportType { get; set; }
        public string ExportTemplate { get; set; }
        public bool ExportAllInOneFile { get; set; }
        public int ExportPackageSize { get; set; }
        public string EmailTemplate { get; set; }
    }

    /// <summary>
    /// Nothing here checks that StartDate is not after EndDate, and both are DateTime.MinValue when
    /// omitted.
    /// </summary>
    public class DashboardRequest
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int PortalId { get; set; }
        public bool DayOrMonth { get; set; }
    }

    /// <summary>
    /// Four independent user counts, each 0 by default.
    /// </summary>
    public class DashboardResponse
    {
        public int LockedOutUsers { get; set; }
        public int UnauthorizedUsers { get; set; }
        public int SuperUsers { get; set; }
        public int AdminUsers { get; set; }
    }

    /// <summary>
    /// One chart point keyed by Month, or by Day plus Month, both held as strings; UsersCount is a
    /// decimal.
    /// </summary>
    public class UsersChartData
    {
        public decimal UsersCount { get; set; }
        public string Month { get; set; }
        /// <summary>
        /// MonthDate parses Month as an integer, casts it to the Month enum and returns that
        /// member's name, while a null or empty Month gives "". For Month "3" it yields the name of
        /// the enum member with value 3, or "3" if no member has that value. Non-numeric text such
        /// as "Mar" throws FormatException.
        /// </summary>
        public string MonthDate { get { return string.IsNullOrEmpty(this.Month) ? "" : ((Domain.Month)(Convert.ToInt32(this.Month))).ToString(); } }
        public string Day { get; set; }
        /// <summary>
        /// DayMonth only checks Day for emptiness, so whenever Day is set, Month must also hold an
        /// integer. With Day "5" and Month "3", the result is "5 " followed by the enum name for 3.
        /// </summary>
        public string DayMonth { get { return string.IsNullOrEmpty(this.Day) ? "" : Day + " " + ((Domain.Month)(Convert.ToInt32(this.Month))).ToString(); } }
    }

    /// <summary>
    /// DeleteType and DeleteMode are free strings, and PackageSize is an unchecked int.
    /// </summary>
    public class DeleteSaveRequest
    {
        public string DeleteType { get; set; }
        public string DeleteMode { get; set; }
        public int PortalId { get; set; }
        public int PackageSize { get; set; }
    }

    /// <summary>
    /// TemplateType is an int code and RenderMode a string; an omitted TemplateId becomes 0.
    /// </summary>
    public class EmailTemplateRequest
    {
        public int TemplateId { get; set; }
        public string TemplateName { get; set; }
        public int TemplateType { get; set; }
        public string EmailSubject { get; set; }
        public string EmailContent { get; set; }
        public string RenderMode { get; set; }
    }

    /// <summary>
    /// Mixes three groups in one request: portal-level profile id lists, column add and remove
    /// text, and a single setting name and value pair. Both lists start null.
    /// </summary>
    public class EupRequest
    {
        public int PortalId { get; set; }
        public List<int> AuditProfilesList { get; set; }
        public List<int> EncryptProfilesList { get; set; }
        public bool EnableUserProfileProvider { get; set; }
        public string InternalKey { get; set; }
        // Profile Properties
        public string AddColumnInfo { get; set; }
        public string RemoveColumnInfo { get; set; }
        // EUP Settings
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
        /// <summary>
        /// DeleteProfileTable and TransferDataToDnn are independent flags, so both can be set in
        /// one request.
        /// </summary>
        public bool DeleteProfileTable { get; set; }
        public bool TransferDataToDnn { get; set; }
    }

    public class EupResponse
    {
        public int PortalId { get; set; }
        public List<EupPortalsList> PortalsList { get; set; }
        /// <summary>
        /// ProfilesList is a public field initialised to an empty list, so it is never null on a
        /// fresh instance. PortalsList is an auto-property and stays null until assigned.
        /// </summary>
        public List<ProfileProperties> ProfilesList = new List<ProfileProperties>();
    }

    public class ProfileProperties
    {
        public int PropertyDefinitionId { get; set; }
        public string PropertyName { get; set; }
    }

    public class EupPortalsList
    {
        public int PortalId { get; set; }
        public string PortalName { get; set; }
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// Same paged shape as the audit responses, with rows of Models.EupTableModel.
    /// </summary>
    public class EUPTableResponse
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<Models.EupTableModel> data { get; set; }
    }

    /// <summary>
    /// TableHtml carries rendered markup alongside the OK, Message and ErrorMessage results for the
    /// ActionId and QueryId given.
    /// </summary>
    public class ExecuteActionResponse
    {
        public int ActionId { get; set; }
        public int QueryId { get; set; }
        public string TableHtml { get; set; }
        public string Message { get; set; }
        public string ErrorMessage { get; set; }
        public bool OK { get; set; }
    }

    public class ExportTableResponse
    {
        public bool OK { get; set; }
        public string ErrorMessage { get; set; }
        public List<ExportTableInfo> ExportTableList { get; set; }
    }

    /// <summary>
    /// CreatedDate is held as preformatted text, not a DateTime, so it cannot be sorted or compared
    /// as a date.
    /// </summary>
    public class ExportTableInfo
    {
        public int ExportId { get; set; }
        public int TaskId { get; set; }
        public string PortalName { get; set; }
        public string ExportName { get; set; }
        public string ExportTemplate { get; set; }
        public bool IsZip { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedDate { get; set; }
        public string ExportFormat { get; set; }
        public string TaskStatus { get; set; }
    }

    /// <summary>
    /// TableId is a string while TemplateId is an int; ExportFields starts null.
    /// </summary>
    public class ExportTemplateRequest
    {
        public int TemplateId { get; set; }
        public string TableId { get; set; }
        public string TemplateName { get; set; }
        public string TemplateEdit { get; set; }
        public string CustomTableName { get; set; }
        public List<Tools.ExportField> ExportFields { get; set; }
        public int PortalId { get; set; }
    }

    /// <summary>
    /// The scheduler block mirrors the one in ActionRequest; IsZip, PackageSize and
    /// AllDataInOneFile are independent and unchecked here.
    /// </summary>
    public class FileExportRequest
    {
        public int ExportId { get; set; }
        public int TaskId { get; set; }
        public string ExportName { get; set; }
        public string ExportTemplate { get; set; }
        public int PortalId { get; set; }
        
        // Options
        public int ExportDataFormat { get; set; }
        public bool IsZip { get; set; }
        public int PackageSize { get; set; }
        public bool AllDataInOneFile { get; set; }

        // Scheduler
        public bool SchedulerEnabled { get; set; }
        public DateTime? StartingDate { get; set; }
        public TimeSpan? StartTime { get; set; }
        public DateTime? EndingDate { get; set; }
        public TimeSpan? EndTime { get; set; }
        public string SpecifyWhen { get; set; }
        public List<int> DaysOfWeek { get; set; }
        public int NumberRepeat { get; set; }
        public string RepeatPeriod { get; set; }
    }

    /// <summary>
    /// Carries FTP connection details; UseSSL is false when omitted, and Path and FileName are
    /// separate strings.
    /// </summary>
    public class FTPClientRequest
    {
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Path { get; set; }
        public string FileName { get; set; }
        public bool UseSSL { get; set; }
    }

    public class ImportAuditResponse
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<Entities.ImportUserInfo> data { get; set; }
    }

    /// <summary>
    /// UserId, RoleId, RoleIsPublic and RoleAutoAssignment are strings, so a consumer must parse
    /// them and cope with null or non-numeric text.
    /// </summary>
    public class ImportMappedFileRequest
    {
        public bool OK { get; set; }
        public int ImportId { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string Password { get; set; }
        public string RoleId { get; set; }
        public string RoleName { get; set; }
        public string RoleDesc { get; set; }
        public string RoleIsPublic { get; set; }
        public string RoleAutoAssignment { get; set; }
        public List<string> UserDataList { get; set; }
        public List<UserRolesTemp> UserRoleList { get; set; }
    }

    /// <summary>
    /// EffectiveDate and ExpiryDate are strings here, unlike the DateTime? fields in
    /// UsersRolesInfo, so parsing and format are left to the consumer.
    /// </summary>
    public class UserRolesTemp
    {
        public string UserRole { get; set; }
        public string EffectiveDate { get; set; }
        public string ExpiryDate { get; set; }
    }

    /// <summary>
    /// Each of the four lists holds PropertyName and MapField pairs for one group of data;
    /// ExpiryDate is again a string, and every list starts null.
    /// </summary>
    public class ImportMappedRequest
    {
        public int ImportId { get; set; }
        public bool ChkReadFirst { get; set; }
        public string ExpiryDate { get; set; }
        public int PackageSize { get; set; }
        public string FileNameInfo { get; set; }
        public List<ImportMappedTempList> UserDataList { get; set; }
        public List<ImportMappedTempList> ProfileDataList { get; set; }
        public List<ImportMappedTempList> UserRolesDataList { get; set; }
        public List<ImportMappedTempList> RolesDataList { get; set; }
    }

    public class ImportMappedTempList
    {
        public string PropertyName { get; set; }
        public string MapField { get; set; }
    }

    /// <summary>
    /// Holds settings for more than one import source side by side: ConnectionString with
    /// SqlString, and LDAPPath with UserName, UserPassword and Filter. Nothing here enforces which
    /// group is filled for a given ImportMode.
    /// </summary>
    public class ImportRequest
    {
        public int PortalId { get; set; }
        public string PortalName { get; set; }
        public string ConnectionString { get; set; }
        public string SqlString { get; set; }
        public List<ImportMappedFields> MappedFields { get; set; }
        public string PasswordSuffix { get; set; }
        public string ImportSuffix { get; set; }
        public bool IsNotifications { get; set; }
        public bool RandomPassword { get; set; }
        public string AdditionalRoles { get; set; }
        public bool IsAuthorized { get; set; }

        // Mode
        public string ImportMode { get; set; }
        public string LDAPPath { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string Filter { get; set; }
        public string ImportEmailTemplates { get; set; }
        public string RadioSendNotification { get; set; }

        // Scheduler
        public bool SchedulerEnabled { get; set; }
        public DateTime? StartingDate { get; set; }
        public TimeSpan? StartTime { get; set; }
        public DateTime? EndingDate { get; set; }
        public TimeSpan? EndTime { get; set; }
        public string SpecifyWhen { get; set; }
        public List<int> DaysOfWeek { get; set; }
        public int NumberRepeat { get; set; }
        public string RepeatPeriod { get; set; }
    }

    /// <summary>
    /// Pairs a TableName with a MappedField, both plain strings.
    /// </summary>
    public class ImportMappedFields
    {
        public string TableName { get; set; }
        public string MappedField { get; set; }
    }
}
