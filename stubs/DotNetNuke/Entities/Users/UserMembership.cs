// Stand-in for DNN's UserMembership and UserProfile: a user's sign-in data and membership state, and its profile
// properties, one a property definition of the portal (ProfilePropertyDefinition and UserProfile tables).
using System;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Profile;

namespace DotNetNuke.Entities.Users
{
    public class UserMembership
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool Approved { get; set; }
        public bool LockedOut { get; set; }
        public bool UpdatePassword { get; set; }
        public bool IsDeleted { get; set; }
        public string PasswordQuestion { get; set; }
        public string PasswordAnswer { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastLoginDate { get; set; }
        public DateTime LastLockoutDate { get; set; }
        public DateTime LastPasswordChangeDate { get; set; }
    }

    public class UserProfile
    {
        private readonly ProfilePropertyDefinitionCollection _profileProperties = new ProfilePropertyDefinitionCollection();
        private int _portalId = -1;

        public ProfilePropertyDefinitionCollection ProfileProperties
        {
            get { return _profileProperties; }
        }

        /// <summary>Gives the profile the portal's property definitions, empty.</summary>
        public void InitialiseProfile(int portalId)
        {
            _portalId = portalId;
            _profileProperties.Clear();
            foreach (ProfilePropertyDefinition definition in ProfileController.GetPropertyDefinitionsByPortal(portalId, true, false))
            {
                _profileProperties.Add(definition);
            }
        }

        public string GetPropertyValue(string propName)
        {
            ProfilePropertyDefinition definition = _profileProperties[propName];
            return definition == null ? string.Empty : definition.PropertyValue ?? string.Empty;
        }

        /// <summary>Sets a property that the portal defines; others are not kept, as DNN keeps only defined ones.</summary>
        public void SetProfileProperty(string propName, string propValue)
        {
            ProfilePropertyDefinition definition = _profileProperties[propName];
            if (definition != null)
            {
                definition.PropertyValue = propValue;
            }
        }

        public void ClearIsDirty()
        {
            foreach (ProfilePropertyDefinition definition in _profileProperties)
            {
                definition.ClearIsDirty();
            }
        }

        /// <summary>Stores the values that are set.</summary>
        internal void Save(int userId)
        {
            foreach (ProfilePropertyDefinition definition in _profileProperties)
            {
                if (!string.IsNullOrEmpty(definition.PropertyValue))
                {
                    DotNetNuke.Data.DataProvider.Instance().UpdateProfileProperty(Null.NullInteger, userId, definition.PropertyDefinitionId, definition.PropertyValue,
                        (int)definition.ProfileVisibility.VisibilityMode, definition.ProfileVisibility.ExtendedVisibilityString(), DateTime.Now);
                }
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
    }
}
