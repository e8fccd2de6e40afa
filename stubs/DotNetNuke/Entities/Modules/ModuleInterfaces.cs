// Stand-ins for DNN's module bases and contracts: a module control over users, export/import and search content.
using DotNetNuke.Services.Search;

namespace DotNetNuke.Entities.Modules
{
    public class UserModuleBase : PortalModuleBase
    {
        private DotNetNuke.Entities.Users.UserInfo _user;

        /// <summary>The user that the control edits: the one of the address's UserId where an administrator asks for it, else the signed-in user.</summary>
        public DotNetNuke.Entities.Users.UserInfo User
        {
            get
            {
                if (_user == null)
                {
                    int userId;
                    if (int.TryParse(Request.QueryString["UserId"], out userId) && userId != UserInfo.UserID
                        && (UserInfo.IsSuperUser || UserInfo.UserID == PortalSettings.AdministratorId))
                    {
                        _user = new DotNetNuke.Entities.Users.UserController().GetUser(PortalId, userId);
                    }
                    else
                    {
                        _user = UserInfo;
                    }
                }
                return _user;
            }
            set { _user = value; }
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
