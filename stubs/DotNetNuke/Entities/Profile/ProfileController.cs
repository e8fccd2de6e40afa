// Stand-in for DNN's profile property definitions: the portal's profile properties (ProfilePropertyDefinition table).
using System.Collections;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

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

        /// <summary>The property's data type: the EntryID of its entry in the "DataType" list.</summary>
        public int DataType { get; set; }
        public bool Visible { get; set; }
        public DotNetNuke.Entities.Users.UserVisibilityMode DefaultVisibility { get; set; }
        public string PropertyValue { get; set; }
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

        public ProfilePropertyDefinition GetByName(string name)
        {
            foreach (ProfilePropertyDefinition definition in List)
            {
                if (definition.PropertyName == name)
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

        /// <summary>The portal's profile properties (the two flags, a copy and deleted ones, change nothing here).</summary>
        public static ProfilePropertyDefinitionCollection GetPropertyDefinitionsByPortal(int portalId, bool clone, bool includeDeleted)
        {
            return GetPropertyDefinitionsByPortal(portalId);
        }

        /// <summary>Stores the user's profile values.</summary>
        public static void UpdateUserProfile(DotNetNuke.Entities.Users.UserInfo user)
        {
            user.Profile.Update(user.UserID);
        }
    }
}
