// Stand-in for DNN's UserMembership and UserProfile: a user's sign-in data, and its profile properties, by the names
// of the portal's profile property definitions (ProfilePropertyDefinition and UserProfile tables).
using System.Collections;
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Users
{
    public class UserMembership
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool Approved { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public System.DateTime LastLoginDate { get; set; }
    }

    public class UserProfile
    {
        private readonly Hashtable _values = new Hashtable();
        private int _portalId = -1;

        /// <summary>Gives the profile the portal's property definitions, empty.</summary>
        public void InitialiseProfile(int portalId)
        {
            _portalId = portalId;
            _values.Clear();
            foreach (DataRow row in HostData.Query("SELECT PropertyName FROM {databaseOwner}{objectQualifier}ProfilePropertyDefinition WHERE PortalID = @p0", portalId).Rows)
            {
                _values[(string)row[0]] = string.Empty;
            }
        }

        public string GetPropertyValue(string propName)
        {
            return (string)_values[propName] ?? string.Empty;
        }

        /// <summary>Sets a property that the portal defines; others are not kept, as DNN keeps only defined ones.</summary>
        public void SetProfileProperty(string propName, string propValue)
        {
            if (_values.ContainsKey(propName))
            {
                _values[propName] = propValue;
            }
        }

        /// <summary>Reads the user's stored values.</summary>
        internal void Load(int portalId, int userId)
        {
            InitialiseProfile(portalId);
            foreach (DataRow row in HostData.Query("SELECT d.PropertyName, p.PropertyValue FROM {databaseOwner}{objectQualifier}UserProfile p JOIN {databaseOwner}{objectQualifier}ProfilePropertyDefinition d " +
                "ON d.PropertyDefinitionID = p.PropertyDefinitionID WHERE d.PortalID = @p0 AND p.UserID = @p1", portalId, userId).Rows)
            {
                _values[(string)row[0]] = row[1] == System.DBNull.Value ? string.Empty : (string)row[1];
            }
        }

        /// <summary>Stores the values that are set.</summary>
        internal void Save(int userId)
        {
            foreach (DictionaryEntry value in _values)
            {
                if (!string.IsNullOrEmpty((string)value.Value))
                {
                    HostData.Execute("INSERT INTO {databaseOwner}{objectQualifier}UserProfile (UserID, PropertyDefinitionID, PropertyValue) SELECT @p0, PropertyDefinitionID, @p1 " +
                        "FROM {databaseOwner}{objectQualifier}ProfilePropertyDefinition WHERE PortalID = @p2 AND PropertyName = @p3", userId, value.Value, _portalId, value.Key);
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

        /// <summary>The portal's profile properties, each with the user's value.</summary>
        public DotNetNuke.Entities.Profile.ProfilePropertyDefinitionCollection ProfileProperties
        {
            get
            {
                DotNetNuke.Entities.Profile.ProfilePropertyDefinitionCollection properties = DotNetNuke.Entities.Profile.ProfileController.GetPropertyDefinitionsByPortal(_portalId);
                foreach (DotNetNuke.Entities.Profile.ProfilePropertyDefinition property in properties)
                {
                    property.PropertyValue = GetPropertyValue(property.PropertyName);
                }
                return properties;
            }
        }

        /// <summary>Stores the values that are set in place of the user's stored ones.</summary>
        internal void Update(int userId)
        {
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserProfile WHERE UserID = @p0", userId);
            Save(userId);
        }
    }
}
