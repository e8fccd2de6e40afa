/*
 * Plain data shapes for the web API's requests and answers. They hold no logic; the service
 * methods fill and read them.
 */
using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Domain
{
    /// <summary>
    /// The DataTables answer: the request's draw counter, the totals and the page's rows.
    /// </summary>
    public class DataTableResponse
    {
        /// <summary>
        /// draw echoes the counter the browser sent, so late answers can be ignored. recordsTotal
        /// counts all rows and recordsFiltered counts the rows left after filtering.
        /// </summary>
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        /// <summary>
        /// One object for each row of the current page.
        /// </summary>
        public List<object> data { get; set; }
    }

    /// <summary>
    /// Asks for one page of rows: Skip and Take pick the page, and OrderBy with SortOrder sets the
    /// sorting. Up to three filters can be given, each as a FilterSearch, an Operator and an Input
    /// value grouped by First, Second and Third.
    /// </summary>
    public class DetailTemplateRequest
    {
        public int PeopleId { get; set; }
        public int ModuleId { get; set; }
        public int TagId { get; set; }
        public string CategoryName { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public string SortOrder { get; set; }
        public string OrderBy { get; set; }
        public string FirstFilterSearch { get; set; }
        public string SecondFilterSearch { get; set; }
        public string ThirdFilterSearch { get; set; }
        public string OperatorFirstFilter { get; set; }
        public string OperatorSecondFilter { get; set; }
        public string OperatorThirdFilter { get; set; }
        public string InputFirstFilter { get; set; }
        public string InputSecondFilter { get; set; }
        public string InputThirdFilter { get; set; }
    }

    /// <summary>
    /// In the controller, SaveSettings reads only ModuleId and SettingsData. SaveGlobalOption and
    /// GetGlobalOption use ModuleId and Name; a GlobalOptionId above zero chooses an update over an
    /// insert, and Value carries the text to store.
    /// </summary>
    public class GlobalOptionRequest
    {
        public int ModuleId { get; set; }
        public SettingsData SettingsData { get; set; }
        public int GlobalOptionId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Carries the editable fields of a person. These match the entity's columns except Photo,
    /// OrderId, DnnUserId, the coordinates and the read-only columns.
    /// </summary>
    public class PeopleRequest
    {
        public int PeopleId { get; set; }
        public int ModuleId { get; set; }
        public int CategoryId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Mobile { get; set; }
        public string Website { get; set; }
        public string Skype { get; set; }
        public string Twitter { get; set; }
        public string Facebook { get; set; }
        public string LinkedIn { get; set; }
        public string Speciality { get; set; }
    }

    public class CategoryRequest
    {
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string CategoryDescription { get; set; }
    }

    public class FilesRequest
    {
        public int ModuleId { get; set; }
        public int PeopleId { get; set; }
        public int FileId { get; set; }
    }

    /// <summary>
    /// Dates travel as preformatted strings in the properties ending in Str.
    /// </summary>
    public class UserInfoResponse
    {
        public int UserId { get; set; }
        public int PortalId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string CreateDateStr { get; set; }
        public string LastActivityDateStr { get; set; }
        public string LastPassChangeStr { get; set; }
        public string LastLockOutDateStr { get; set; }
        public string LastModifiedDateStr { get; set; }
    }
}
