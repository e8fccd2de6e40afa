// Stand-in for DNN's UserMembership and UserProfile: a user's sign-in data, and its profile properties, by the names
// of the portal's profile property definitions (ProfilePropertyDefinition and UserProfile tables).
using System;
using System.Data;
using DotNetNuke.Data;
using DotNetNuke.Entities.Profile;

namespace DotNetNuke.Entities.Users
{
    public class UserMembership
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool Approved { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime LastActivityDate { get; set; }
        public DateTime LastLockoutDate { get; set; }
        public DateTime LastLoginDate { get; set; }
        public DateTime LastPasswordChangeDate { get; set; }

        public bool LockedOut { get; set; }
        public bool UpdatePassword { get; set; }
        public string PasswordQuestion { get; set; }
        public string PasswordAnswer { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class UserProfile
    {
        private int _portalId = -1;

        public UserProfile()
        {
            ProfileProperties = new ProfilePropertyDefinitionCollection();
        }

        public UserInfo User { get; set; }

        /// <summary>The portal's property definitions, each with the user's value.</summary>
        public ProfilePropertyDefinitionCollection ProfileProperties { get; private set; }

        /// <summary>Gives the profile the portal's property definitions, empty.</summary>
        public void InitialiseProfile(int portalId)
        {
            _portalId = portalId;
            ProfileProperties = ProfileController.GetPropertyDefinitionsByPortal(portalId);
            foreach (ProfilePropertyDefinition property in ProfileProperties)
            {
                // Values start empty here. DNN's InitialiseProfile(portalId) starts each property
                // at its definition's default value instead.
                property.PropertyValue = string.Empty;
            }
        }

        public ProfilePropertyDefinition GetProperty(string propName)
        {
            return ProfileProperties.GetByName(propName);
        }

        public string GetPropertyValue(string propName)
        {
            ProfilePropertyDefinition property = GetProperty(propName);
            return property == null || property.PropertyValue == null ? string.Empty : property.PropertyValue;
        }

        /// <summary>Sets a property that the portal defines; others are not kept, as DNN keeps only defined ones.</summary>
        public void SetProfileProperty(string propName, string propValue)
        {
            ProfilePropertyDefinition property = GetProperty(propName);
            if (property != null)
            {
                property.PropertyValue = propValue;
            }
        }

        /// <summary>Reads the user's stored values.</summary>
        internal void Load(int portalId, int userId)
        {
            InitialiseProfile(portalId);
            foreach (DataRow row in HostData.Query("SELECT d.PropertyName, p.PropertyValue FROM {databaseOwner}{objectQualifier}UserProfile p JOIN {databaseOwner}{objectQualifier}ProfilePropertyDefinition d " +
                "ON d.PropertyDefinitionID = p.PropertyDefinitionID WHERE d.PortalID = @p0 AND p.UserID = @p1", portalId, userId).Rows)
            {
                SetProfileProperty((string)row[0], row[1] == DBNull.Value ? string.Empty : (string)row[1]);
            }
        }

        /// <summary>Stores the values that are set.</summary>
        internal void Save(int userId)
        {
            foreach (ProfilePropertyDefinition property in ProfileProperties)
            {
                if (!string.IsNullOrEmpty(property.PropertyValue))
                {
                    HostData.Execute("INSERT INTO {databaseOwner}{objectQualifier}UserProfile (UserID, PropertyDefinitionID, PropertyValue) SELECT @p0, PropertyDefinitionID, @p1 " +
                        "FROM {databaseOwner}{objectQualifier}ProfilePropertyDefinition WHERE PortalID = @p2 AND PropertyName = @p3", userId, property.PropertyValue, _portalId, property.PropertyName);
                }
            }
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
        public TimeZoneInfo PreferredTimeZone
        {
            get
            {
                string id = GetPropertyValue("PreferredTimeZone");
                return string.IsNullOrEmpty(id) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(id);
            }
        }

        public string FirstName { get { return GetPropertyValue("FirstName"); } set { SetProfileProperty("FirstName", value); } }
        public string LastName { get { return GetPropertyValue("LastName"); } set { SetProfileProperty("LastName", value); } }
        public string Unit { get { return GetPropertyValue("Unit"); } set { SetProfileProperty("Unit", value); } }
        public string Street { get { return GetPropertyValue("Street"); } set { SetProfileProperty("Street", value); } }
        public string City { get { return GetPropertyValue("City"); } set { SetProfileProperty("City", value); } }
        public string Region { get { return GetPropertyValue("Region"); } set { SetProfileProperty("Region", value); } }
        public string Country { get { return GetPropertyValue("Country"); } set { SetProfileProperty("Country", value); } }
        public string PostalCode { get { return GetPropertyValue("PostalCode"); } set { SetProfileProperty("PostalCode", value); } }
        public string Telephone { get { return GetPropertyValue("Telephone"); } set { SetProfileProperty("Telephone", value); } }
        public string Cell { get { return GetPropertyValue("Cell"); } set { SetProfileProperty("Cell", value); } }
        public string Fax { get { return GetPropertyValue("Fax"); } set { SetProfileProperty("Fax", value); } }
        public string Website { get { return GetPropertyValue("Website"); } set { SetProfileProperty("Website", value); } }
        public string IM { get { return GetPropertyValue("IM"); } set { SetProfileProperty("IM", value); } }
        public string PreferredLocale { get { return GetPropertyValue("PreferredLocale"); } set { SetProfileProperty("PreferredLocale", value); } }

        /// <summary>The time zone as an offset in minutes (DNN 4).</summary>
        public int TimeZone
        {
            get
            {
                string value = GetPropertyValue("TimeZone");
                return string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
            }
            set { SetProfileProperty("TimeZone", value.ToString()); }
        }

        public void ClearIsDirty()
        {
            foreach (ProfilePropertyDefinition property in ProfileProperties)
            {
                property.ClearIsDirty();
            }
        }
    }
}
