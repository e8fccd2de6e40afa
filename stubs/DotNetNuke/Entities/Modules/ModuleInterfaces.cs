// Stand-ins for DNN's module bases and contracts: a module control over users, export/import and search content.
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Search;

namespace DotNetNuke.Entities.Modules
{
    public class UserModuleBase : PortalModuleBase
    {

        /// <summary>The user the control works on: the signed-in user.</summary>
        public UserInfo User
        {
            get { return UserController.GetCurrentUserInfo(); }
        }
    }

    public interface IPortable
    {
        string ExportModule(int ModuleID);

        void ImportModule(int ModuleID, string Content, string Version, int UserID);
    }

    public interface ISearchable
    {
        SearchItemInfoCollection GetSearchItems(ModuleInfo ModInfo);
    }
}

namespace DotNetNuke.Services.Search
{
    public class SearchItemInfoCollection : System.Collections.CollectionBase
    {
    }
}
