/*
 * Plain request and response shapes, grouped under the comments above them, that hold data with no
 * behavior. Unset members keep the C# defaults: 0 for ints, false for bools, and null for strings
 * and lists. Code that reads a received instance therefore has to allow for null collections and
 * cannot tell an omitted number from an explicit 0. Many responses share an OK flag with a Message
 * string. Several classes embed entity types from the Entities and Models namespaces, so changing
 * those types changes these shapes as well.
 */
using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Domain
{
    /// <summary>
    /// Flat set of module display options: template strings, show flags and map settings. Every
    /// bool here, including EnableGoogleMaps and each Show flag, starts false until it is assigned.
    /// </summary>
    public class SettingsData
    {
        public string UserData { get ; set ; }
        public int ModuleId { get; set; }
        public int CategoryName { get; set; }
        public string MainTemplate { get; set; }
        public string DataTemplate { get; set; }
        public bool SearchGridView { get; set; }
        public string FilterTemplate { get; set; }
        public string DetailTemplate { get; set; }
        public string EditTemplate { get; set; }
        public string CategoryTemplate { get; set; }
        public bool EnableGoogleMaps { get; set; }
        public string GoogleMapsApi { get; set; }
        public string GoogleMapsInitial { get; set; }
        public string GoogleMapsTemplate { get; set; }
        /// <summary>
        /// Coordinates are stored as strings, not numbers, so any parsing and culture handling is
        /// left to the code that reads them.
        /// </summary>
        public string UserProfileLat { get; set; }
        public string UserProfileLng { get; set; }
        public bool MapsDownloadGeoForDnn { get; set; }

        public bool ShowEditBtn { get; set; }
        public bool ShowDetailBtn { get; set; }

        /// <summary>
        /// Each gallery or files flag sits next to the template string it pairs with. Setting a
        /// flag does not fill in its template, which stays null until assigned.
        /// </summary>
        public bool ShowGalleryBtn { get; set; }
        public string GalleryTemplate { get; set; }
        public bool ShowGalleryTag { get; set; }
        public string GalleryTagTemplate { get; set; }

        public bool ShowFilesBtn { get; set; }
        public string FilesTemplate { get; set; }

        public string UsersRoleFilterName { get; set; }
    }

    //INSERT FOR EDIT
    public class ColumnManagementRequest
    {
        /// <summary>
        /// ColumnId and ModuleId default to 0 when the sender omits them, which is
        /// indistinguishable here from a sent 0.
        /// </summary>
        public int ColumnId { get; set; }
        public int ModuleId { get; set; }
        public string ColumnName { get; set; }
        public int MaxLength { get; set; }
        public bool IsRequired { get; set; }

    }

    //LOAD SUMMARY
    public class SummaryResponse
    {
        /// <summary>
        /// Three independent lists with no initializer; each is null unless the producer assigns
        /// it.
        /// </summary>
        public List<DictClass> PeopleData { get; set; }
        public List<Entities.UDMGallery> GalleryData { get; set; }
        public List<Entities.UDMFiles> FilesData { get; set; }
    }
    /// <summary>
    /// A single string key/value pair. A list of these, as in PeopleData, keeps insertion order and
    /// allows duplicate keys, unlike a dictionary.
    /// </summary>
    public class DictClass
    {
        public string Key { get; set; }
        public string Value { get; set; }

    }

    //INSERT FOR EDIT FOR USERS
    //Add, Delete, Edit
    public class TagsRequest
    {
        public int TagId { get; set; }
        public string TagName { get; set; }
        public bool DeleteWithConnections { get; set; }
    }
    public class ImportUsersRequest
    {
        /// <summary>
        /// UserIds and ProfileList are separate string lists; nothing here ties their lengths or
        /// positions to each other.
        /// </summary>
        public List<string> UserIds { get; set; }
        public List<string> ProfileList { get; set; }
        public int CategoryId { get; set; }
        public int ModuleId { get; set; }
    }

    //INSERT FOR SEARCH PANEL/GREDVIEW SETTINGS
    public class SearchOptionsResponse
    {
        public List<ZalneLix.UDM_Pro.Entities.UDMSearchOptions> SearchOptions { get; set; }

        public List<ZalneLix.UDM_Pro.Entities.UDMSearchOperators> SearchOperatorsList { get; set; }

        public List<ZalneLix.UDM_Pro.Entities.UDMGridViewSettings> GridViewSettingsList { get; set; }

        /// <summary>
        /// The three numbered slots run in parallel: ShowSearchN, SearchNOptionsList and
        /// SearchNOperatorsList all belong to slot N. Adding a slot means adding all three members.
        /// </summary>
        public bool ShowSearch1 { get; set; }
        public bool ShowSearch2 { get; set; }
        public bool ShowSearch3 { get; set; }

        public List<string> DefaultOperators { get; set; }

        /// <summary>
        /// A single operators entity kept beside the SearchOperatorsList collection; the two are
        /// set independently.
        /// </summary>
        public ZalneLix.UDM_Pro.Entities.UDMSearchOperators SearchOperators { get; set; }

        public List<SearchOptionsList> Search1OptionsList { get; set; }
        public List<SearchOptionsList> Search2OptionsList { get; set; }
        public List<SearchOptionsList> Search3OptionsList { get; set; }

        public List<string> Search1OperatorsList { get; set; }
        public List<string> Search2OperatorsList { get; set; }
        public List<string> Search3OperatorsList { get; set; }

        public int ModuleId { get; set; }
    }
    public class SearchOptionsList
    {
        public string Name { get; set; }
        public string Header { get; set; }
    }

    //INSERT FOR IMPORT TO PEOPLES
    public class MappingTableResponse
    {
        public List<string> PeopleTableColumns { get; set; }
        public List<string> ProfileTableColumns { get; set; }
    }
    public class DataTableDnnUsersResponse
    {
        /// <summary>
        /// The lower-case names are kept as they are. A serializer that uses member names emits
        /// exactly draw, recordsTotal, recordsFiltered and data, so renaming them changes the
        /// output.
        /// </summary>
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<ZalneLix.UDM_Pro.Models.UserModel> data { get; set; }
    }
    public class ModuleDict
    {
        public int ModuleId { get; set; }
        public string ModuleTitle { get; set; }
    }

    // INSERT FOR MAPS
    public class CountryRegionResponse
    {
        /// <summary>
        /// Text and Value are both strings, forming a text/value pair, while EntryId is the int
        /// key.
        /// </summary>
        public int EntryId { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }
    }

    // INSERT FOR ADD OR EDIT SWITCH 
    public class ModuleChangeRequest
    {
        /// <summary>
        /// Carries two separate module ids, ActiveModuleId and ModuleId, plus a TypeId; all default
        /// to 0.
        /// </summary>
        public int ActiveModuleId { get; set; }
        public int ModuleId { get; set; }
        public int TypeId { get; set; }
    }
    public class OrderRequest
    {
        public List<OrderReqTemp> OrderList { get; set; }
        public int ModuleId { get; set; }
    }
    /// <summary>
    /// Pairs an old order id with its new one, for example 3 with 1. Nothing here rejects two
    /// entries that share a value.
    /// </summary>
    public class OrderReqTemp
    {
        public int OldOrderId { get; set; }
        public int NewOrderId { get; set; }
    }

    // INSERT FOr LOCATION
    public class LocationRequest
    {
        public string Address { get; set; }
        /// <summary>
        /// lat and lng are lower-case strings. AddEditResponse spells the same idea as Lat and Lng,
        /// so name-based mapping between the two classes only lines up case-insensitively.
        /// </summary>
        public string lat { get; set; }
        public string lng { get; set; }
        public string Message { get; set; }
        public bool OK { get; set; }
        public int ElementId { get; set; }
        /// <summary>
        /// PeopleList is typed List&lt;object&gt;, so its elements have no compile-time shape,
        /// while PeopleIdArray holds ints.
        /// </summary>
        public List<object> PeopleList { get; set; }
        public ZalneLix.UDM_Pro.Entities.UDMPeople PeopleInfo { get; set; }
        public int ModuleId { get; set; }
        public List<int> PeopleIdArray { get; set; }
    }

    //INSERT FOR GALLERY
    public class GalleryRequest
    {
        public int ContentId { get; set; }
        public string ContentType { get; set; }
        public int AttachedTo { get; set; }
        public int TypeId { get; set; }
        /// <summary>
        /// Content travels as a string, with ContentType naming its kind as text.
        /// </summary>
        public string Content { get; set; }
        public int ModuleId { get; set; }
    }

    //INSERT FOR ADD EDIT FLOW
    public class AddEditRequest
    {
        public int UserId { get; set; }
        public int PortalId { get; set; }
        public int PeopleId { get; set; }
        public int ModuleId { get; set; }
        public int ElementId { get; set; }
    }

    public class RequestInfo
    {
        public int TypeId { get; set; }
        public int CategoryId { get; set; }
        public string Type { get; set; }
        public int ModuleId { get; set; }
        /// <summary>
        /// A plain bool carried with the request; false unless set.
        /// </summary>
        public bool Delete { get; set; }
        public int CountryId { get; set; }

    }


    public class AddEditResponse
    {
        public string Message { get; set; }
        public bool OK { get; set; }
        public bool Multimedia { get; set; }
        public string HTMLMessage { get; set; }
        public string HtmlResult { get; set; }
        public int ElementId { get; set; }
        public int AmountInfo { get; set; }
        /// <summary>
        /// peopleList begins lower-case, so a name-preserving serializer emits it that way while
        /// the other members come out capitalized.
        /// </summary>
        public List<ZalneLix.UDM_Pro.Entities.UDMPeople> peopleList { get; set; }

        public string Lat { get; set; }
        public string Lng { get; set; }
    }

    //GetTemplateHistory
    public class GetTemplateHistoryRequest
    {
        public string TemplateName { get; set; }
        public string Type { get; set; }
    }

    //SVParseItem
    public class SVParseItemRequest
    {
        public int UserId { get; set; }
        public string TemplateName { get; set; }
        /// <summary>
        /// GroupIds and Ids are string lists, so numeric ids arrive as text and need parsing before
        /// any numeric use.
        /// </summary>
        public List<string> GroupIds { get; set; }
        public List<string> Ids { get; set; }
        public int PortalId { get; set; }
        public string ParamName { get; set; }
    }

    //SVTemplateGetRequest
    public class SVTemplateGetRequest
    {
        public string TemplateName { get; set; }
    }

    public class SVTemplateEditResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }
    public class SVTemplateEditRequest
    {
        public string TemplateName { get; set; }
        public string Header { get; set; }
        public string Item { get; set; }
        public string Separator { get; set; }
        public string Footer { get; set; }
        public string AlternateItem { get; set; }
        public string EmailSubject { get; set; }
        public string CommandText { get; set; }
        public string CommandType { get; set; }
        /// <summary>
        /// A public field rather than a property, initialized to an empty list. On a newly
        /// constructed instance it is never null, unlike the other lists in this file.
        /// </summary>
        public List<Components.Parameter> Parameters = new List<Components.Parameter>();
        public bool ShowProfileUser { get; set; }
        public string HeadScript { get; set; }
        /// <summary>
        /// Sits beside TemplateName so one request can carry both the current name and a new one.
        /// </summary>
        public string TemplateNameNew { get; set; }
        public bool UseCurrentLoggedUser { get; set; }
        public string NoData { get; set; }
        public string MetaTitle { get; set; }
        public string MetaKeywords { get; set; }
        public string MetaDescription { get; set; }
        public bool IsSearchResult { get; set; }

        /// <summary>
        /// Held as one string rather than a list; splitting it is left to the reader.
        /// </summary>
        public string DefaultFilterIds { get; set; }

    }

    /// <summary>
    /// The delete and add classes below repeat the same OK/Message response and single TemplateName
    /// request shape.
    /// </summary>
    public class SVTemplateDeleteResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }
    public class SVTemplateDeleteRequest
    {
        public string TemplateName { get; set; }
    }

    public class SVTemplateAddResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }
    public class SVTemplateAddRequest
    {
        public string TemplateName { get; set; }
    }

    //PREVIEW
    public class SVPreviewRequest
    {
        public string TemplateName { get; set; }
        public int PortalId { get; set; }
        public int UserId { get; set; }
    }

    //PREVIEW PO
    public class PVPreviewResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }
    public class PVPreviewRequest
    {
        public string TemplateName { get; set; }
        public int PortalId { get; set; }
        public int UserId { get; set; }
    }

    // DETAIL RESPONSE
    public class DVPreviewResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }

    //PV PARSE
    public class PVTemplateGetRequest
    {
        public string TemplateName { get; set; }
    }
    public class PVTemplateDeleteResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }
    public class PVTemplateDeleteRequest
    {
        public string TemplateName { get; set; }
    }


    //PV EDIT
    public class PVTemplateEditResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }
    public class PVTemplateEditRequest
    {
        public string TemplateName { get; set; }
        public string Header { get; set; }
        public string Item { get; set; }
        public string Footer { get; set; }
        public string AlternateItem { get; set; }
        public string HeadScript { get; set; }
        public string TemplateNameNew { get; set; }
        /// <summary>
        /// Kept separate from HeadScript, so each one is set and read on its own.
        /// </summary>
        public string HeadScriptInject { get; set; }
        public bool UseCurrentLoggedUser { get; set; }
    }

    //PV INSERTcon
    public class PVTemplateAddRequest
    {
        public string TemplateName { get; set; }
    }
    public class PVTemplateAddResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
    }

    //LV PARSE
    public class LVParseFooterRequest
    {
        public string TemplateName { get; set; }
    }
    public class LVParseItemRequest
    {
        public int PortalId { get; set; }
        public string TemplateName { get; set; }
        /// <summary>
        /// User ids arrive as strings, like the id lists in SVParseItemRequest.
        /// </summary>
        public List<string> UserIds { get; set; }
    }

    // GET USERS ROLE
    public class GetRolesResponse
    {
        public string Message { get; set; }
        public bool OK { get; set; }
        /// <summary>
        /// Null unless assigned, whatever OK holds.
        /// </summary>
        public List<UDMRoleInfo> Roles { get; set; }
    }

    public class UDMRoleInfo
    {
        /// <summary>
        /// RoleID is spelled with an upper-case ID, unlike the Id suffix used elsewhere in this
        /// file, so name-based mapping must match that spelling.
        /// </summary>
        public string RoleName { get; set; }
        public int RoleID { get; set; }
    }

}
