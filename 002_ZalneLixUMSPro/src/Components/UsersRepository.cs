/*
 * Each query is raw SQL run through DNN's DataContext, with the {databaseOwner}{objectQualifier}
 * tokens left for DNN to resolve. The counts share Count and the base filter _c_UsersOfPortal, and
 * the three charts share Chart, which groups rows by the chosen date column per period. Arguments
 * bind to @0, @1 and so on in the order they are passed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using ZalneLix.UMS_Pro.Domain;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Models;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// Users of a portal (DNN's Users, UserPortals and UserRoles tables): the dashboard's counts and charts,
    /// locking out, leaving a role and the portals of the signed-in user. The users grid (GetAllUsers,
    /// CheckAllUsers, CountFilteredUsers) and the look-ups below them have no caller in this part.
    /// </summary>
    public class UsersRepository : EntityRepository<Users>, IUsersRepository
    {
        private const string _c_UsersOfPortal = " from {databaseOwner}{objectQualifier}Users u inner join {databaseOwner}{objectQualifier}UserPortals up on up.UserId = u.UserID where up.PortalId = @0 and u.IsDeleted = 0";

        public List<UserModel> GetAllUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string includeRoles, string excludeRoles)
        {
            throw new NotSupportedException();
        }

        public List<UserModel> CheckAllUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string includeRoles, string excludeRoles)
        {
            throw new NotSupportedException();
        }

        public int CountFilteredUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string includeRoles, string excludeRoles)
        {
            throw new NotSupportedException();
        }

        public int CountAllUsers(int portalId)
        {
            // A user linked to two portals counts once in each of them.
            return Count("select count(*)" + _c_UsersOfPortal, portalId);
        }

        public List<string> FilterList(int portalId)
        {
            throw new NotSupportedException();
        }

        public List<RolesPopulateResponse> PortalsAndRoles()
        {
            throw new NotSupportedException();
        }

        public GroupRoles CheckIfRoleIsInGroup(int roleId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The portals of the signed-in user: every portal for a super user, else those it belongs to.
        /// </summary>
        public List<RolesPopulateResponse> GetPortalsByUserId()
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            using (IDataContext ctx = DataContext.Instance())
            {
                // The user id is passed to both queries, but only the member query uses it;
                // PortalID is aliased so it maps onto PortalId.
                return ctx.ExecuteQuery<RolesPopulateResponse>(CommandType.Text, user.IsSuperUser
                    ? "select PortalID as PortalId from {databaseOwner}{objectQualifier}Portals order by PortalID"
                    : "select PortalId from {databaseOwner}{objectQualifier}UserPortals where UserId = @0 order by PortalId", user.UserID).ToList();
            }
        }

        public List<PreferredLocaleModel> GetPreferredLocale()
        {
            throw new NotSupportedException();
        }

        public string GetPreferredLocaleById(int languageId)
        {
            throw new NotSupportedException();
        }

        public List<int> GetUserPortals(int userId)
        {
            throw new NotSupportedException();
        }

        public void LockOutUser(string userName)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                // Matches by Username across the whole Users table, with no portal filter, and
                // stamps the lockout time from the web server's clock.
                ctx.Execute(CommandType.Text, "update {databaseOwner}{objectQualifier}Users set LockedOut = 1, LastLockoutDate = @1 where Username = @0", userName, DateTime.Now);
            }
        }

        public void RemoveUserFromRole(int userId, int roleId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                // Deletes the membership row directly; if the user is not in the role, nothing is
                // deleted and no error is raised.
                ctx.Execute(CommandType.Text, "delete from {databaseOwner}{objectQualifier}UserRoles where UserID = @0 and RoleID = @1", userId, roleId);
            }
        }

        public List<string> GetAllProfilePropertysByPortalId(int portalId)
        {
            throw new NotSupportedException();
        }

        public List<UsersChartData> UsersCreatedBetweenDates(int portalId, DateTime startDate, DateTime endDate, bool dayOrMonth)
        {
            // CreatedOnDate groups users by the day or month in which they were created.
            return Chart("u.CreatedOnDate", "count(*)", portalId, startDate, endDate, dayOrMonth);
        }

        public List<UsersChartData> UsersActiveBetweenDates(int portalId, DateTime startDate, DateTime endDate, bool dayOrMonth)
        {
            // LastActivityDate puts each user only in the period of their latest activity.
            return Chart("u.LastActivityDate", "count(*)", portalId, startDate, endDate, dayOrMonth);
        }

        /// <summary>
        /// The users active in each period as a percentage of the portal's users.
        /// </summary>
        public List<UsersChartData> UsersActivePercBetweenDates(int portalId, DateTime startDate, DateTime endDate, bool dayOrMonth)
        {
            // The total is computed first and written into the SQL as a number, floored at 1 so an
            // empty portal does not divide by zero; 7 active users out of 40 give 17.5.
            return Chart("u.LastActivityDate", "round(count(*) * 100.0 / " + Math.Max(1, CountAllUsers(portalId)) + ", 2)", portalId, startDate, endDate, dayOrMonth);
        }

        public void UpdateUserRoleExpiryDate(int userRoleId, DateTime expiryDate)
        {
            throw new NotSupportedException();
        }

        public int CountLockOutUsers(int portalId)
        {
            // Adds the lockout condition to the shared portal filter.
            return Count("select count(*)" + _c_UsersOfPortal + " and u.LockedOut = 1", portalId);
        }

        public int CountUnauthorizedUsers(int portalId)
        {
            return Count("select count(*)" + _c_UsersOfPortal + " and u.Approved = 0", portalId);
        }

        public int CountSuperUsers(int portalId)
        {
            // Super users are counted over the whole Users table, not through the portal filter.
            return Count("select count(*) from {databaseOwner}{objectQualifier}Users where IsSuperUser = 1 and IsDeleted = 0");
        }

        public int CountAdmins(int portalId)
        {
            // Counts users holding the portal's administrator role, each counted once even if they
            // have several rows.
            return Count("select count(distinct ur.UserID) from {databaseOwner}{objectQualifier}UserRoles ur inner join {databaseOwner}{objectQualifier}Portals p on p.AdministratorRoleId = ur.RoleID where p.PortalID = @0", portalId);
        }

        /// <summary>
        /// Opens a context per call and returns the first column of the first row as an int.
        /// </summary>
        private static int Count(string sql, params object[] args)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.ExecuteScalar<int>(CommandType.Text, sql, args);
            }
        }

        /// <summary>
        /// The portal's users whose date column falls between the dates, per day (Day and Month) or per month.
        /// </summary>
        private static List<UsersChartData> Chart(string dateColumn, string value, int portalId, DateTime startDate, DateTime endDate, bool dayOrMonth)
        {
            // Per-day mode groups by day and month; per-month mode groups by year and month.
            string period = dayOrMonth ? "day(" + dateColumn + "), month(" + dateColumn + ")" : "year(" + dateColumn + "), month(" + dateColumn + ")";
            // Day is selected only in per-day mode. Between makes both dates inclusive, and
            // ordering by the earliest date in each group keeps the periods in time order; for
            // example, per-month from 1 January to 31 March returns up to three rows, with Month
            // "1", "2" and "3".
            string sql = "select " + value + " as UsersCount, cast(month(" + dateColumn + ") as char) as Month" + (dayOrMonth ? ", cast(day(" + dateColumn + ") as char) as Day" : "") +
                _c_UsersOfPortal + " and " + dateColumn + " between @1 and @2 group by " + period + " order by min(" + dateColumn + ")";
            using (IDataContext ctx = DataContext.Instance())
            {
                // The portal binds to @0, the start date to @1 and the end date to @2.
                return ctx.ExecuteQuery<UsersChartData>(CommandType.Text, sql, portalId, startDate, endDate).ToList();
            }
        }
    }
}
