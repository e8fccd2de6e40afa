/*
 * Internal user repository contract combining paged user search, portal and role lookups, locale
 * lookups, user actions, chart data and summary counts for a portal.
 */
using System;
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Domain;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Models;

// ReSharper disable RedundantBlankLines

namespace ZalneLix.UMS_Pro.Components
{
    internal interface IUsersRepository : IEntityRepository<Users>
    {
        /// <summary>
        /// Takes search text, sort column and direction, and Skip/Take paging. It also takes three
        /// filters, each given as field, operator and input, plus a portal and include/exclude role
        /// strings. CheckAllUsers and CountFilteredUsers take the identical list, so one set of
        /// arguments serves both the page and its total.
        /// </summary>
        List<UserModel> GetAllUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string includeRoles, string excludeRoles);
        List<UserModel> CheckAllUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string includeRoles, string excludeRoles);

        int CountFilteredUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string includeRoles, string excludeRoles);
        int CountAllUsers(int portalId);
        List<string> FilterList(int portalId);
        List<RolesPopulateResponse> PortalsAndRoles();
        GroupRoles CheckIfRoleIsInGroup(int roleId);
        List<RolesPopulateResponse> GetPortalsByUserId();
        List<PreferredLocaleModel> GetPreferredLocale();
        string GetPreferredLocaleById(int languageId);
        List<int> GetUserPortals(int userId);
        void LockOutUser(string userName);
        void RemoveUserFromRole(int userId, int roleId);
        List<string> GetAllProfilePropertysByPortalId(int portalId);

        /// <summary>
        /// These chart methods take a portal and a date range; dayOrMonth is a bool that chooses
        /// between two groupings of the UsersChartData points.
        /// </summary>
        List<UsersChartData> UsersCreatedBetweenDates(int portalId, DateTime startDate, DateTime endDate, bool dayOrMonth);
        List<UsersChartData> UsersActiveBetweenDates(int portalId, DateTime startDate, DateTime endDate, bool dayOrMonth);
        List<UsersChartData> UsersActivePercBetweenDates(int portalId, DateTime startDate, DateTime endDate, bool dayOrMonth);

        /// <summary>
        /// Summary counts: each method below takes a portal id and returns an int.
        /// </summary>
        void UpdateUserRoleExpiryDate(int userRoleId, DateTime expiryDate);
        int CountLockOutUsers(int portalId);
        int CountUnauthorizedUsers(int portalId);
        int CountSuperUsers(int portalId);
        int CountAdmins(int portalId);
    }
}
