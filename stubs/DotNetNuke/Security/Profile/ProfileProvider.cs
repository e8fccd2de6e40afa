// Stand-in for DNN's profile provider: the one named by dotnetnuke/profiles in web.config (DNN's own by default),
// reading and writing the UserProfile table.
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
            ProfileController.ReadUserProfile(ref user);
            user.Profile.ClearIsDirty();
        }

        public override void UpdateUserProfile(UserInfo user)
        {
            ProfileController.WriteUserProfile(user);
        }
    }
}
