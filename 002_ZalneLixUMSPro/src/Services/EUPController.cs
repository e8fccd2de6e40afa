/*
 * Web API endpoints that manage a second store of user profile values kept beside DNN's own
 * profiles. The store covers which profile properties get their own column, which are encrypted, a
 * per-portal switch kept as a global option named "EUP_Portal_" plus the portal id, and one stored
 * internal key. The endpoints read the request model and work through the four repositories and
 * DNN's ProfileController and UserController. Most answer with HTTP 200 and a Json.NET-serialized
 * body, and report failure inside AddEditResponse through OK and ErrorMessage after logging the
 * exception. The endpoints that change data first check the caller, either by host or
 * administrator role or by a named action permission. Enabling a portal follows one sequence: add
 * missing column rows, call AddProfilesToUserProfileTable, call EnableDisableAudit while the audit
 * reports off, and call CryptoHelper.EncryptData; disabling can copy stored values back into DNN
 * profiles before deleting them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Components.Audit;
using ZalneLix.UMS_Pro.Components.QueryAndActions;
using ZalneLix.UMS_Pro.Domain;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Models;
using ZalneLix.UMS_Pro.Tools;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;

// ReSharper disable PossibleMultipleEnumeration

namespace ZalneLix.UMS_Pro.Services
{
    /// <summary>
    /// Each controller instance creates its own repositories in the constructor, so nothing is
    /// shared between requests through these fields.
    /// </summary>
    public class EUPController : DnnApiController
    {
        /// <summary>
        /// Base path of this controller's API; action URLs are formed by appending the method name,
        /// e.g. ServicePath + "/SaveSettings".
        /// </summary>
        public const string ServicePath = "/DesktopModules/ZalneLix.UMS_Pro/API/EUP";
        /// <summary>
        /// Repositories for global key/value options (InternalKey and the EUP_Portal_ switches),
        /// encrypted property ids, per-user stored profile values and the per-portal column list.
        /// </summary>
        private readonly IGlobalOptionsRepository globalOptionsRepo;
        private readonly IEncryptedProfilesRepository encryptedProfRepo;
        private readonly IUserProfileRepository userProfileRepo;
        private readonly IEUPColumnsRepository eupColumnsRepo;

        /// <summary>
        /// Concrete repositories are created here for every instance; using a different store means
        /// changing these lines.
        /// </summary>
        public EUPController()
        {
            globalOptionsRepo = new GlobalOptionsRepository();
            encryptedProfRepo = new EncryptedProfilesRepository();
            userProfileRepo = new UserProfileRepository();
            eupColumnsRepo = new EUPColumnsRepository();
        }

        #region PopulateProfilesForPortal
        /// <summary>
        /// Lists the non-deleted profile property definitions of request.PortalId as name and id
        /// pairs. The success body is an EupResponse and the failure body is an AddEditResponse
        /// with OK false, so the client has to tell the two shapes apart.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateProfilesForPortal(EupRequest request)
        {
            // Used only on the failure path; on success the method returns result instead.
            var response = new AddEditResponse
            {
                OK = false
            };

            try
            {
                var result = new EupResponse();

                var profileDefinitions = ProfileController.GetPropertyDefinitionsByPortal(request.PortalId);

                foreach (ProfilePropertyDefinition profile in profileDefinitions)
                {
                    // Definitions flagged Deleted are left out, so removed properties never appear
                    // in ProfilesList.
                    if (!profile.Deleted)
                    {
                        var profileProperties = new ProfileProperties
                        {
                            PropertyName = profile.PropertyName,
                            PropertyDefinitionId = profile.PropertyDefinitionId
                        };

                        result.ProfilesList.Add(profileProperties);
                    }
                }

                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        #endregion

        #region SaveSettings
        /// <summary>
        /// Stores request.InternalKey, passed through CryptoHelper.Encrypt, as the global option
        /// named "InternalKey". The row is updated if it exists and inserted otherwise, so there is
        /// at most one such row per call path.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveSettings(EupRequest request)
        {
            var response = new AddEditResponse
            {
                OK = false
            };

            try
            {
                var currentUser = UserController.Instance.GetCurrentUserInfo();
                // Only host users or members of the administrator role of the portal handling this
                // request get past here; request.PortalId plays no part in the check.
                if (!currentUser.IsSuperUser && !currentUser.IsInRole(Globals.GetPortalSettings().AdministratorRoleName))
                {
                    response.OK = false;
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }

                // The key is one global row shared by all portals, looked up by the fixed name
                // "InternalKey".
                var globalOptions = globalOptionsRepo.GetOptionByName("InternalKey");

                if (globalOptions != null)
                {
                    // Only the encrypted form of the key goes into SettingValue; an exception from
                    // Encrypt ends in the catch block with OK false.
                    var internalKey = CryptoHelper.Encrypt(request.InternalKey);
                    globalOptions.SettingValue = internalKey;
                    globalOptionsRepo.UpdateItem(globalOptions);
                }
                else
                {
                    var options = new GlobalOptions();

                    var cryptoHelper = new CryptoHelper();
                    var internalKey = CryptoHelper.Encrypt(request.InternalKey);

                    options.SettingName = "InternalKey";
                    options.SettingValue = internalKey;

                    globalOptionsRepo.InsertItem(options);
                }

                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        #endregion

        #region SaveProfileProvider
        /// <summary>
        /// Enables the second profile store for request.PortalId in one pass: saves the audited
        /// property list, adds column rows, aligns encrypted-property rows with
        /// request.EncryptProfilesList, sets the portal switch to true and then runs the table,
        /// encryption and audit steps. Requires the "Enable Profile Provider" action permission.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveProfileProvider(EupRequest request)
        {
            var response = new AddEditResponse
            {
                OK = false
            };

            try
            {
                var userId = UserController.Instance.GetCurrentUserInfo().UserID;
                // The permission is looked up for the portal serving the request, while all the
                // work below uses request.PortalId.
                var permissions = Tools.Permissions.GetPermissionByActionName(userId, Globals.GetPortalSettings().PortalId, "Enable Profile Provider");

                // Access needs at least one entry with Included true; an empty list or a list of
                // only excluded entries denies it.
                var permissionsInfo = permissions.Where(q => q.Included).FirstOrDefault();

                if (permissionsInfo == null)
                {
                    response.OK = false;
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }

                var profileDefinitions = ProfileController.GetPropertyDefinitionsByPortal(request.PortalId);

                // Audit settings are kept per portal under the constant prefix plus the id, e.g.
                // prefix + "3" for portal 3. When LoadSettings returns null, nothing is saved and
                // the remaining steps still run.
                var auditSettings = ProfileAuditSettings.LoadSettings(Consts._c_file_ProfileAuditSettings + request.PortalId);

                if (auditSettings != null)
                {
                    // The list is rebuilt from scratch, each id followed by a comma: [5, 9] gives
                    // "5,9," and an empty list gives "".
                    auditSettings.EnableProfileList = "";

                    for (var i = 0; i < request.AuditProfilesList.Count(); i++)
                    {
                        auditSettings.EnableProfileList += request.AuditProfilesList[i] + ",";
                    }

                    auditSettings.PortalId = request.PortalId;
                    auditSettings.SaveSettings(Consts._c_file_ProfileAuditSettings + request.PortalId);
                }

                // For each definition, a column row is added if none exists with its property
                // name, and its encrypted row is brought in line with the request.
                foreach (ProfilePropertyDefinition profile in profileDefinitions)
                {
                    var eupResponse = eupColumnsRepo.GetEupColumnByColumnName(request.PortalId, profile.PropertyName);

                    // Column rows are matched by portal and property name, so repeating this call
                    // adds no duplicates.
                    if (eupResponse == null)
                    {
                        var eupColumns = new EUPColumns
                        {
                            PortalId = request.PortalId,
                            ColumnName = profile.PropertyName
                        };

                        eupColumnsRepo.InsertItem(eupColumns);
                    }

                    // Membership in EncryptProfilesList decides the row. Listed ids get a row if
                    // they lack one, and unlisted ids lose any row they had. For example, a list
                    // of [12] with definitions 12 and 40 leaves a row for 12 only.
                    if (request.EncryptProfilesList.Contains(profile.PropertyDefinitionId))
                    {
                        var eUpData = encryptedProfRepo.GetDataByPropertyId(profile.PropertyDefinitionId);

                        if (eUpData == null)
                        {
                            var encryptedProfile = new EncryptedProfiles
                            {
                                PropertyDefinitionId = profile.PropertyDefinitionId,
                                PortalId = request.PortalId
                            };
                            encryptedProfRepo.InsertItem(encryptedProfile);
                        }
                    }
                    else
                    {
                        var eUpData = encryptedProfRepo.GetDataByPropertyId(profile.PropertyDefinitionId);
                        if (eUpData != null)
                        {
                            encryptedProfRepo.DeleteItem(eUpData);
                        }
                    }
                }

                // The portal switch is the global option "EUP_Portal_" plus the id, e.g.
                // "EUP_Portal_3". true.ToString() writes "True", which PopulatePortalsSettings
                // reads back through Convert.ToBoolean.
                var globalOption = globalOptionsRepo.GetOptionByName("EUP_Portal_" + request.PortalId);
                if (globalOption != null)
                {
                    globalOption.SettingValue = true.ToString();
                    globalOption.ModifiedDate = DateTime.Now;
                    globalOptionsRepo.UpdateItem(globalOption);
                }
                else
                {
                    GlobalOptions option = new GlobalOptions();

                    option.SettingName = "EUP_Portal_" + request.PortalId;
                    option.SettingValue = true.ToString();
                    option.ModifiedDate = DateTime.Now;

                    globalOptionsRepo.InsertItem(option);
                }

                // These calls run only after the column, encrypted and switch rows above are
                // saved; an exception in any of those stops the method before they are reached.
                userProfileRepo.AddProfilesToUserProfileTable(request.PortalId);

                CryptoHelper.EncryptData(request.PortalId);

                // EnableDisableAudit is called only while IsAuditEnable reports false for
                // "UMSProProfileProvider", so an audit that is already on is left alone.
                if (!Utils.IsAuditEnable("UMSProProfileProvider"))
                {
                    Utils.EnableDisableAudit("UMSProProfileProvider");
                }

                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        #endregion

        #region GetUserProfileColumnsTable
        /// <summary>
        /// Server-side paging endpoint for a grid. draw is echoed back so the client can match the
        /// answer to its request, and the search fills the total and filtered counts through out
        /// parameters. It returns a JsonResult instead of an HttpResponseMessage.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public System.Web.Http.Results.JsonResult<EUPTableResponse> GetUserProfileColumnsTable(EUPColumnsResultsModel model)
        {
            var searchResults = new List<EupTableModel>();
            var search = new DataTableAjaxEUP();
            var filteredResultsCount = 0;
            var totalResultsCount = 0;

            try
            {
                searchResults = search.YourCustomSearchFunc(model, out filteredResultsCount, out totalResultsCount);

                return Json(new EUPTableResponse
                {
                    draw = model.draw,
                    recordsTotal = totalResultsCount,
                    recordsFiltered = filteredResultsCount,
                    data = searchResults
                });
            }
            catch
            {
                // On failure the grid still gets a well-formed answer with the same draw. data
                // stays the empty list, and the counts hold 0 unless the search set them before
                // failing. The exception is not logged here.
                return Json(new EUPTableResponse
                {
                    draw = model.draw,
                    recordsTotal = totalResultsCount,
                    recordsFiltered = filteredResultsCount,
                    data = searchResults
                });
            }
        }
        #endregion
        #region AddProfileColumn
        /// <summary>
        /// Adds request.AddColumnInfo as a column for request.PortalId and fills it for users from
        /// their DNN profile value, encrypting the value when the property is in the portal's
        /// encrypted list. Requires the "Settings, Add Column" permission. A blank column name
        /// returns OK false with no error message.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage AddProfileColumn(EupRequest request)
        {
            var response = new AddEditResponse
            {
                OK = false
            };

            try
            {
                var userId = UserController.Instance.GetCurrentUserInfo().UserID;
                var permissions = Tools.Permissions.GetPermissionByActionName(userId, Globals.GetPortalSettings().PortalId, "Settings, Add Column");

                var permissionsInfo = permissions.Where(q => q.Included).FirstOrDefault();

                if (permissionsInfo == null)
                {
                    response.OK = false;
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }

                if (!String.IsNullOrWhiteSpace(request.AddColumnInfo))
                {
                    // An existing column row is kept as it is, but the value copy below still
                    // runs, so calling again refreshes the stored values.
                    var eupResponse = eupColumnsRepo.GetEupColumnByColumnName(request.PortalId, request.AddColumnInfo);

                    if (eupResponse == null)
                    {
                        var eupColumns = new EUPColumns
                        {
                            PortalId = request.PortalId,
                            ColumnName = request.AddColumnInfo
                        };

                        eupColumnsRepo.InsertItem(eupColumns);
                    }

                    // OK is set before the copy; an exception during the copy is still reported,
                    // because the catch block sets OK back to false.
                    response.OK = true;

                    var isEncrypted = false;
                    // Ids of the portal's encrypted properties, read once before the user loop.
                    var encryptedColumns = encryptedProfRepo
                        .GetDataByPortalId(request.PortalId)
                        .Select(q => q.PropertyDefinitionId)
                        .ToList();

                    #region Encrypt Fields
                    var propertyDefinitions = ProfileController.GetPropertyDefinitionsByPortal(request.PortalId, true, false);

                    // If no definition has this name, profileSelected is null and the values are
                    // copied unencrypted.
                    var profileSelected = propertyDefinitions.GetByName(request.AddColumnInfo);

                    if (profileSelected != null)
                    {
                        if (encryptedColumns.Contains(profileSelected.PropertyDefinitionId))
                        {
                            isEncrypted = true;
                        }
                    }

                    // A value is written only when the user has exactly one row in the stored
                    // profile table; users with no row are skipped, not created.
                    foreach (UserInfo usr in UserController.GetUsers(true, false, request.PortalId))
                    {
                        var value = usr.Profile.GetPropertyValue(request.AddColumnInfo);

                        var userProfile = userProfileRepo.GetUserProfileByUserId(usr.UserID, request.PortalId);
                        var dt = Globals.ConvertDataReaderToDataTable(userProfile);

                        if (dt.Rows.Count == 1)
                        {
                            // Encryption is decided once per column, so every user's value in this
                            // column is handled the same way.
                            if (isEncrypted)
                            {
                                value = CryptoHelper.Encrypt(value);
                            }

                            userProfileRepo.ProfileUpdate(usr.UserID, request.AddColumnInfo, value, request.PortalId);
                        }
                    }
                    #endregion
                }

                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));

        }

        #endregion
        #region RemoveProfileColumn
        /// <summary>
        /// Deletes the column row named request.RemoveColumnInfo for request.PortalId; stored user
        /// values and encrypted-property rows are not touched here. Requires the "Settings, Remove
        /// Column" permission, and a blank name returns OK false.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage RemoveProfileColumn(EupRequest request)
        {
            var response = new AddEditResponse
            {
                OK = false
            };

            try
            {
                var userId = UserController.Instance.GetCurrentUserInfo().UserID;
                var permissions = Tools.Permissions.GetPermissionByActionName(userId, Globals.GetPortalSettings().PortalId, "Settings, Remove Column");

                var permissionsInfo = permissions.Where(q => q.Included).FirstOrDefault();

                if (permissionsInfo == null)
                {
                    response.OK = false;
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }

                if (!String.IsNullOrWhiteSpace(request.RemoveColumnInfo))
                {
                    var eupColumn = eupColumnsRepo.GetEupColumnByColumnName(request.PortalId, request.RemoveColumnInfo);

                    eupColumnsRepo.DeleteItem(eupColumn);

                    response.OK = true;
                }
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));

        }

        #endregion

        #region PopulatePortalsSettings
        /// <summary>
        /// Lists every portal with its id, name and the state of its "EUP_Portal_" switch. The
        /// success body is an EupResponse and the failure body is an AddEditResponse.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulatePortalsSettings(EupRequest request)
        {
            var response = new AddEditResponse
            {
                OK = false
            };

            try
            {
                var result = new EupResponse();

                result.PortalsList = new List<EupPortalsList>();

                foreach (PortalInfo portalInfo in PortalController.Instance.GetPortals())
                {
                    var eupPortalsList = new EupPortalsList();

                    var globalOption = globalOptionsRepo.GetOptionByName("EUP_Portal_" + portalInfo.PortalId);

                    eupPortalsList.PortalId = portalInfo.PortalId;
                    eupPortalsList.PortalName = portalInfo.PortalName;

                    // Portals without a switch row keep EupPortalsList's default IsEnabled.
                    // Convert.ToBoolean accepts "True" and "true" alike, so values written by
                    // either save method read back; any other text throws FormatException and
                    // fails the whole list.
                    if (globalOption != null)
                    {
                        eupPortalsList.IsEnabled = Convert.ToBoolean(globalOption.SettingValue);
                    }

                    result.PortalsList.Add(eupPortalsList);
                }

                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        #endregion

        #region SaveEupSettings

        /// <summary>
        /// Turns the second profile store on or off for the portal named inside
        /// request.SettingName. An existing switch set to "true" gets the enabling sequence. Set to
        /// anything else, it may copy stored values back to DNN profiles and then deletes the
        /// portal's stored data. When no switch row exists, one is inserted and the enabling
        /// sequence runs. Requires the "Enable Profile Provider" permission.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage SaveEupSettings(EupRequest request)
        {
            var response = new AddEditResponse
            {
                OK = false
            };

            try
            {
                var userId = UserController.Instance.GetCurrentUserInfo().UserID;
                var permissions = Tools.Permissions.GetPermissionByActionName(userId, Globals.GetPortalSettings().PortalId, "Enable Profile Provider");

                var permissionsInfo = permissions.Where(q => q.Included).FirstOrDefault();

                if (permissionsInfo == null)
                {
                    response.OK = false;
                    response.ErrorMessage = "You don't have permission.";
                    return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
                }

                var globalOption = globalOptionsRepo.GetOptionByName(request.SettingName);

                // The portal id is the third '_'-separated part: "EUP_Portal_3" splits into "EUP",
                // "Portal" and "3", giving 3. A name with fewer than two underscores or a
                // non-numeric third part throws, which ends in the catch block.
                var portalId = Convert.ToInt32(request.SettingName.Split('_')[2]);

                if (globalOption != null)
                {
                    // The value is stored lower-cased, so "True" is saved as "true", and the check
                    // below matches either case.
                    globalOption.SettingValue = request.SettingValue.ToLower();
                    globalOption.ModifiedDate = DateTime.Now;
                    globalOption.ModifiedBy = PortalSettings.UserId;
                    globalOptionsRepo.UpdateItem(globalOption);

                    // Only the text "true" after lowering enables. "false", "1" and "yes" all take
                    // the disabling branch.
                    if (request.SettingValue.ToLower() == "true")
                    {
                        var profileDefinitions = ProfileController.GetPropertyDefinitionsByPortal(portalId);

                        foreach (ProfilePropertyDefinition profile in profileDefinitions)
                        {
                            var eupResponse = eupColumnsRepo.GetEupColumnByColumnName(portalId, profile.PropertyName);

                            if (eupResponse == null)
                            {
                                var eupColumns = new EUPColumns
                                {
                                    PortalId = portalId,
                                    ColumnName = profile.PropertyName
                                };

                                eupColumnsRepo.InsertItem(eupColumns);
                            }
                        }

                        userProfileRepo.AddProfilesToUserProfileTable(portalId);

                        if (!Utils.IsAuditEnable("UMSProProfileProvider"))
                        {
                            Utils.EnableDisableAudit("UMSProProfileProvider");
                        }

                         CryptoHelper.EncryptData(portalId);
                    }
                    else
                    {
                        // The copy-back is optional; the stored data is deleted below whether or
                        // not it ran.
                        if (request.TransferDataToDnn)
                        {
                            var userIds = userProfileRepo.GetUsersListByPortalId(portalId);
                            var eupTableColumns = eupColumnsRepo.GetTableColumns(portalId);
                            var profileDefinitions = ProfileController.GetPropertyDefinitionsByPortal(portalId);

                            var encryptedProfileList = encryptedProfRepo
                                     .GetDataByPortalId(portalId)
                                     .Select(q => q.PropertyDefinitionId)
                                     .ToList();


                            // Users whose id does not resolve in this portal are skipped, but
                            // their stored data is still deleted afterwards.
                            foreach (int uid in userIds)
                            {
                                var user = UserController.GetUserById(portalId, uid);
                                if (user != null)
                                {
                                    var sqlDataResponse = userProfileRepo.GetUserProfileByUserId(uid, portalId);
                                    var userData = Globals.ConvertDataReaderToDataTable(sqlDataResponse);

                                    foreach (ProfilePropertyDefinition profilePropertyDefinition in profileDefinitions)
                                    {
                                        // A property is copied only when it has a column in the
                                        // stored table. Blank stored values are skipped, so the
                                        // DNN value stays when the stored one is empty.
                                        if (eupTableColumns.Contains(profilePropertyDefinition.PropertyName))
                                        {
                                            var profilePropertyResponse = userData.Rows[0][profilePropertyDefinition.PropertyName].ToString();
                                            if (userData.Columns.Contains(profilePropertyDefinition.PropertyName))
                                            {
                                                if (!String.IsNullOrWhiteSpace(profilePropertyResponse))
                                                {
                                                    // Encrypted properties are decrypted first, so DNN
                                                    // receives the decrypted text.
                                                    if (encryptedProfileList.Contains(profilePropertyDefinition.PropertyDefinitionId))
                                                    {
                                                        profilePropertyResponse = CryptoHelper.Decrypt(profilePropertyResponse);
                                                    }
                                                    user.Profile.SetProfileProperty(profilePropertyDefinition.PropertyName, profilePropertyResponse);
                                                }
                                            }
                                        }
                                    }
                                    // There is one UpdateUser call per user, made after all of
                                    // that user's properties are set.
                                    UserController.UpdateUser(portalId, user);
                                }
                            }
                        }

                        // Runs last, after the copy-back, so the values are read before they are
                        // removed.
                        userProfileRepo.DeleteProfileDataByPortalId(portalId);
                    }
                }
                else
                {
                    // With no switch row yet, the row is inserted with the lowered value, and the
                    // enabling steps below run whatever that value is.
                    var options = new GlobalOptions();
                    options.SettingValue = request.SettingValue.ToLower();
                    options.SettingName = request.SettingName;
                    options.ModifiedDate = DateTime.Now;
                    options.ModifiedBy = PortalSettings.UserId;

                    globalOptionsRepo.InsertItem(options);

                    var profileDefinitions = ProfileController.GetPropertyDefinitionsByPortal(portalId);

                    foreach (ProfilePropertyDefinition profile in profileDefinitions)
                    {
                        var eupResponse = eupColumnsRepo.GetEupColumnByColumnName(portalId, profile.PropertyName);

                        if (eupResponse == null)
                        {
                            var eupColumns = new EUPColumns
                            {
                                PortalId = portalId,
                                ColumnName = profile.PropertyName
                            };

                            eupColumnsRepo.InsertItem(eupColumns);
                        }
                    }

                    userProfileRepo.AddProfilesToUserProfileTable(portalId);

                    if (!Utils.IsAuditEnable("UMSProProfileProvider"))
                    {
                        Utils.EnableDisableAudit("UMSProProfileProvider");
                    }
                    CryptoHelper.EncryptData(portalId);
                }

                response.OK = true;
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        #endregion

        #region PopulateEncryptedProfiles
        /// <summary>
        /// Returns the encrypted property ids of request.PortalId as a bare JSON array of strings;
        /// for example, ids 12 and 40 give ["12","40"]. On failure the body is an AddEditResponse
        /// object instead.
        /// </summary>
        [HttpPost]
        [DnnAuthorize]
        public HttpResponseMessage PopulateEncryptedProfiles(EupRequest request)
        {
            var response = new AddEditResponse
            {
                OK = false
            };

            try
            {
                var encryptedProfiles = encryptedProfRepo.GetDataByPortalId(request.PortalId)
                                        .Select(q => q.PropertyDefinitionId.ToString())
                                        .ToList();

                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(encryptedProfiles));
            }
            catch (Exception ex)
            {
                response.OK = false;
                response.ErrorMessage = "Something went wrong, error message: " + ex.Message;
                Exceptions.LogException(ex);
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(response));
        }
        #endregion

    }
}
