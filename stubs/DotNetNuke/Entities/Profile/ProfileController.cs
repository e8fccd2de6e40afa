// Stand-in for DNN's profile property definitions (table ProfilePropertyDefinition) and a user's profile values
// (table UserProfile), read and written through the configured profile provider.
using System;
using System.Collections;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;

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

namespace DotNetNuke.Entities.Profile
{
    public class ProfileVisibility
    {
        public ProfileVisibility()
        {
        }

        public ProfileVisibility(int portalId, string extendedVisibility)
        {
            ExtendedVisibility = extendedVisibility ?? "";
        }

        public UserVisibilityMode VisibilityMode { get; set; }

        private string ExtendedVisibility { get; set; }

        public string ExtendedVisibilityString()
        {
            return ExtendedVisibility ?? "";
        }
    }

    public class ProfilePropertyDefinition
    {
        private string _propertyValue;

        public ProfilePropertyDefinition()
        {
            PropertyDefinitionId = Null.NullInteger;
            ProfileVisibility = new ProfileVisibility();
        }

        public int PropertyDefinitionId { get; set; }
        public int PortalId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyCategory { get; set; }
        public string DefaultValue { get; set; }
        public int ViewOrder { get; set; }
        public bool Visible { get; set; }
        public bool Required { get; set; }
        public int DataType { get; set; }
        public ProfileVisibility ProfileVisibility { get; set; }
        public bool IsDirty { get; private set; }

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

        public void ClearIsDirty()
        {
            IsDirty = false;
        }

        public ProfilePropertyDefinition Clone()
        {
            ProfilePropertyDefinition clone = (ProfilePropertyDefinition)MemberwiseClone();
            clone.ProfileVisibility = new ProfileVisibility(PortalId, ProfileVisibility.ExtendedVisibilityString());
            clone.ProfileVisibility.VisibilityMode = ProfileVisibility.VisibilityMode;
            return clone;
        }
    }

    public class ProfilePropertyDefinitionCollection : CollectionBase
    {
        public ProfilePropertyDefinition this[int index]
        {
            get { return (ProfilePropertyDefinition)List[index]; }
        }

        public ProfilePropertyDefinition this[string name]
        {
            get { return GetByName(name); }
        }

        public int Add(ProfilePropertyDefinition value)
        {
            return List.Add(value);
        }

        public ProfilePropertyDefinition GetById(int id)
        {
            foreach (ProfilePropertyDefinition definition in List)
            {
                if (definition.PropertyDefinitionId == id)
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
            return GetPropertyDefinitionsByPortal(portalId, true, false);
        }

        /// <summary>The portal's property definitions (copies, so values can be set on them).</summary>
        public static ProfilePropertyDefinitionCollection GetPropertyDefinitionsByPortal(int portalId, bool clone, bool includeDeleted)
        {
            ProfilePropertyDefinitionCollection definitions = new ProfilePropertyDefinitionCollection();
            DataTable table = HostData.Query("SELECT PropertyDefinitionID AS PropertyDefinitionId, PortalID AS PortalId, PropertyName, PropertyCategory, DefaultValue, ViewOrder, Visible, Required, DataType " +
                "FROM {databaseOwner}{objectQualifier}ProfilePropertyDefinition WHERE (PortalID = @p0 OR (PortalID IS NULL AND @p0 = -1)) AND (Deleted = 0 OR @p1 = 1) ORDER BY ViewOrder", portalId, includeDeleted ? 1 : 0);
            foreach (ProfilePropertyDefinition definition in CBO.FillCollection(table.CreateDataReader(), typeof(ProfilePropertyDefinition)))
            {
                definition.ClearIsDirty();
                definitions.Add(definition);
            }
            return definitions;
        }

        /// <summary>Adds a definition to its portal and returns its id.</summary>
        public static int AddPropertyDefinition(ProfilePropertyDefinition definition)
        {
            DataTable table = HostData.Query("INSERT INTO {databaseOwner}{objectQualifier}ProfilePropertyDefinition (PortalID, PropertyName, PropertyCategory, DefaultValue, ViewOrder, Visible, Required, DataType, Deleted) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, 0); SELECT LAST_INSERT_ID()", definition.PortalId, definition.PropertyName, definition.PropertyCategory ?? "",
                definition.DefaultValue, definition.ViewOrder, definition.Visible, definition.Required, definition.DataType);
            definition.PropertyDefinitionId = Convert.ToInt32(table.Rows[0][0]);
            return definition.PropertyDefinitionId;
        }

        /// <summary>Fills the user's profile through the configured profile provider.</summary>
        public static void GetUserProfile(ref UserInfo user)
        {
            DotNetNuke.Security.Profile.ProfileProvider.Instance().GetUserProfile(ref user);
        }

        /// <summary>Saves the user's changed profile values through the configured profile provider.</summary>
        public static void UpdateUserProfile(UserInfo user)
        {
            DotNetNuke.Security.Profile.ProfileProvider.Instance().UpdateUserProfile(user);
        }
    }
}
