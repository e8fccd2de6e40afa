// Stand-in for DNN's profile API: the portal's profile property definitions (ProfilePropertyDefinition table) and a
// user's values of them (UserProfile table).
using System;
using System.Collections;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Profile
{
    public class ProfilePropertyDefinition
    {
        public int PropertyDefinitionID { get; set; }
        public int PortalID { get; set; }
        public string PropertyCategory { get; set; }
        public string PropertyName { get; set; }
        public bool Required { get; set; }
        public int ViewOrder { get; set; }
        public int DataType { get; set; }
        public int Length { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }
        public string DefaultValue { get; set; }

        private string _propertyValue;

        /// <summary>The user's value; setting another value marks the property changed (IsDirty).</summary>
        public string PropertyValue
        {
            get { return _propertyValue; }
            set
            {
                if (_propertyValue != value)
                {
                    IsDirty = true;
                }
                _propertyValue = value;
            }
        }

        /// <summary>DNN's name of the id.</summary>
        public int PropertyDefinitionId
        {
            get { return PropertyDefinitionID; }
            set { PropertyDefinitionID = value; }
        }

        public bool IsDirty { get; private set; }

        public void ClearIsDirty()
        {
            IsDirty = false;
        }

        private ProfileVisibility _profileVisibility;

        public ProfileVisibility ProfileVisibility
        {
            get { return _profileVisibility ?? (_profileVisibility = new ProfileVisibility()); }
            set { _profileVisibility = value; }
        }
        public DotNetNuke.Entities.Users.UserVisibilityMode DefaultVisibility { get; set; }
    }

    public class ProfileVisibility
    {
        private string _extendedVisibility = string.Empty;

        public ProfileVisibility()
        {
        }

        /// <summary>
        /// The portal id is ignored here and the string is kept exactly as given, so
        /// ExtendedVisibilityString returns it unchanged; DNN parses it into role and relationship
        /// lists and rebuilds the string from them.
        /// </summary>
        public ProfileVisibility(int portalId, string extendedVisibility)
        {
            _extendedVisibility = extendedVisibility ?? string.Empty;
        }

        public UserVisibilityMode VisibilityMode { get; set; }

        public string ExtendedVisibilityString()
        {
            return _extendedVisibility;
        }
    }

    public class ProfilePropertyDefinitionCollection : CollectionBase
    {
        public void Add(ProfilePropertyDefinition value)
        {
            List.Add(value);
        }

        public ProfilePropertyDefinition this[int index]
        {
            get { return (ProfilePropertyDefinition)List[index]; }
        }

        public ProfilePropertyDefinition this[string name]
        {
            get { return GetByName(name); }
        }

        public ProfilePropertyDefinition GetById(int id)
        {
            foreach (ProfilePropertyDefinition definition in List)
            {
                if (definition.PropertyDefinitionID == id)
                {
                    return definition;
                }
            }
            return null;
        }

        public ProfilePropertyDefinition GetByName(string name)
        {
            foreach (ProfilePropertyDefinition definition in List)
            {
                if (string.Equals(definition.PropertyName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return definition;
                }
            }
            return null;
        }
    }

    public class ProfileController
    {
        /// <summary>The portal's profile properties in their view order.</summary>
        public static ProfilePropertyDefinitionCollection GetPropertyDefinitionsByPortal(int portalId)
        {
            ProfilePropertyDefinitionCollection definitions = new ProfilePropertyDefinitionCollection();
            foreach (ProfilePropertyDefinition definition in CBO.FillCollection(HostData.Query("SELECT * FROM {databaseOwner}{objectQualifier}ProfilePropertyDefinition " +
                "WHERE PortalID = @p0 ORDER BY ViewOrder", portalId).CreateDataReader(), typeof(ProfilePropertyDefinition)))
            {
                definitions.Add(definition);
            }
            return definitions;
        }

        /// <summary>
        /// Here clone and includeDeleted are ignored, so the definitions are always newly read and
        /// deleted ones are included; DNN leaves deleted definitions out when includeDeleted is
        /// false.
        /// </summary>
        public static ProfilePropertyDefinitionCollection GetPropertyDefinitionsByPortal(int portalId, bool clone, bool includeDeleted)
        {
            return GetPropertyDefinitionsByPortal(portalId);
        }

        /// <summary>Loads the user's profile through the configured profile provider.</summary>
        public static void GetUserProfile(ref UserInfo user)
        {
            DotNetNuke.Security.Profile.ProfileProvider.Instance().GetUserProfile(ref user);
        }

        /// <summary>Saves the user's profile through the configured profile provider.</summary>
        public static void UpdateUserProfile(UserInfo user)
        {
            DotNetNuke.Security.Profile.ProfileProvider.Instance().UpdateUserProfile(user);
        }

        /// <summary>Loads the user's profile: the portal's definitions with the user's values (DNN's own provider).</summary>
        internal static void ReadUserProfile(ref UserInfo user)
        {
            UserProfile profile = new UserProfile();
            profile.User = user;
            profile.Load(user.PortalID, user.UserID);
            user.Profile = profile;
        }

        /// <summary>Saves the values of the user's profile (DNN's own provider).</summary>
        internal static void WriteUserProfile(UserInfo user)
        {
            foreach (ProfilePropertyDefinition definition in user.Profile.ProfileProperties)
            {
                // Every property is rewritten here, changed or not, and only its value is stored;
                // DNN's own provider writes only changed properties with a value, and it also
                // stores their visibility and update date.
                HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserProfile WHERE UserID = @p0 AND PropertyDefinitionID = @p1; " +
                    "INSERT INTO {databaseOwner}{objectQualifier}UserProfile (UserID, PropertyDefinitionID, PropertyValue) VALUES (@p0, @p1, @p2)",
                    user.UserID, definition.PropertyDefinitionID, definition.PropertyValue);
            }
        }

        /// <summary>
        /// Saves the values of the properties given as the user's profile, and gives the user back. A new first or last
        /// name is the user's too: the user is then saved (with its profile) through the membership provider.
        /// </summary>
        public static UserInfo UpdateUserProfile(UserInfo user, ProfilePropertyDefinitionCollection profileProperties)
        {
            bool updateUser = false;
            foreach (ProfilePropertyDefinition property in profileProperties)
            {
                string value = property.PropertyValue ?? string.Empty;
                if (string.Equals(property.PropertyName, "FirstName", StringComparison.OrdinalIgnoreCase) && value != (user.FirstName ?? string.Empty))
                {
                    user.FirstName = value;
                    updateUser = true;
                }
                if (string.Equals(property.PropertyName, "LastName", StringComparison.OrdinalIgnoreCase) && value != (user.LastName ?? string.Empty))
                {
                    user.LastName = value;
                    updateUser = true;
                }
                user.Profile.SetProfileProperty(property.PropertyName, property.PropertyValue);
            }
            if (updateUser)
            {
                UserController.UpdateUser(user.PortalID, user);
            }
            else
            {
                UpdateUserProfile(user);
            }
            return user;
        }
    }
}

namespace DotNetNuke.Entities.Users
{
    public enum UserVisibilityMode
    {
        AllUsers = 0,
        MembersOnly = 1,
        AdminOnly = 2,
        FriendsAndGroups = 3
    }
}
