// Stand-in for DNN's UserProfile: a user's profile property values, by name.
using DotNetNuke.Entities.Profile;

namespace DotNetNuke.Entities.Users
{
    public class UserProfile
    {
        public UserProfile()
        {
            ProfileProperties = new ProfilePropertyDefinitionCollection();
        }

        public UserInfo User { get; set; }

        public ProfilePropertyDefinitionCollection ProfileProperties { get; private set; }

        public ProfilePropertyDefinition GetProperty(string propertyName)
        {
            return ProfileProperties.GetByName(propertyName);
        }

        public string GetPropertyValue(string propertyName)
        {
            ProfilePropertyDefinition property = GetProperty(propertyName);
            return property == null || property.PropertyValue == null ? string.Empty : property.PropertyValue;
        }

        /// <summary>Sets the value of one of the portal's properties (a name the portal has not is left alone).</summary>
        public void SetProfileProperty(string propertyName, string propertyValue)
        {
            ProfilePropertyDefinition property = GetProperty(propertyName);
            if (property != null)
            {
                property.PropertyValue = propertyValue;
            }
        }

        public string FirstName
        {
            get { return GetPropertyValue("FirstName"); }
            set { SetProfileProperty("FirstName", value); }
        }

        public string LastName
        {
            get { return GetPropertyValue("LastName"); }
            set { SetProfileProperty("LastName", value); }
        }

        public string Street
        {
            get { return GetPropertyValue("Street"); }
            set { SetProfileProperty("Street", value); }
        }

        public string City
        {
            get { return GetPropertyValue("City"); }
            set { SetProfileProperty("City", value); }
        }

        public string Region
        {
            get { return GetPropertyValue("Region"); }
            set { SetProfileProperty("Region", value); }
        }

        public string Country
        {
            get { return GetPropertyValue("Country"); }
            set { SetProfileProperty("Country", value); }
        }

        public string PostalCode
        {
            get { return GetPropertyValue("PostalCode"); }
            set { SetProfileProperty("PostalCode", value); }
        }

        public string Telephone
        {
            get { return GetPropertyValue("Telephone"); }
            set { SetProfileProperty("Telephone", value); }
        }

        /// <summary>The address of the user's photo (its Photo property's file), or DNN's no-avatar image.</summary>
        public string PhotoURL
        {
            get
            {
                int fileId;
                DotNetNuke.Services.FileSystem.IFileInfo file = int.TryParse(GetPropertyValue("Photo"), out fileId) ? new DotNetNuke.Services.FileSystem.FileManager().GetFile(fileId) : null;
                return file == null ? DotNetNuke.Common.Globals.ApplicationPath + "/images/no_avatar.gif" : DotNetNuke.Common.Globals.ApplicationPath + "/Portals/" + file.PortalId + "/" + file.Folder + file.FileName;
            }
        }

        /// <summary>The user's time zone (property PreferredTimeZone, a time zone id; UTC when unset).</summary>
        public System.TimeZoneInfo PreferredTimeZone
        {
            get
            {
                string id = GetPropertyValue("PreferredTimeZone");
                return string.IsNullOrEmpty(id) ? System.TimeZoneInfo.Utc : System.TimeZoneInfo.FindSystemTimeZoneById(id);
            }
        }

        public string PreferredLocale
        {
            get { return GetPropertyValue("PreferredLocale"); }
            set { SetProfileProperty("PreferredLocale", value); }
        }

        /// <summary>Gives the profile the portal's property definitions, without values.</summary>
        public void InitialiseProfile(int portalId)
        {
            ProfileProperties = DotNetNuke.Entities.Profile.ProfileController.GetPropertyDefinitionsByPortal(portalId);
        }

        public string Unit { get { return GetPropertyValue("Unit"); } set { SetProfileProperty("Unit", value); } }
        public string Cell { get { return GetPropertyValue("Cell"); } set { SetProfileProperty("Cell", value); } }
        public string Fax { get { return GetPropertyValue("Fax"); } set { SetProfileProperty("Fax", value); } }
        public string Website { get { return GetPropertyValue("Website"); } set { SetProfileProperty("Website", value); } }
        public string IM { get { return GetPropertyValue("IM"); } set { SetProfileProperty("IM", value); } }

        /// <summary>The time zone as an offset in minutes (DNN 4; property TimeZone, 0 when unset).</summary>
        public int TimeZone
        {
            get
            {
                string value = GetPropertyValue("TimeZone");
                return string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
            }
            set { SetProfileProperty("TimeZone", value.ToString()); }
        }
    }
}
