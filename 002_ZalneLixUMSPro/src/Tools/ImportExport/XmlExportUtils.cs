/*
 * Builds an XML export of users, roles, user-role links, profile rows and a custom table, driven
 * by an export template that marks which fields of each kind are included and in what order.
 * GenerateXml picks the included fields for each section, walks the matching data source, and
 * appends each value as an escaped element by string concatenation. The finished text is written
 * to a timestamped file under the module's Templates/Export folder, and the physical path of that
 * file is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Hosting;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using ZalneLix.UMS_Pro.Components;

namespace ZalneLix.UMS_Pro.Tools.ImportExport
{
    public class XmlExportUtils
    {
        /// <summary>
        /// Users and roles are read through reflection on their public properties, while user
        /// roles, profile and custom data come as DataTables whose column names are matched against
        /// the template's field names.
        /// </summary>
        public string GenerateXml(List<UserInfo> usersList, List<DotNetNuke.Security.Roles.RoleInfo> rolesList, System.Data.DataTable userRolesList, System.Data.DataTable profileList, System.Data.DataTable customList, ExportTemplate exportTemplate)
        {
            // Parts are not zero-padded, so an export at 9:05 ends in "_9_5". Two exports within
            // the same minute get the same name.
            var fileName = "" + DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + "_" + DateTime.Now.Hour + "_" + DateTime.Now.Minute;
            var filePath = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UMS_Pro/Templates/Export/" + fileName + ".xml");

            // A file left by an earlier export in the same minute is removed, so the newest export
            // replaces it.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            // Only fields flagged Included are kept, sorted by OrderID. Each list is filtered by
            // its own ExportFieldType, so a field appears in exactly one section.
            var userColumnList = exportTemplate.ExportFields.Where(q => q.Type == ExportFieldType.User && q.Included == true).OrderBy(q => q.OrderID).ToList();
            var roleColumnList = exportTemplate.ExportFields.Where(q => q.Type == ExportFieldType.Role && q.Included == true).OrderBy(q => q.OrderID).ToList();
            var userRoleColumnList = exportTemplate.ExportFields.Where(q => q.Type == ExportFieldType.UserRole && q.Included == true).OrderBy(q => q.OrderID).ToList();
            var profileColumnList = exportTemplate.ExportFields.Where(q => q.Type == ExportFieldType.Profile && q.Included == true).OrderBy(q => q.OrderID).ToList();
            var customColumnList = exportTemplate.ExportFields.Where(q => q.Type == ExportFieldType.CustomTable && q.Included == true).OrderBy(q => q.OrderID).ToList();

            // Sections always come in this order: users, roles, user roles, profile, custom table.
            // A section with no included fields is left out entirely, even its wrapper tag. One root
            // element holds them all, so the file is well-formed XML.
            var xmlString = "<" + ConstsDB.DNN_BACKUP + ">";

            if (userColumnList.Count > 0)
            {
                xmlString += "<USERS>";
                // Each user's fields are written one after another with no per-user wrapper
                // element, so the start of the next user is marked only by the first field
                // repeating.
                for (var i = 0; i < usersList.Count(); i++)
                {
                    for (var y = 0; y < userColumnList.Count(); y++)
                    {
                        // Property lookup ignores case, and the first match wins in this order:
                        // UserInfo, then UserMembership, then UserProfile, then a named profile
                        // property. A field matching none of them produces no element at all.
                        if (typeof(UserInfo).GetProperty(userColumnList[y].FieldName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) != null)
                        {
                            xmlString += "<" + userColumnList[y].FieldName + ">";
                            xmlString += System.Security.SecurityElement.Escape(Utils.GetPropValue(usersList[i], userColumnList[y].FieldName).ToString());
                            xmlString += "</" + userColumnList[y].FieldName + ">";
                        }
                        else if (typeof(UserMembership).GetProperty(userColumnList[y].FieldName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) != null)
                        {
                            xmlString += "<" + userColumnList[y].FieldName + ">";
                            // Membership values are read from the user's Membership object rather
                            // than from the user itself. A blank or whitespace-only value yields
                            // an empty element.
                            object fieldValue = Utils.GetPropValue(usersList[i].Membership, userColumnList[y].FieldName);
                            if (!string.IsNullOrWhiteSpace(fieldValue.ToString()))
                            {
                                xmlString += System.Security.SecurityElement.Escape(fieldValue.ToString());
                            }
                            else
                            {
                                xmlString = xmlString ?? "";
                            }
                            xmlString += "</" + userColumnList[y].FieldName + ">";
                        }
                        else if (typeof(UserProfile).GetProperty(userColumnList[y].FieldName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) != null)
                        {
                            xmlString += "<" + userColumnList[y].FieldName + ">";
                            xmlString += System.Security.SecurityElement.Escape(Utils.GetPropValue(usersList[i].Profile, userColumnList[y].FieldName).ToString());
                            xmlString += "</" + userColumnList[y].FieldName + ">";
                        }
                        else if (usersList.Where(q => q.Profile.GetProperty(userColumnList[y].FieldName) != null).Count() > 0)
                        {
                            // Reached when the name is defined on the profile of at least one user
                            // in the list. A user whose value is null still gets an empty element,
                            // so every user carries the same set of tags.
                            xmlString += "<" + userColumnList[y].FieldName + ">";
                            xmlString += usersList[i].Profile.GetPropertyValue(userColumnList[y].FieldName) != null ? System.Security.SecurityElement.Escape(usersList[i].Profile.GetPropertyValue(userColumnList[y].FieldName).ToString()) : "";
                            xmlString += "</" + userColumnList[y].FieldName + ">";
                        }
                    }
                }
                xmlString += "</USERS>";
            }

            if (roleColumnList.Count > 0)
            {
                xmlString += "<ROLES>";
                for (var i = 0; i < rolesList.Count(); i++)
                {
                    for (var y = 0; y < roleColumnList.Count(); y++)
                    {
                        // Role fields that are not public RoleInfo properties are skipped without
                        // output.
                        if (typeof(DotNetNuke.Security.Roles.RoleInfo).GetProperty(roleColumnList[y].FieldName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) != null)
                        {
                            xmlString += "<" + roleColumnList[y].FieldName + ">";
                            xmlString += System.Security.SecurityElement.Escape(Utils.GetPropValue(rolesList[i], roleColumnList[y].FieldName).ToString());
                            xmlString += "</" + roleColumnList[y].FieldName + ">";
                        }
                    }
                }
                xmlString += "</ROLES>";
            }

            if (userRoleColumnList.Count > 0)
            {
                xmlString += "<USERROLES>";
                for (var i = 0; i < userRolesList.Rows.Count; i++)
                {
                    // Output order here follows the DataTable's column order, not the template's
                    // OrderID. The template only decides which columns appear, and matching is
                    // case-sensitive.
                    for (var y = 0; y < userRolesList.Columns.Count; y++)
                    {
                        if (userRoleColumnList.Where(q => q.FieldName == userRolesList.Columns[y].ColumnName).Count() > 0)
                        {
                            xmlString += "<" + userRolesList.Columns[y].ColumnName + ">";
                            // Database nulls arrive as DBNull rather than null, and
                            // DBNull.ToString() returns an empty string, so they also become empty
                            // elements.
                            xmlString += userRolesList.Rows[i].ItemArray[y] != null ? System.Security.SecurityElement.Escape(userRolesList.Rows[i].ItemArray[y].ToString()) : "";
                            xmlString += "</" + userRolesList.Columns[y].ColumnName + ">";
                        }
                    }
                }
                xmlString += "</USERROLES>";
            }

            if (profileColumnList.Count > 0)
            {
                xmlString += "<PROFILE>";
                for (var i = 0; i < profileList.Rows.Count; i++)
                {
                    for (var y = 0; y < profileList.Columns.Count; y++)
                    {
                        if (profileColumnList.Where(q => q.FieldName == profileList.Columns[y].ColumnName).Count() > 0)
                        {
                            xmlString += "<" + profileList.Columns[y].ColumnName + ">";
                            // Same column matching as the user-roles section: columns are kept
                            // only when a template field name equals the column name exactly.
                            xmlString += profileList.Rows[i].ItemArray[y] != null ? System.Security.SecurityElement.Escape(profileList.Rows[i].ItemArray[y].ToString()) : "";
                            xmlString += "</" + profileList.Columns[y].ColumnName + ">";
                        }
                    }
                }
                xmlString += "</PROFILE>";
            }

            if (customColumnList.Count > 0)
            {
                // The template's CustomTableName is used directly as the wrapper tag for this
                // section.
                xmlString += "<" + exportTemplate.CustomTableName + ">";
                for (var i = 0; i < customList.Rows.Count; i++)
                {
                    for (var y = 0; y < customList.Columns.Count; y++)
                    {
                        if (customColumnList.Where(q => q.FieldName == customList.Columns[y].ColumnName).Count() > 0)
                        {
                            xmlString += "<" + customList.Columns[y].ColumnName + ">";
                            xmlString += customList.Rows[i].ItemArray[y] != null ? System.Security.SecurityElement.Escape(customList.Rows[i].ItemArray[y].ToString()) : "";
                            xmlString += "</" + customList.Columns[y].ColumnName + ">";
                        }
                    }
                }
                xmlString += "</" + exportTemplate.CustomTableName + ">";
            }

            xmlString += "</" + ConstsDB.DNN_BACKUP + ">";

            // The whole document is built in memory first and written in one call, so the file
            // appears only after every section is complete.
            File.WriteAllText(filePath, xmlString);

            // The caller receives the server-side physical path, not a virtual or URL path.
            return filePath;
        }
    }
}
