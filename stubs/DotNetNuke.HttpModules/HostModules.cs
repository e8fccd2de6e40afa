// Stand-ins for DNN's request modules: the portal of the request from its alias, and sign-in, which is a plain
// stand-in here: the signed-in user is the one the host's settings name (appSettings "SignedInUser").
using System;
using System.Configuration;
using System.Data;
using System.Security.Principal;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.HttpModules
{
    public class UrlRewriteModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.BeginRequest += OnBeginRequest;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The request's path is never rewritten here: the handler only matches the host to a
        /// portal alias and leaves the settings in context.Items, whereas DNN's UrlRewriteModule
        /// also maps friendly URLs onto tab pages.
        /// </summary>
        private static void OnBeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            Uri url = context.Request.Url;
            DataTable alias = HostData.Query("SELECT a.PortalAliasID, a.PortalID, a.HTTPAlias, p.PortalName, p.HomeDirectory, p.AdministratorId, p.AdministratorRoleId, r.RoleName " +
                "FROM {databaseOwner}{objectQualifier}PortalAlias a JOIN {databaseOwner}{objectQualifier}Portals p ON p.PortalID = a.PortalID " +
                "LEFT JOIN {databaseOwner}{objectQualifier}Roles r ON r.RoleID = p.AdministratorRoleId " +
                "WHERE a.HTTPAlias = @p0 OR a.HTTPAlias = @p1 ORDER BY LENGTH(a.HTTPAlias) DESC", url.Authority, url.Host);
            if (alias.Rows.Count == 0)
            {
                return;
            }
            DataRow row = alias.Rows[0];
            PortalSettings settings = new PortalSettings();
            settings.PortalId = (int)row["PortalID"];
            settings.PortalName = (string)row["PortalName"];
            // The portal's folder as a URL path (/Portals/1/), as DNN's PortalSettings gives it.
            settings.HomeDirectory = DotNetNuke.Common.Globals.ApplicationPath + "/" + (string)row["HomeDirectory"] + "/";
            settings.AdministratorId = row["AdministratorId"] == DBNull.Value ? -1 : (int)row["AdministratorId"];
            settings.AdministratorRoleId = row["AdministratorRoleId"] == DBNull.Value ? -1 : (int)row["AdministratorRoleId"];
            settings.AdministratorRoleName = row["RoleName"] as string;
            settings.PortalAlias = new PortalAliasInfo();
            settings.PortalAlias.PortalAliasID = (int)row["PortalAliasID"];
            settings.PortalAlias.PortalID = settings.PortalId;
            settings.PortalAlias.HTTPAlias = (string)row["HTTPAlias"];
            int tabId;
            if (int.TryParse(context.Request.QueryString["tabid"], out tabId))
            {
                DataTable tab = HostData.Query("SELECT TabID, PortalID, TabName FROM {databaseOwner}{objectQualifier}Tabs WHERE TabID = @p0 AND PortalID = @p1", tabId, settings.PortalId);
                if (tab.Rows.Count == 1)
                {
                    settings.ActiveTab = new TabInfo();
                    settings.ActiveTab.TabID = tabId;
                    settings.ActiveTab.PortalID = settings.PortalId;
                    settings.ActiveTab.TabName = (string)tab.Rows[0]["TabName"];
                }
            }
            context.Items["PortalSettings"] = settings;
        }
    }
}

namespace DotNetNuke.HttpModules.Membership
{
    public class MembershipModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += OnAuthenticateRequest;
        }

        public void Dispose()
        {
        }

        private static void OnAuthenticateRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            PortalSettings portal = (PortalSettings)context.Items["PortalSettings"];
            string username = ConfigurationManager.AppSettings["SignedInUser"];
            if (portal == null || string.IsNullOrEmpty(username))
            {
                return;
            }
            DataTable found = HostData.Query("SELECT u.UserID, u.Username, u.DisplayName, u.Email, u.IsSuperUser FROM {databaseOwner}{objectQualifier}Users u " +
                "WHERE u.Username = @p0 AND (u.IsSuperUser = 1 OR EXISTS (SELECT 1 FROM {databaseOwner}{objectQualifier}UserPortals up WHERE up.UserId = u.UserID AND up.PortalId = @p1))",
                username, portal.PortalId);
            if (found.Rows.Count == 0)
            {
                return;
            }
            DataRow row = found.Rows[0];
            UserInfo user = new UserInfo();
            user.UserID = (int)row["UserID"];
            user.PortalID = portal.PortalId;
            user.Username = (string)row["Username"];
            user.DisplayName = (string)row["DisplayName"];
            user.Email = (string)row["Email"];
            user.IsSuperUser = Convert.ToBoolean(row["IsSuperUser"]);
            DataTable roles = HostData.Query("SELECT r.RoleName FROM {databaseOwner}{objectQualifier}UserRoles ur JOIN {databaseOwner}{objectQualifier}Roles r ON r.RoleID = ur.RoleID " +
                "WHERE ur.UserID = @p0 AND r.PortalID = @p1", user.UserID, portal.PortalId);
            user.Roles = new string[roles.Rows.Count];
            for (int i = 0; i < roles.Rows.Count; i++)
            {
                user.Roles[i] = (string)roles.Rows[i]["RoleName"];
            }
            context.Items["UserInfo"] = user;
            context.User = new GenericPrincipal(new GenericIdentity(user.Username, "DNN"), user.Roles);
        }
    }
}
