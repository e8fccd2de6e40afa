/*
 * Replaces the profile provider so that profile reads and writes go through the DotNetNuke data
 * provider, and each changed property value is also written to an audit store and the event log.
 * GetUserProfile builds the profile from the portal's property definitions, overlays the stored
 * values, applies defaults and clears dirty flags, then reconciles the two time zone properties.
 * UpdateUserProfile first reconciles the time zones and takes a snapshot of the stored rows. It
 * then saves each dirty property and compares it with the snapshot to decide whether to record an
 * audit entry. Which properties are audited comes from per-portal settings read through
 * ProfileAuditDictionary.
 */
using System;
using System.Data;
using System.Linq;
using DotNetNuke.Security.Profile;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using System.Globalization;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Audit
{
    public class UMSProfileProvider : ProfileProvider
    {
        /// <summary>
        /// Data access singleton used both to load profile rows and to save each property value.
        /// </summary>
        private readonly DataProvider _dataProvider = DataProvider.Instance();

        public UMSProfileProvider()
            : base()
        {
            _dataProvider = DataProvider.Instance();
        }
                /// <summary>
                /// Reconciles PreferredTimeZone (a system time zone id) with the legacy TimeZone
                /// (minutes from UTC) only when exactly one of them has a value; when both or
                /// neither are set, nothing changes. The collection passed in holds the same
                /// objects placed in the user's profile, so assignments here show on the user.
                /// </summary>
                private void UpdateTimeZoneInfo(UserInfo user, ProfilePropertyDefinitionCollection properties)
        {
            ProfilePropertyDefinition timeZoneInfo = properties["PreferredTimeZone"];
            ProfilePropertyDefinition timeZone = properties["TimeZone"];

            if ((timeZoneInfo != null && timeZone != null))
            {
                if (!String.IsNullOrEmpty(timeZone.PropertyValue) && String.IsNullOrEmpty(timeZoneInfo.PropertyValue))
                {
                    //Sync TimeZone to TimeZoneInfo
                    int intTimeZone = 0;
                    // A value that does not parse leaves intTimeZone at 0, so the conversion is
                    // done for an offset of zero.
                    int.TryParse(timeZone.PropertyValue, out intTimeZone);
                    TimeZoneInfo zone = Localization.ConvertLegacyTimeZoneOffsetToTimeZoneInfo(intTimeZone);
                    timeZoneInfo.PropertyValue = zone.Id;
                    // Only this direction writes back through UpdateUserProfile; the reverse
                    // branch below changes the value in memory only.
                    UpdateUserProfile(user);
                }
                else if (!String.IsNullOrEmpty(timeZoneInfo.PropertyValue) && String.IsNullOrEmpty(timeZone.PropertyValue))
                {
                    //Sync TimeZoneInfo to Legacy TimeZone
                    TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneInfo.PropertyValue);

                    // The offset is stored as invariant-culture minutes, e.g. a zone with a
                    // BaseUtcOffset of -05:00 gives "-300", whatever the current culture.
                    if (zone != null)
                    {
                        //Sync TimeZones
                        timeZone.PropertyValue = zone.BaseUtcOffset.TotalMinutes.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        #region Overriden Methods

        public override bool CanEditProviderProperties
        {
            get
            {
                return true;
            }
        }
        public override void GetUserProfile(ref UserInfo user)
        {

            // Superusers read the definitions stored under portal -1; everyone else reads their
            // own portal's definitions.
            int portalId = user.IsSuperUser ? -1 : user.PortalID;
            ProfilePropertyDefinitionCollection profileProperties = user.Profile.ProfileProperties;

            //Fill Collection with Property Definitions
            ProfilePropertyDefinitionCollection definitions = ProfileController.GetPropertyDefinitionsByPortal(portalId, true, false);
            // note: We get back a clone of the Definitions in the Definition Collection  so we can change the values

            if ((user.UserID > Null.NullInteger))
            {
                //Get the Profile properties and overwrite the defaults
                IDataReader dr = _dataProvider.GetUserProfile(user.UserID);
                try
                {

                    // Only users with an ID above Null.NullInteger reach this loop; for other
                    // users the profile is built from definition defaults alone.
                    while (dr.Read())
                    {
                        // Reading stops at the first row whose first column is not named
                        // ProfileID, so a result set of another shape adds no values.
                        if (!String.Equals(dr.GetName(0), "ProfileID", StringComparison.InvariantCultureIgnoreCase))
                            break;

                        int definitionId = Convert.ToInt32(dr["PropertyDefinitionId"]);

                        // Rows whose definition id is not among this portal's definitions are
                        // ignored.
                        ProfilePropertyDefinition definition = definitions.GetById(definitionId);
                        if (definition != null)
                        {
                            definition.PropertyValue = Convert.ToString(dr["PropertyValue"]);
                            string extendedVisibility = string.Empty;

                            // ExtendedVisibility is read only when the result set has that column;
                            // otherwise ProfileVisibility gets an empty string.
                            if (dr.GetSchemaTable().Select("ColumnName = 'ExtendedVisibility'").Length > 0)
                            {
                                extendedVisibility = Convert.ToString(dr["ExtendedVisibility"]);
                            }
                            definition.ProfileVisibility = new ProfileVisibility(portalId, extendedVisibility);
                            // Visibility is cast straight to the enum, so the column must hold an
                            // integer matching a UserVisibilityMode value.
                            definition.ProfileVisibility.VisibilityMode = (UserVisibilityMode)dr["Visibility"];
                        }
                    }
                }
                finally
                {
                    // Closes the reader even when a row conversion throws.
                    CBO.CloseDataReader(dr, true);
                }
            }

            //Update Profile Properties Clear dirty indicator as this is the base profile
            profileProperties.Clear();

            // Every definition is added, including those with no stored row, so the profile lists
            // the portal's full set of properties.
            foreach (ProfilePropertyDefinition profProperty in definitions)
            {
                ProfilePropertyDefinition definition = profProperty;

                // If the definition has no value, then give it the default value
                if (string.IsNullOrEmpty(definition.PropertyValue) && !string.IsNullOrEmpty(definition.DefaultValue))
                {
                    // Example: an empty stored value with default "UTC" becomes "UTC"; a non-empty
                    // stored value is never replaced by the default.
                    definition.PropertyValue = definition.DefaultValue;
                }

                //Add property to Profile
                user.Profile.ProfileProperties.Add(definition);
            }

            //New routine to mark profile as non-dirty
            user.Profile.ClearIsDirty();

            //Update TimeZone Info
            UpdateTimeZoneInfo(user, definitions);
        }

        /// <summary>
        /// The order of steps matters. The time zones are reconciled first so that a derived value
        /// is in place before saving. The stored rows are read into a table before any update, so
        /// the table still holds the old values to compare against.
        /// </summary>
        public override void UpdateUserProfile(UserInfo user)
        {
            ProfilePropertyDefinitionCollection properties = user.Profile.ProfileProperties;

            ProfilePropertyDefinition timeZoneInfo = properties["PreferredTimeZone"];
            ProfilePropertyDefinition timeZone = properties["TimeZone"];

            if ((timeZone != null && timeZoneInfo != null))
            {
                // When both changed, PreferredTimeZone wins: a dirty, non-empty time zone id sets
                // the legacy offset, and only otherwise does a dirty legacy offset set the id.
                if (timeZoneInfo.IsDirty && !String.IsNullOrEmpty(timeZoneInfo.PropertyValue))
                {
                    //Sync TimeZoneInfo to TimeZone
                    TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneInfo.PropertyValue);

                    if (zone != null)
                    {
                        //Sync TimeZones
                        timeZone.PropertyValue = zone.BaseUtcOffset.TotalMinutes.ToString(CultureInfo.InvariantCulture);
                    }
                }
                else if (timeZone.IsDirty)
                {
                    //Sync TimeZone change to TimeZoneInfo
                    int intTimeZone = 0;
                    // An offset that does not parse becomes 0 before conversion.
                    int.TryParse(timeZone.PropertyValue, out intTimeZone);
                    timeZoneInfo.PropertyValue = Localization.ConvertLegacyTimeZoneOffsetToTimeZoneInfo(intTimeZone).Id;
                }
            }


            // Snapshot of the stored rows, taken before the loop writes anything; each dirty
            // property looks up its previous value here.
            IDataReader getProfileReader = _dataProvider.GetUserProfile(user.UserID);

            DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(getProfileReader);

            //copy the properties
            foreach (ProfilePropertyDefinition profProperty in properties)
            {
                // Properties with a null value are skipped entirely, so they are not saved,
                // audited or logged.
                if (profProperty.PropertyValue != null)
                {
                    if (profProperty.IsDirty)
                    {
                        PortalSecurity objSecurity = new PortalSecurity();

                        // The value is filtered for scripting before saving; the old value below
                        // goes through the same filter, so the comparison is between filtered
                        // strings.
                        string truncatedValue = objSecurity.InputFilter(profProperty.PropertyValue,
                                                                        PortalSecurity.FilterFlag.NoScripting)
                            ;
                        _dataProvider.UpdateProfileProperty(Null.NullInteger,
                                                            user.UserID,
                                                            profProperty.PropertyDefinitionId,
                                                            truncatedValue,
                                                            (int)profProperty.ProfileVisibility.VisibilityMode,
                                                            profProperty.ProfileVisibility.ExtendedVisibilityString(),
                                                            DateTime.Now);

                        ZalneLix_UMS_Audit_ProfileController _ZalneLix_UMS_Audit_ProfileController = new ZalneLix_UMS_Audit_ProfileController();
                        // Narrows the snapshot to this property's row; a property with no stored
                        // row before this save gets no audit entry.
                        dt.DefaultView.RowFilter = "PropertyDefinitionId = " + profProperty.PropertyDefinitionId;
                        DataView _dv = dt.DefaultView;

                        if (_dv.Count >= 1)
                        {
                            string _OldValue = objSecurity.InputFilter(_dv[0]["PropertyValue"].ToString(),
                                                                    PortalSecurity.FilterFlag.NoScripting);

                            ProfileAuditSettings _ProfileAuditSettings = ProfileAuditDictionary.GetProfileAuditSettings(user.PortalID);

                            // An empty EnableProfileList audits every property; otherwise the list
                            // is searched for the id followed by a comma, e.g. "4,12," matches id
                            // 12. An entry is added only when the filtered value actually changed.
                            if (((string.IsNullOrEmpty(_ProfileAuditSettings.EnableProfileList)) || _ProfileAuditSettings.EnableProfileList.Contains(profProperty.PropertyDefinitionId + ",")) && (truncatedValue != _OldValue))
                            {
                                // The record names the current user as the modifier, which may
                                // differ from the user whose profile changed.
                                _ZalneLix_UMS_Audit_ProfileController.Add(new ZalneLix_UMS_Audit_ProfileInfo
                                {
                                    LastModifiedByUserID = DotNetNuke.Entities.Users.UserController.GetCurrentUserInfo().UserID,
                                    LastModifiedOnDate = DateTime.Now,
                                    PropertyDefinitionID = profProperty.PropertyDefinitionId,
                                    UserId = user.UserID,
                                    PropertyValueNew = truncatedValue,
                                    PropertyValueOld = _OldValue
                                });
                            }
                        }

                        // One event log entry is written for each dirty property with a non-null
                        // value, whether or not an audit entry was made.
                        EventLogController elc = new EventLogController();
                        elc.AddLog(user, PortalController.GetCurrentPortalSettings(), UserController.GetCurrentUserInfo().UserID, "", EventLogController.EventLogType.USERPROFILE_UPDATED.ToString());
                    }
                }
            }
        }
        #endregion
    }
}
