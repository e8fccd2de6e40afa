// Stand-in for DNN's profile API: the portal's profile property definitions (ProfilePropertyDefinition table) and a
// user's values of them (UserProfile table).
using System;
using System.Collections;
using System.Data;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Profile
{
    public class ProfilePropertyDefinition
    {
        public int PropertyDefinitionId { get; set; }
        public int PortalId { get; set; }
        public string PropertyCategory { get; set; }
        public string PropertyName { get; set; }
        public int DataType { get; set; }
        public int Length { get; set; }
        public bool Required { get; set; }
        public bool Visible { get; set; }
        public int ViewOrder { get; set; }
        public string DefaultValue { get; set; }
        public string PropertyValue { get; set; }
        public bool Deleted { get; set; }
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
        public static ProfilePropertyDefinitionCollection GetPropertyDefinitionsByPortal(int portalId)
        {
            ProfilePropertyDefinitionCollection definitions = new ProfilePropertyDefinitionCollection();
            foreach (DataRow row in HostData.Query("SELECT * FROM {databaseOwner}{objectQualifier}ProfilePropertyDefinition WHERE PortalID = @p0 AND Deleted = 0 ORDER BY ViewOrder", portalId).Rows)
            {
                definitions.Add(Read(row));
            }
            return definitions;
        }

        /// <summary>Loads the user's profile: the portal's definitions with the user's values.</summary>
        public static void GetUserProfile(ref UserInfo user)
        {
            UserProfile profile = new UserProfile();
            profile.User = user;
            foreach (DataRow row in HostData.Query("SELECT d.*, p.PropertyValue FROM {databaseOwner}{objectQualifier}ProfilePropertyDefinition d " +
                "LEFT JOIN {databaseOwner}{objectQualifier}UserProfile p ON p.PropertyDefinitionID = d.PropertyDefinitionID AND p.UserID = @p0 " +
                "WHERE d.PortalID = @p1 AND d.Deleted = 0 ORDER BY d.ViewOrder", user.UserID, user.PortalID).Rows)
            {
                ProfilePropertyDefinition definition = Read(row);
                definition.PropertyValue = row["PropertyValue"] == DBNull.Value ? null : (string)row["PropertyValue"];
                profile.ProfileProperties.Add(definition);
            }
            user.Profile = profile;
        }

        /// <summary>Saves the values of the user's profile.</summary>
        public static void UpdateUserProfile(UserInfo user)
        {
            foreach (ProfilePropertyDefinition definition in user.Profile.ProfileProperties)
            {
                HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserProfile WHERE UserID = @p0 AND PropertyDefinitionID = @p1; " +
                    "INSERT INTO {databaseOwner}{objectQualifier}UserProfile (UserID, PropertyDefinitionID, PropertyValue, LastUpdatedDate) VALUES (@p0, @p1, @p2, NOW())",
                    user.UserID, definition.PropertyDefinitionId, definition.PropertyValue);
            }
        }

        private static ProfilePropertyDefinition Read(DataRow row)
        {
            ProfilePropertyDefinition definition = new ProfilePropertyDefinition();
            definition.PropertyDefinitionId = (int)row["PropertyDefinitionID"];
            definition.PortalId = (int)row["PortalID"];
            definition.PropertyCategory = (string)row["PropertyCategory"];
            definition.PropertyName = (string)row["PropertyName"];
            definition.DataType = (int)row["DataType"];
            definition.Length = (int)row["Length"];
            definition.Required = Convert.ToBoolean(row["Required"]);
            definition.Visible = Convert.ToBoolean(row["Visible"]);
            definition.ViewOrder = (int)row["ViewOrder"];
            definition.DefaultValue = row["DefaultValue"] == DBNull.Value ? null : (string)row["DefaultValue"];
            return definition;
        }

        public static ProfilePropertyDefinitionCollection GetPropertyDefinitionsByPortal(int portalId, bool clone, bool includeDeleted)
        {
            return GetPropertyDefinitionsByPortal(portalId);
        }

        /// <summary>Saves the values of the properties given as the user's profile, and gives the user back.</summary>
        public static UserInfo UpdateUserProfile(UserInfo user, ProfilePropertyDefinitionCollection profileProperties)
        {
            foreach (ProfilePropertyDefinition property in profileProperties)
            {
                user.Profile.SetProfileProperty(property.PropertyName, property.PropertyValue);
            }
            UpdateUserProfile(user);
            return user;
        }
    }
}
