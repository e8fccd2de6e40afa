// Stand-in for DNN's UserMembership and UserProfile: a user's membership dates, and its profile values by property name
// (table UserProfile joined to ProfilePropertyDefinition).
using System;
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Users
{
    public enum UserVisibilityMode
    {
        AllUsers = 0,
        MembersOnly = 1,
        AdminOnly = 2,
        FriendsAndGroups = 3
    }

    public class UserMembership
    {
        public DateTime CreatedDate { get; set; }
        public DateTime LastLoginDate { get; set; }
    }

    public class UserProfile
    {
        private readonly DotNetNuke.Entities.Profile.ProfilePropertyDefinitionCollection _properties;

        internal UserProfile(int portalId, int userId)
        {
            _properties = DotNetNuke.Entities.Profile.ProfileController.GetPropertyDefinitionsByPortal(portalId, true, false);
            foreach (DataRow row in HostData.Query("SELECT d.PropertyName, p.PropertyValue FROM {databaseOwner}{objectQualifier}UserProfile p JOIN {databaseOwner}{objectQualifier}ProfilePropertyDefinition d " +
                "ON d.PropertyDefinitionID = p.PropertyDefinitionID WHERE d.PortalID = @p0 AND p.UserID = @p1", portalId, userId).Rows)
            {
                DotNetNuke.Entities.Profile.ProfilePropertyDefinition property = _properties.GetByName((string)row[0]);
                if (property != null)
                {
                    property.PropertyValue = row[1] as string;
                }
            }
        }

        /// <summary>The portal's profile properties, each with the user's value.</summary>
        public DotNetNuke.Entities.Profile.ProfilePropertyDefinitionCollection ProfileProperties
        {
            get { return _properties; }
        }

        public string GetPropertyValue(string propName)
        {
            DotNetNuke.Entities.Profile.ProfilePropertyDefinition property = _properties.GetByName(propName);
            return property == null || property.PropertyValue == null ? string.Empty : property.PropertyValue;
        }
    }
}
