// Stand-in for DNN's membership results (DotNetNuke.Security.Membership): what creating a user came to.
namespace DotNetNuke.Security.Membership
{
    public enum UserCreateStatus
    {
        Success,
        DuplicateUserName,
        DuplicateEmail,
        InvalidUserName,
        InvalidPassword,
        UnexpectedError
    }
}
