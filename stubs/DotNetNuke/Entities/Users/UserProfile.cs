// Stand-in for DNN's UserProfile: the user's profile values, one property definition each.
using DotNetNuke.Entities.Profile;

namespace DotNetNuke.Entities.Users
{
    public class UserProfile
    {
        private ProfilePropertyDefinitionCollection _profileProperties = new ProfilePropertyDefinitionCollection();

        public ProfilePropertyDefinitionCollection ProfileProperties
        {
            get { return _profileProperties; }
        }

        public string GetPropertyValue(string propName)
        {
            ProfilePropertyDefinition definition = _profileProperties[propName];
            return definition == null ? string.Empty : definition.PropertyValue;
        }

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
    }
}
