using ZalneLix.UMS_Pro.Components.QueryAndActions;
using ZalneLix.UMS_Pro.Entities;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// Extended user profile data. Some methods return open data readers, and the caller must
    /// dispose them.
    /// </summary>
    public class UserProfileRepository : EntityRepository<UserProfileInfo>, IUserProfileRepository
    {
        /// <summary>
        /// The reader keeps its connection open until the caller disposes it.
        /// </summary>
        public IDataReader GetUserProfileByUserId(int userId, int portalId)
        {
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(ConnectionString,
                DotNetNuke.Common.Utilities.Config.GetDataBaseOwner() +
                DotNetNuke.Common.Utilities.Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_EUP_GetProfileByUserId", new object[] { userId, portalId });
        }
        /// <summary>
        /// The connection is closed before the reader is returned, so it cannot read rows from the
        /// stored procedure. The update itself has already run by then.
        /// </summary>
        public IDataReader ProfileUpdate(int userId, string columnName, string columnValue, int portalId)
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            IDataReader dr = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(conn.ConnectionString,
                DotNetNuke.Common.Utilities.Config.GetDataBaseOwner() +
                DotNetNuke.Common.Utilities.Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_EUP_ProfileUpdate", new object[] { userId, columnName, columnValue, portalId });
            conn.Close();
            return dr;
        }
        /// <summary>
        /// Works like ProfileUpdate: the reader comes back with a closed connection.
        /// </summary>
        public IDataReader CreateProfile(int userId, int portalId)
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            IDataReader dr = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(conn.ConnectionString,
                DotNetNuke.Common.Utilities.Config.GetDataBaseOwner() +
                DotNetNuke.Common.Utilities.Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_EUP_CreateProfile", new object[] { userId, portalId });
            conn.Close();
            return dr;
        }

        /// <summary>
        /// The caller must dispose the reader, because that releases the connection.
        /// </summary>
        public IDataReader GetUserProfilesByPortalId(int portalId)
        {
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(ConnectionString,
                DotNetNuke.Common.Utilities.Config.GetDataBaseOwner() +
                DotNetNuke.Common.Utilities.Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_EUP_GetProfilesByPortalId", new object[] { portalId });
        }
        public void AddProfilesToUserProfileTable(int portalId)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                ctx.Execute(CommandType.StoredProcedure,
                    "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_AddProfilesToUserProfileTable", portalId);
            }
        }
        /// <summary>
        /// Returns the ids of users who have a row in the module's own profile table, not every
        /// user of the portal.
        /// </summary>
        public List<int> GetUsersListByPortalId(int portalId)
        {
            List<int> usersList = new List<int>();
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                usersList = ctx.ExecuteQuery<int>(CommandType.Text,
                    "select UserId from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_UserProfile where PortalId = @0", portalId).ToList();
            }
            return usersList;
        }

        /// <summary>
        /// Removes all of the portal's rows from the module's profile table. It cannot be undone.
        /// </summary>
        public void DeleteProfileDataByPortalId(int portalId)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                ctx.Execute(CommandType.Text,
                    "delete from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_UserProfile where PortalId = @0",
                    portalId
                    );
            }
        }

        /// <summary>
        /// Finds a list entry's Value, ignoring case, by matching on either its Text or its Value.
        /// Returns null when nothing matches.
        /// </summary>
        public string GetUserProfileList(string listName, string value, bool IsSearchByText)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                if (IsSearchByText)
                {
                    return ctx.ExecuteSingleOrDefault<string>(CommandType.Text,
                       "select Value from {databaseOwner}{objectQualifier}Lists where LOWER(ListName) = LOWER(@0) and LOWER(Text) = LOWER(@1)", listName, value);
                }
                else
                {
                    return ctx.ExecuteSingleOrDefault<string>(CommandType.Text,
                       "select Value from {databaseOwner}{objectQualifier}Lists where LOWER(ListName) = LOWER(@0) and LOWER([Value]) = LOWER(@1)", listName, value);
                }
            }
        }
    }
}
