// Stand-in for DNN's mail enum of the kinds of account messages DNN sends a user.
namespace DotNetNuke.Services.Mail
{
    public enum MessageType
    {
        PasswordReminder,
        ProfileUpdated,
        UserRegistrationAdmin,
        UserRegistrationPrivate,
        UserRegistrationPrivateNoApprovalRequired,
        UserRegistrationPublic,
        UserRegistrationVerified,
        UserUpdatedOwnPassword
    }
}
