// Stand-in for DNN's mail enums: the format, priority and the kinds of account messages DNN sends a user.
namespace DotNetNuke.Services.Mail
{
    public enum MailFormat
    {
        Text,
        Html
    }

    public enum MailPriority
    {
        Normal,
        Low,
        High
    }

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
