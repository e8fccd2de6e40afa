// Stand-in for DNN's profile provider: the one named by dotnetnuke/profiles in web.config (DNN's own by default),
// reading and writing the UserProfile table.
using System;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework.Providers;

namespace DotNetNuke.Security.Profile
{
    public abstract class ProfileProvider
    {
        public static ProfileProvider Instance()
        {
            return (ProfileProvider)ConfiguredProvider.Create("profiles", typeof(DNNProfileProvider));
        }

        public abstract bool CanEditProviderProperties { get; }

        public abstract void GetUserProfile(ref UserInfo user);

        public abstract void UpdateUserProfile(UserInfo user);
    }

    public class DNNProfileProvider : ProfileProvider
    {
        public override bool CanEditProviderProperties
        {
            get { return true; }
        }

        public override void GetUserProfile(ref UserInfo user)
        {
            ProfilePropertyDefinitionCollection definitions = ProfileController.GetPropertyDefinitionsByPortal(user.IsSuperUser ? -1 : user.PortalID, true, false);
            if (user.UserID > Null.NullInteger)
            {
                IDataReader dr = DataProvider.Instance().GetUserProfile(user.UserID);
                try
                {
                    while (dr.Read())
                    {
                        ProfilePropertyDefinition definition = definitions.GetById(Convert.ToInt32(dr["PropertyDefinitionId"]));
                        if (definition != null)
                        {
                            definition.PropertyValue = Convert.ToString(dr["PropertyValue"]);
                            definition.ProfileVisibility.VisibilityMode = (UserVisibilityMode)Convert.ToInt32(dr["Visibility"]);
                        }
                    }
                }
                finally
                {
                    CBO.CloseDataReader(dr, true);
                }
            }
            user.Profile.ProfileProperties.Clear();
            foreach (ProfilePropertyDefinition definition in definitions)
            {
                if (string.IsNullOrEmpty(definition.PropertyValue) && !string.IsNullOrEmpty(definition.DefaultValue))
                {
                    definition.PropertyValue = definition.DefaultValue;
                }
                user.Profile.ProfileProperties.Add(definition);
            }
            user.Profile.ClearIsDirty();
        }

        public override void UpdateUserProfile(UserInfo user)
        {
            foreach (ProfilePropertyDefinition definition in user.Profile.ProfileProperties)
            {
                if (definition.PropertyValue != null && definition.IsDirty)
                {
                    DataProvider.Instance().UpdateProfileProperty(Null.NullInteger, user.UserID, definition.PropertyDefinitionId, definition.PropertyValue,
                        (int)definition.ProfileVisibility.VisibilityMode, definition.ProfileVisibility.ExtendedVisibilityString(), DateTime.Now);
                }
            }
        }
    }
}
