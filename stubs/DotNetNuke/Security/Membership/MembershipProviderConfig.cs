// Stand-in for DNN's membership: the outcome of creating a user, and the membership provider's settings (web.config's
// system.web/membership provider attribute minRequiredPasswordLength; DNN's own default 7 where unset).
using System.Configuration;
using System.Web.Configuration;

namespace DotNetNuke.Security.Membership
{
    public enum UserCreateStatus
    {
        AddUser = 0,
        UsernameAlreadyExists = 1,
        UserAlreadyRegistered = 2,
        DuplicateEmail = 3,
        DuplicateProviderUserKey = 4,
        DuplicateUserName = 5,
        InvalidAnswer = 6,
        InvalidEmail = 7,
        InvalidPassword = 8,
        InvalidProviderUserKey = 9,
        InvalidQuestion = 10,
        InvalidUserName = 11,
        ProviderError = 12,
        Success = 13,
        UnexpectedError = 14,
        UserRejected = 15,
        PasswordMismatch = 16,
        AddUserToPortal = 17
    }

    public class MembershipProviderConfig
    {
        public static int MinPasswordLength
        {
            get
            {
                MembershipSection section = DotNetNuke.Framework.Providers.ProviderConfiguration.GetSection("system.web/membership") as MembershipSection;
                if (section != null && section.Providers[section.DefaultProvider] != null)
                {
                    string length = section.Providers[section.DefaultProvider].Parameters["minRequiredPasswordLength"];
                    if (length != null)
                    {
                        return int.Parse(length);
                    }
                }
                return 7;
            }
        }
    }
}
