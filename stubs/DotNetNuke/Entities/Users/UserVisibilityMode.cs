// Stand-in for DNN's UserVisibilityMode: who may see a profile property.
namespace DotNetNuke.Entities.Users
{
    public enum UserVisibilityMode
    {
        AllUsers = 0,
        MembersOnly = 1,
        AdminOnly = 2,
        FriendsAndGroups = 3
    }
}
