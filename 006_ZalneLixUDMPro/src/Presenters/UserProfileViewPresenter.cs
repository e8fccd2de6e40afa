/*
 * Fills the user profile view's model from the module's stored settings when the presenter
 * initializes. OnInit checks each expected key in ModuleContext.Settings. When a key is present,
 * it copies the value as a string into the matching UserProfileModel property. An absent key
 * leaves that property as it was, and nothing here writes settings back.
 */
using DotNetNuke.Web.Mvp;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Models;
using ZalneLix.UDM_Pro.Views;

namespace ZalneLix.UDM_Pro.Presenters
{
    public class UserProfileViewPresenter : ModulePresenter<IUserProfileView, UserProfileModel>
    {
        /// <summary>
        /// The constructor only hands the view to ModulePresenter, which exposes it as View.
        /// </summary>
        public UserProfileViewPresenter(IUserProfileView view) : base(view)
        {
        }

        /// <summary>
        /// Each key is handled on its own, so the order of the blocks does not affect the result;
        /// ToString turns each stored setting into the string the model expects.
        /// </summary>
        protected override void OnInit()
        {
            // ContainsKey guards each read, so a setting that was never saved just skips its
            // assignment and leaves the model property unchanged.
            if (ModuleContext.Settings.ContainsKey("ModuleId"))
            {
                // The setting key is ModuleId, but the model property is ActiveModuleId.
                View.Model.ActiveModuleId = ModuleContext.Settings["ModuleId"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("CategoryName"))
            {
                View.Model.CategoryName = ModuleContext.Settings["CategoryName"].ToString();
            }

            // Key and property names differ here: FilterTemplateName feeds SearchTemplateName.
            if (ModuleContext.Settings.ContainsKey("FilterTemplateName"))
            {
                View.Model.SearchTemplateName = ModuleContext.Settings["FilterTemplateName"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("EditTemplateName"))
            {
                View.Model.EditTemplateName = ModuleContext.Settings["EditTemplateName"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("DataTemplateName"))
            {
                View.Model.DataTemplateName = ModuleContext.Settings["DataTemplateName"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("GalleryTemplateName"))
            {
                View.Model.GalleryTemplateName = ModuleContext.Settings["GalleryTemplateName"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("FilesTemplateName"))
            {
                View.Model.FilesTemplateName = ModuleContext.Settings["FilesTemplateName"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("CategoryListTemplateName"))
            {
                View.Model.CategoryListTemplateName = ModuleContext.Settings["CategoryListTemplateName"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("DetailTemplateName"))
            {
                View.Model.DetailTemplateName = ModuleContext.Settings["DetailTemplateName"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("MainTemplateName"))
            {
                View.Model.MainTemplateName = ModuleContext.Settings["MainTemplateName"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("MapTemplateName"))
            {
                View.Model.MapTemplateName = ModuleContext.Settings["MapTemplateName"].ToString();
            }

            // GoogleApi and MapsInitial keep the same name as key and property.
            if (ModuleContext.Settings.ContainsKey("GoogleApi"))
            {
                View.Model.GoogleApi = ModuleContext.Settings["GoogleApi"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("MapsInitial"))
            {
                View.Model.MapsInitial = ModuleContext.Settings["MapsInitial"].ToString();
            }

            // Check-prefixed keys feed Chk-prefixed properties, e.g. CheckGoogleMaps into
            // ChkGoogleMaps.
            if (ModuleContext.Settings.ContainsKey("CheckGoogleMaps"))
            {
                View.Model.ChkGoogleMaps = ModuleContext.Settings["CheckGoogleMaps"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("CheckShowSearch"))
            {
                View.Model.ChkShowSearch = ModuleContext.Settings["CheckShowSearch"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("CheckPeople"))
            {
                View.Model.ChkPeople = ModuleContext.Settings["CheckPeople"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("CheckCompany"))
            {
                View.Model.ChkCompany = ModuleContext.Settings["CheckCompany"].ToString();
            }

            // MapsLat and MapsLng map to the short lat and lng properties.
            if (ModuleContext.Settings.ContainsKey("MapsLat"))
            {
                View.Model.lat = ModuleContext.Settings["MapsLat"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("MapsLng"))
            {
                View.Model.lng = ModuleContext.Settings["MapsLng"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("CheckShowCategoryList"))
            {
                View.Model.ChkShowCategoryList = ModuleContext.Settings["CheckShowCategoryList"].ToString();
            }

            // Button settings use Show keys without a Check prefix, e.g. ShowEditBtn goes into
            // ChkShowEditBtn.
            if (ModuleContext.Settings.ContainsKey("ShowEditBtn"))
            {
                View.Model.ChkShowEditBtn = ModuleContext.Settings["ShowEditBtn"].ToString();
            }

            if (ModuleContext.Settings.ContainsKey("ShowDetailBtn"))
            {
                View.Model.ChkShowDetailBtn = ModuleContext.Settings["ShowDetailBtn"].ToString();
            }

            // ShowGalleryBtn is the last key read; ChkShowGalleryModal and TemplateName receive no
            // setting here and keep their prior values.
            if (ModuleContext.Settings.ContainsKey("ShowGalleryBtn"))
            {
                View.Model.ChkShowGalleryBtn = ModuleContext.Settings["ShowGalleryBtn"].ToString();
            }
        }
    }
}
