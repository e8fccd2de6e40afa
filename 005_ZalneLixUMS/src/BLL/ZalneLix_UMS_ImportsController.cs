/*
 * Saves and loads an import's settings row through the DataProvider singleton and maps the loaded
 * row to ZalneLix_UMS_ImportsInfo by column name. ImportDB reads these settings by ImportId to
 * choose the source, the mapping and the duplicate handling.
 */
using System;
using System.Data;
using DotNetNuke.Common.Utilities;
using ZalneLix.UMS.DAL;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Controller for the import settings rows (one a started import); it only forwards to the data layer.
    /// </summary>
    public class ZalneLix_UMS_ImportsController
    {
        #region CRUD Methods

        /// <summary>
        /// Returns the new ImportId converted from the provider's result. ReadFirstRow is not among
        /// the values sent, so it is set only through a later Update.
        /// </summary>
        public int Add(ZalneLix_UMS_ImportsInfo zalneLix_UMS_Imports)
        {
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_ImportsAdd(zalneLix_UMS_Imports.FileName, zalneLix_UMS_Imports.UploadedDate, zalneLix_UMS_Imports.UploadedBy, zalneLix_UMS_Imports.PortalId, zalneLix_UMS_Imports.ImportMode, zalneLix_UMS_Imports.HandlingDuplicates, zalneLix_UMS_Imports.ImportWithSuffix, zalneLix_UMS_Imports.SendNotification, zalneLix_UMS_Imports.Authorized, zalneLix_UMS_Imports.GeneratePasswords, zalneLix_UMS_Imports.GeneratePasswordsType, zalneLix_UMS_Imports.ImportExistsUpdateUserData, zalneLix_UMS_Imports.ImportExistsUpdate_PasswordUpdate, zalneLix_UMS_Imports.AddRoles, zalneLix_UMS_Imports.AddUserRoles, zalneLix_UMS_Imports.EmailTemplate, zalneLix_UMS_Imports.ImportControlled, zalneLix_UMS_Imports.MappingSchema, zalneLix_UMS_Imports.ConnectionString, zalneLix_UMS_Imports.SqlString, zalneLix_UMS_Imports.LDAPParameters, zalneLix_UMS_Imports.AdditionalRolesXML, zalneLix_UMS_Imports.MappingType, zalneLix_UMS_Imports.ImportNotEmptyProfileData, zalneLix_UMS_Imports.EnableAuditTracking));
        }

        /// <summary>
        /// Sends a different set of values than Add: ReadFirstRow is sent, while
        /// ImportExistsUpdateUserData, ImportExistsUpdate_PasswordUpdate, ImportControlled,
        /// ConnectionString, SqlString and LDAPParameters are not, so changes to those on the
        /// object are not passed on by this call.
        /// </summary>
        public void Update(ZalneLix_UMS_ImportsInfo zalneLix_UMS_Imports)
        {
            DataProvider.Instance().ZalneLix_UMS_ImportsUpdate(zalneLix_UMS_Imports.ImportId, zalneLix_UMS_Imports.FileName, zalneLix_UMS_Imports.UploadedDate, zalneLix_UMS_Imports.UploadedBy, zalneLix_UMS_Imports.PortalId, zalneLix_UMS_Imports.ImportMode, zalneLix_UMS_Imports.HandlingDuplicates, zalneLix_UMS_Imports.ImportWithSuffix, zalneLix_UMS_Imports.SendNotification, zalneLix_UMS_Imports.Authorized, zalneLix_UMS_Imports.GeneratePasswords, zalneLix_UMS_Imports.GeneratePasswordsType, zalneLix_UMS_Imports.AddRoles, zalneLix_UMS_Imports.AddUserRoles, zalneLix_UMS_Imports.EmailTemplate, zalneLix_UMS_Imports.MappingSchema, zalneLix_UMS_Imports.ReadFirstRow, zalneLix_UMS_Imports.AdditionalRolesXML, zalneLix_UMS_Imports.MappingType, zalneLix_UMS_Imports.ImportNotEmptyProfileData, zalneLix_UMS_Imports.EnableAuditTracking);
        }

        public void Delete(int importId)
        {
            DataProvider.Instance().ZalneLix_UMS_ImportsDelete(importId);
        }

        /// <summary>
        /// Returns null when no row has that id; ImportDB uses the result without a null check, so
        /// the id must exist before an import runs.
        /// </summary>
        public ZalneLix_UMS_ImportsInfo GetItem(int importId)
        {
            return (ZalneLix_UMS_ImportsInfo)CBO.FillObject(DataProvider.Instance().ZalneLix_UMS_ImportsGet(importId), typeof(ZalneLix_UMS_ImportsInfo));
        }

        #endregion
    }
}
