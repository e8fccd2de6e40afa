// Stand-in for DNN's profile property definitions: the portal's profile properties (table ProfilePropertyDefinition),
// their data type (an entry of the "DataType" list) and default visibility.
using System.Collections;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Profile
{
    public class ProfilePropertyDefinition
    {
        public int PropertyDefinitionId { get; set; }
        public int PortalId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyCategory { get; set; }
        public int DataType { get; set; }
        public int ViewOrder { get; set; }
        public bool Visible { get; set; }
        public bool Required { get; set; }
        public UserVisibilityMode DefaultVisibility { get; set; }
        public string PropertyValue { get; set; }
    }

    public class ProfilePropertyDefinitionCollection : CollectionBase
    {
        public ProfilePropertyDefinition this[int index]
        {
            get { return (ProfilePropertyDefinition)List[index]; }
        }

        public int Add(ProfilePropertyDefinition value)
        {
            return List.Add(value);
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
        /// <summary>The portal's profile properties in their view order (the two flags, clone and hidden ones, change nothing here).</summary>
        public static ProfilePropertyDefinitionCollection GetPropertyDefinitionsByPortal(int portalId, bool clone, bool includeDeleted)
        {
            ProfilePropertyDefinitionCollection definitions = new ProfilePropertyDefinitionCollection();
            foreach (ProfilePropertyDefinition definition in CBO.FillCollection(HostData.Query("SELECT PropertyDefinitionID AS PropertyDefinitionId, PortalID AS PortalId, PropertyName, " +
                "PropertyCategory, DataType, ViewOrder, Visible, Required, DefaultVisibility FROM {databaseOwner}{objectQualifier}ProfilePropertyDefinition WHERE PortalID = @p0 ORDER BY ViewOrder",
                portalId).CreateDataReader(), typeof(ProfilePropertyDefinition)))
            {
                definitions.Add(definition);
            }
            return definitions;
        }
    }
}
