/*
 * Static helpers for a DotNetNuke module: role membership checks and changes, event logging,
 * turning physical paths and request URLs into alias-based addresses, drop-down selection, and XML
 * file serialization. ReturnProperAlias finds the current site alias by calling ReturnAliasFromUrl
 * on the request URL, then prefers a per-tab alias from ReturnPortalAliasByTabId. That method
 * keeps a tab-to-alias dictionary in the ASP.NET cache for an hour. The role helpers share one
 * pattern: look the role up by name, throw when it is missing, and change membership only when
 * needed.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Entities.Portals;
using ZalneLix.QueryManager.Data;

namespace ZalneLix.QueryManager.Tools
{
	/// <summary>
	/// Utils
	/// </summary>
	public abstract class Utils
	{
		#region "Utils"

		public static bool IsUserInRole(int portalId, int userId, string rolename)
		{
			bool isinrole = false;
			// A userId of zero or less returns false without any lookup, so an unknown role name
			// is only reported for real users.
			if (userId > 0)
			{
				RoleController rc = new RoleController();
				RoleInfo role = rc.GetRoleByName(portalId, rolename);
				if (!(role == null))
				{
					RoleInfo ur = rc.GetUserRole(portalId, userId, role.RoleID);
					if (!(ur == null))
					{
						isinrole = true;
					}
				}
				else
				{
					throw new Exception(string.Format("Role '{0}' not found in current portal", rolename));
				}
			}
			return isinrole;
		}
		public static void RemoveUserFromRole(int portalId, int userId, string rolename)
		{
			UserInfo ui = UserController.GetUserById(portalId, userId);
			// When the user is not found, nothing happens, and the role name is not checked
			// either.
			if (!(ui == null))
			{
				RoleController rc = new RoleController();
				RoleInfo role = rc.GetRoleByName(portalId, rolename);
				if (!(role == null))
				{
					RoleInfo ur = rc.GetUserRole(portalId, userId, role.RoleID);
					// The delete runs only for an existing membership, so removing a user who is
					// not in the role does nothing.
					if (!(ur == null))
					{
						rc.DeleteUserRole(portalId, userId, role.RoleID);
					}
				}
				else
				{
					throw new Exception(string.Format("Role {0} not found in current portal", rolename));
				}
			}
		}
		public static void AddUserToRole(int portalId, int userId, string rolename)
		{
			UserInfo ui = UserController.GetUserById(portalId, userId);
			if (!(ui == null))
			{

				RoleController rc = new RoleController();
				RoleInfo role = rc.GetRoleByName(portalId, rolename);
				if (!(role == null))
				{
					RoleInfo ur = rc.GetUserRole(portalId, userId, role.RoleID);
					// The role is added only when no membership exists, so a repeated call does
					// not add the role twice. Null.NullDate is passed as the expiry date.
					if (ur == null)
					{
						rc.AddUserRole(portalId, userId, role.RoleID, Null.NullDate);
					}
				}
				else
				{
					throw new Exception(string.Format("Role {0} not found in current portal", rolename));
				}
			}
		}
		public static void LogEvent(string source, string message)
		{
			EventLogController elc = new EventLogController();
			LogInfo log = new LogInfo();
			// Every message is logged under the GENERAL_EXCEPTION log type, with source as the
			// property name and message as its value.
			log.LogTypeKey = "GENERAL_EXCEPTION";
			log.AddProperty(source, message);
			elc.AddLog(log);
		}
		public static string GetVirtualPath(string physicalPath)
		{
			if (string.IsNullOrEmpty(physicalPath))
				return "";

			string rootPath = HttpContext.Current.Server.MapPath("~/");

			physicalPath = physicalPath.Replace(rootPath, "");
			physicalPath = physicalPath.Replace("\\", "/");
			return "http://" + Globals.GetPortalSettings().PortalAlias.HTTPAlias + "/" + physicalPath;
		}
		public static void ddlSelectItem(DropDownList ddl, string selVal)
		{
			// The selection is cleared first so that at most one item ends up selected; when no
			// value matches, nothing is selected.
			ddl.ClearSelection();
			ListItem li = ddl.Items.FindByValue(selVal);
			if (li != null) li.Selected = true;
		}

		public static void ddlSelectItemByText(DropDownList ddl, string selVal)
		{
			ddl.ClearSelection();

			ListItem li = ddl.Items.FindByText(selVal);

			if (li != null) li.Selected = true;
		}

		public static string ReturnProperAlias(HttpRequest request)
		{
			string sPortalName = request.Url.AbsoluteUri;
			int tabId = -1;
			// A missing or non-numeric tabid gives Null.NullInteger (-1), which skips the
			// tab-based lookup below.
			if (!int.TryParse(request.QueryString["tabid"], out tabId))
			{
				tabId = Null.NullInteger;
			}

			string retval = Utils.ReturnAliasFromUrl(sPortalName, request.Url.Scheme, true);

			if (tabId != -1)
			{
				// A non-empty per-tab alias takes priority over the one derived from the URL, and
				// it is lowercased.
				string alias = Utils.ReturnPortalAliasByTabId(tabId).ToLower();
				if (!string.IsNullOrEmpty(alias))
				{
					retval = alias;
				}
			}
			return retval;
		}
		public static string ReturnAliasFromUrl(string inputUrl, string pScheme, bool replaceScheme)
		{
			string sTestPortal = "";
			// Splitting on '/' gives parts such as "http:", "", host, path segments. Parts
			// containing "http" and empty parts are skipped, so the scheme and the empty part
			// between the slashes are ignored.
			string[] arrURLparts = inputUrl.Split(System.Convert.ToChar("/"));
			PortalAliasInfo tAlias = null;
			PortalAliasInfo tAlias2 = null;

			if (arrURLparts.Length > 0)
			{
				foreach (string sURLpart in arrURLparts)
				{
					if (sURLpart.Contains("http") | string.IsNullOrEmpty(sURLpart))
					{
						//Do Nothing
					}
					else
					{
						if (sTestPortal == "")
						{
							sTestPortal = sURLpart;
						}
						else
						{
							sTestPortal = sTestPortal + "/" + sURLpart;
						}
						// The path grows one segment at a time until some prefix matches an alias.
						// After that, one more segment is tried: if the longer path is also an
						// alias, it is kept, otherwise the segment is removed again. Either way
						// the loop stops. Example: with parts A, B, C and A an alias, A/B is
						// tried; when A/B is no alias, A is returned.
						if (tAlias == null)
							tAlias = DotNetNuke.Entities.Portals.PortalAliasController.GetPortalAliasInfo(sTestPortal);
						else
						{
							tAlias2 = DotNetNuke.Entities.Portals.PortalAliasController.GetPortalAliasInfo(sTestPortal);
							if (tAlias2 == null)
							{
								sTestPortal = sTestPortal.Replace("/" + sURLpart, "");
								break;
							}
							break;
						}

					}
				}
			}
			if (replaceScheme)
				sTestPortal = sTestPortal.Replace(pScheme + "://", "");

			return sTestPortal;
		}

		public static string ReturnPortalAliasByTabId(int tabId)
		{
			// Returns the alias stored for the tab, or "" when the tab has no row, even after the
			// table is reloaded from the database.
			Dictionary<string, string> d = new Dictionary<string, string>();
			string key = tabId.ToString();
			if (HttpContext.Current.Cache["ZALNELIX_QueryManager_TabsPortalAlias_Cache"] != null)
			{
				d = (Dictionary<string, string>)HttpContext.Current.Cache["ZALNELIX_QueryManager_TabsPortalAlias_Cache"];
				if (d.ContainsKey(key))
				{
					return d[key];
				}
				else
				{
					// Builds a new dictionary rather than changing the instance held in the cache,
					// so other readers holding it are not affected.
					d = new Dictionary<string, string>();
					// A miss in the cached dictionary drops the whole cache entry and reloads
					// every tab, so a newly added tab is found without waiting for the hour to
					// pass.
					HttpContext.Current.Cache.Remove("ZALNELIX_QueryManager_TabsPortalAlias_Cache");
					IDataReader dr = DataProvider.Instance().ZalneLix_QueryManager_GetDomainAliasByTabs();
					DataTable dt =
							Globals.ConvertDataReaderToDataTable(dr);
					foreach (DataRow dro in dt.Rows)
					{
						// Rows must have distinct TabID values, because Dictionary.Add throws on a
						// repeated key.
						d.Add(dro["TabID"].ToString(), dro["DomainAlias"].ToString());
					}
					// Absolute expiry one hour from now, with no sliding renewal; High priority
					// makes this entry less likely to be evicted under memory pressure.
					DateTime expiration = DateTime.Now.AddMinutes(60);
					// Cache.Add does not replace an entry that is already there. The check only
					// skips the call when another request has cached a dictionary in the meantime.
					if (HttpContext.Current.Cache["ZALNELIX_QueryManager_TabsPortalAlias_Cache"] == null)
					{
						HttpContext.Current.Cache.Add("ZALNELIX_QueryManager_TabsPortalAlias_Cache", d, null, expiration,
									System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.High, null);
					}
					if (d.ContainsKey(key))
					{
						return d[key];
					}
				}
			}
			else
			{
				IDataReader dr = DataProvider.Instance().ZalneLix_QueryManager_GetDomainAliasByTabs();
				DataTable dt =
						Globals.ConvertDataReaderToDataTable(dr);
				foreach (DataRow dro in dt.Rows)
				{
					d.Add(dro["TabID"].ToString(), dro["DomainAlias"].ToString());
				}
				DateTime expiration = DateTime.Now.AddMinutes(60);
				if (HttpContext.Current.Cache["ZALNELIX_QueryManager_TabsPortalAlias_Cache"] == null)
				{
					HttpContext.Current.Cache.Add("ZALNELIX_QueryManager_TabsPortalAlias_Cache", d, null, expiration,
								System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.High, null);
				}
				if (d.ContainsKey(key))
				{
					return d[key];
				}
			}
			return "";
		}
		public static string ReturnLicenseKeyFileName()
		{
			return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.QueryManager\\Config\\qmmaplic.rgv";
		}

		public static object Deserialize(string file, object o)
		{
			// The passed object is used only for its runtime type; the result is a new instance
			// read from the file.
			XmlSerializer xmlS = new XmlSerializer(o.GetType());
			StreamReader stream = File.OpenText(file);
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTDs are ignored and no resolver is set, so the reader does not fetch external
			// resources while reading the file.
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			o = xmlS.Deserialize(XmlReader.Create(stream, settings));
			stream.Close();
			return o;
		}
		public static string ReturnLicenseFolderName()
		{
			return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.QueryManager\\Config\\";
		}
		public static void Serialize(string file, object o)
		{
			XmlSerializer xmlS = new XmlSerializer(o.GetType());
			// CreateText overwrites any existing file. The writer is flushed and closed so the
			// whole XML is written to disk.
			StreamWriter streamWr = File.CreateText(file);
			xmlS.Serialize(streamWr, o);
			streamWr.Flush();
			streamWr.Close();
		}
		#endregion

		#region "Constructor"

		//abstract classes can not be instantiated
		protected Utils()
		{ }

		#endregion
	}
}
