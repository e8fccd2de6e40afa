/*
 * Extends DNN's profile handling in two ways. Reading a profile fills it from DNN first; then, for
 * portals with the extended table on, it overwrites each property that has a non-null column of
 * the same name in the user's single extended row, decrypting the listed ids. Saving a profile
 * first compares DNN's stored values with the new ones and writes an audit row for each changed,
 * audited property. It then saves through DNN, and finally copies every property with a matching
 * column into the extended table, encrypting where needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Common;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Profile;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Tools;

namespace ZalneLix.UMS_Pro.Components.Audit
{
    /// <summary>
    /// DNN's profile provider with the audit of the profile properties (the portal's ProfileAuditSettings) and,
    /// where the portal's extended profiles are on (global option EUP_Portal_id), the module's own profile table:
    /// its columns are read over DNN's values (decrypted where chosen) and written when the profile is saved.
    /// </summary>
    public class UMSProProfileProvider : DNNProfileProvider
    {
        public override void GetUserProfile(ref UserInfo user)
        {
            base.GetUserProfile(ref user);
            if (isEupEnabled(user.PortalID))
            {
                DataTable row = Globals.ConvertDataReaderToDataTable(new UserProfileRepository().GetUserProfileByUserId(user.UserID, user.PortalID));
                // Zero or several rows leave DNN's values as they are; only a single row is used.
                if (row.Rows.Count == 1)
                {
                    List<int> encrypted = encryptedIds(user.PortalID);
                    foreach (ProfilePropertyDefinition property in user.Profile.ProfileProperties)
                    {
                        if (row.Columns.Contains(property.PropertyName) && row.Rows[0][property.PropertyName] != DBNull.Value)
                        {
                            string value = row.Rows[0][property.PropertyName].ToString();
                            // Empty strings are returned as they are, without going through
                            // decryption.
                            property.PropertyValue = encrypted.Contains(property.PropertyDefinitionId) && value.Length > 0 ? CryptoHelper.Decrypt(value) : value;
                        }
                    }
                    // The overwritten values are marked clean, so reading a profile does not look
                    // like an edit.
                    user.Profile.ClearIsDirty();
                }
            }
        }

        public override void UpdateUserProfile(UserInfo user)
        {
            UserInfo stored = new UserInfo { UserID = user.UserID, PortalID = user.PortalID };
            // The old values come from the base provider, not from the override above, so they are
            // DNN's own values without the extended table's.
            base.GetUserProfile(ref stored);
            string auditList = ProfileAuditSettings.LoadSettings(Consts._c_file_ProfileAuditSettings + user.PortalID).EnableProfileList;
            int modifiedBy = UserController.Instance.GetCurrentUserInfo().UserID;
            EntityRepository<AuditProfileInfo> auditRepo = new EntityRepository<AuditProfileInfo>();
            foreach (ProfilePropertyDefinition property in user.Profile.ProfileProperties)
            {
                string oldValue = stored.Profile.GetPropertyValue(property.PropertyName) ?? string.Empty;
                string newValue = property.PropertyValue ?? string.Empty;
                // An empty list audits every property; otherwise a property is audited when its id
                // followed by a comma appears in the list, for example id 7 in "3,7,".
                if ((string.IsNullOrEmpty(auditList) || auditList.Contains(property.PropertyDefinitionId + ",")) && oldValue != newValue)
                {
                    auditRepo.InsertItem(new AuditProfileInfo
                    {
                        PropertyDefinitionID = property.PropertyDefinitionId,
                        UserId = user.UserID,
                        PropertyValueOld = oldValue,
                        PropertyValueNew = newValue,
                        LastModifiedByUserID = modifiedBy,
                        LastModifiedOnDate = DateTime.Now
                    });
                }
            }

            base.UpdateUserProfile(user);

            if (isEupEnabled(user.PortalID))
            {
                UserProfileRepository userProfileRepo = new UserProfileRepository();
                // The extended row is created the first time this user's profile is saved there.
                if (Globals.ConvertDataReaderToDataTable(userProfileRepo.GetUserProfileByUserId(user.UserID, user.PortalID)).Rows.Count == 0)
                {
                    userProfileRepo.CreateProfile(user.UserID, user.PortalID).Dispose();
                }
                List<int> encrypted = encryptedIds(user.PortalID);
                List<string> columns = new EUPColumnsRepository().GetTableColumns(user.PortalID);
                foreach (ProfilePropertyDefinition property in user.Profile.ProfileProperties)
                {
                    if (columns.Contains(property.PropertyName))
                    {
                        string value = property.PropertyValue ?? string.Empty;
                        // There is one update per column; non-empty values of encrypted properties
                        // are encrypted first, and empty ones are stored as empty strings.
                        userProfileRepo.ProfileUpdate(user.UserID, property.PropertyName, encrypted.Contains(property.PropertyDefinitionId) && value.Length > 0 ? CryptoHelper.Encrypt(value) : value, user.PortalID).Dispose();
                    }
                }
            }
        }

        private static bool isEupEnabled(int portalId)
        {
            // Portal 0 reads option EUP_Portal_0; a missing option, or any value other than "true"
            // in any case, means off.
            GlobalOptions option = new GlobalOptionsRepository().GetOptionByName("EUP_Portal_" + portalId);
            return option != null && String.Equals(option.SettingValue, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static List<int> encryptedIds(int portalId)
        {
            return new EncryptedProfilesRepository().GetDataByPortalId(portalId).Select(q => q.PropertyDefinitionId).ToList();
        }
    }
}
