/*
 * Flat set of module settings, all kept as strings. It holds template names for each view, the
 * Google map key, the map start setting and coordinates, the Chk flags and a data module id.
 */
namespace ZalneLix.UDM_Pro.Models
{
    public class ModuleSettingsModel
    {
        public string CategoryName { get; set; }
        public string SearchTemplateName { get; set; }
        public string EditTemplateName { get; set; }
        public string MainTemplateName { get; set; }
        public string MapTemplateName { get; set; }
        public string DataTemplateName { get; set; }
        public string GalleryTemplateName { get; set; }       
        public string FilesTemplateName { get; set; }
        public string CategoryListTemplateName { get; set; }
        public string DetailTemplateName { get; set; }
        public string GoogleApi { get; set; }
        /// <summary>
        /// Chk values are strings, not bools, so whoever reads them must compare or parse the
        /// stored text.
        /// </summary>
        public string ChkGoogleMaps { get; set; }
        public string ChkShowSearch { get; set; }
        public string ChkShowCategoryList { get; set; }
        public string ChkShowEditBtn { get; set; }
        public string ChkShowDetailBtn { get; set; }
        public string ChkShowGalleryBtn { get; set; }
        public string ChkShowGalleryModal { get; set; }
        public string ChkPeople { get; set; }
        public string ChkCompany { get; set; }
        public string MapsInitial { get; set; }
        /// <summary>
        /// DataModuleId is a string, unlike the int module ids in the request models, and needs
        /// parsing before numeric use.
        /// </summary>
        public string DataModuleId { get; set; }
        /// <summary>
        /// lat and lng are text and must be converted before any numeric use.
        /// </summary>
        public string lat { get; set; }
        public string lng { get; set; }
    }

}
