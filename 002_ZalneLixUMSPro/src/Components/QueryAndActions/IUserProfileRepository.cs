/*
 * Internal repository contract for UserProfileInfo that adds per-user and per-portal profile
 * readers, a single-column profile update, and portal-wide copy and delete of profile data. It
 * also offers a per-portal user id list and a profile list lookup by text or value.
 */
using System.Collections.Generic;
using System.Data;
using ZalneLix.UMS_Pro.Entities;

// ReSharper disable once CheckNamespace
namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IUserProfileRepository : IEntityRepository<UserProfileInfo>
    {
        IDataReader GetUserProfileByUserId(int userId, int portalId);
        IDataReader ProfileUpdate(int userId, string columnName, string columnValue, int portalId);
        IDataReader GetUserProfilesByPortalId(int portalId);
        void AddProfilesToUserProfileTable(int portalId);
        List<int> GetUsersListByPortalId(int portalId);
        void DeleteProfileDataByPortalId(int portalId);
        string GetUserProfileList(string listName, string value, bool IsSearchByText);
    }
}
