// Stand-in for DNN's roles: a role (table Roles), a role group (table RoleGroups), and the role provider that the
// dotnetnuke/roles section of web.config names (DNN's own by default), which keeps the roles and the users' roles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework.Providers;

namespace DotNetNuke.Security.Roles
{
    public enum SecurityMode
    {
        SecurityRole = 0,
        SocialGroup = 1,
        Both = 2
    }

    public enum RoleStatus
    {
        Pending = -1,
        Disabled = 0,
        Approved = 1
    }

    public class RoleInfo
    {
        public RoleInfo()
        {
            RoleID = Null.NullInteger;
            RoleGroupID = Null.NullInteger;
            BillingFrequency = "N";
            TrialFrequency = "N";
            Status = RoleStatus.Approved;
        }

        public int RoleID { get; set; }
        public int PortalID { get; set; }
        public int RoleGroupID { get; set; }
        public string RoleName { get; set; }
        public string Description { get; set; }
        public bool IsPublic { get; set; }
        public bool AutoAssignment { get; set; }
        public float ServiceFee { get; set; }
        public string BillingFrequency { get; set; }
        public int BillingPeriod { get; set; }
        public float TrialFee { get; set; }
        public int TrialPeriod { get; set; }
        public string TrialFrequency { get; set; }
        public string IconFile { get; set; }
        public string RSVPCode { get; set; }
        public SecurityMode SecurityMode { get; set; }
        public RoleStatus Status { get; set; }
    }

    public class RoleGroupInfo
    {
        public RoleGroupInfo()
        {
            RoleGroupID = Null.NullInteger;
        }

        public int RoleGroupID { get; set; }
        public int PortalID { get; set; }
        public string RoleGroupName { get; set; }
        public string Description { get; set; }
    }

    public abstract class RoleProvider
    {
        public static RoleProvider Instance()
        {
            return (RoleProvider)ConfiguredProvider.Create("roles", typeof(DNNRoleProvider));
        }

        public abstract IList<RoleInfo> GetRoles(int portalId);

        public abstract int CreateRole(RoleInfo role);

        public abstract void UpdateRole(RoleInfo role);

        public abstract void DeleteRole(RoleInfo role);

        public abstract IList<UserRoleInfo> GetUserRoles(UserInfo user);

        public abstract bool AddUserToRole(int portalId, UserInfo user, UserRoleInfo userRole);

        public abstract void UpdateUserRole(UserRoleInfo userRole);

        public abstract void RemoveUserFromRole(int portalId, UserInfo user, UserRoleInfo userRole);
    }

    public class DNNRoleProvider : RoleProvider
    {
        private const string _roleColumns = "RoleID, PortalID, IFNULL(RoleGroupID, -1) AS RoleGroupID, RoleName, Description, IsPublic, AutoAssignment, ServiceFee, BillingFrequency, BillingPeriod, " +
            "TrialFee, TrialPeriod, TrialFrequency, IconFile, RSVPCode, SecurityMode, Status";

        public override IList<RoleInfo> GetRoles(int portalId)
        {
            List<RoleInfo> roles = new List<RoleInfo>();
            foreach (RoleInfo role in CBO.FillCollection(HostData.Query("SELECT " + _roleColumns + " FROM {databaseOwner}{objectQualifier}Roles WHERE PortalID = @p0 ORDER BY RoleName", portalId).CreateDataReader(), typeof(RoleInfo)))
            {
                roles.Add(role);
            }
            return roles;
        }

        public override int CreateRole(RoleInfo role)
        {
            DataTable created = HostData.Query("INSERT INTO {databaseOwner}{objectQualifier}Roles (PortalID, RoleGroupID, RoleName, Description, IsPublic, AutoAssignment, ServiceFee, BillingFrequency, " +
                "BillingPeriod, TrialFee, TrialPeriod, TrialFrequency, IconFile, RSVPCode, SecurityMode, Status) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15); " +
                "SELECT LAST_INSERT_ID()", RoleValues(role));
            role.RoleID = Convert.ToInt32(created.Rows[0][0]);
            return role.RoleID;
        }

        public override void UpdateRole(RoleInfo role)
        {
            List<object> values = new List<object>(RoleValues(role));
            values.Add(role.RoleID);
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Roles SET PortalID = @p0, RoleGroupID = @p1, RoleName = @p2, Description = @p3, IsPublic = @p4, AutoAssignment = @p5, " +
                "ServiceFee = @p6, BillingFrequency = @p7, BillingPeriod = @p8, TrialFee = @p9, TrialPeriod = @p10, TrialFrequency = @p11, IconFile = @p12, RSVPCode = @p13, SecurityMode = @p14, " +
                "Status = @p15 WHERE RoleID = @p16", values.ToArray());
        }

        public override void DeleteRole(RoleInfo role)
        {
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserRoles WHERE RoleID = @p0; DELETE FROM {databaseOwner}{objectQualifier}Roles WHERE RoleID = @p0", role.RoleID);
        }

        public override IList<UserRoleInfo> GetUserRoles(UserInfo user)
        {
            List<UserRoleInfo> userRoles = new List<UserRoleInfo>();
            foreach (UserRoleInfo userRole in CBO.FillCollection(HostData.Query("SELECT ur.UserRoleID, ur.UserID, ur.RoleID, r.PortalID, r.RoleName, IFNULL(ur.ExpiryDate, '0001-01-01') AS ExpiryDate, " +
                "IFNULL(ur.EffectiveDate, '0001-01-01') AS EffectiveDate, ur.IsTrialUsed FROM {databaseOwner}{objectQualifier}UserRoles ur JOIN {databaseOwner}{objectQualifier}Roles r ON r.RoleID = ur.RoleID " +
                "WHERE ur.UserID = @p0 AND r.PortalID = @p1 ORDER BY r.RoleName", user.UserID, user.PortalID).CreateDataReader(), typeof(UserRoleInfo)))
            {
                userRoles.Add(userRole);
            }
            return userRoles;
        }

        public override bool AddUserToRole(int portalId, UserInfo user, UserRoleInfo userRole)
        {
            DataTable created = HostData.Query("INSERT INTO {databaseOwner}{objectQualifier}UserRoles (UserID, RoleID, ExpiryDate, EffectiveDate, IsTrialUsed) VALUES (@p0, @p1, @p2, @p3, @p4); SELECT LAST_INSERT_ID()",
                user.UserID, userRole.RoleID, NullDate(userRole.ExpiryDate), NullDate(userRole.EffectiveDate), userRole.IsTrialUsed);
            userRole.UserRoleID = Convert.ToInt32(created.Rows[0][0]);
            return true;
        }

        public override void UpdateUserRole(UserRoleInfo userRole)
        {
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}UserRoles SET ExpiryDate = @p1, EffectiveDate = @p2, IsTrialUsed = @p3 WHERE UserRoleID = @p0",
                userRole.UserRoleID, NullDate(userRole.ExpiryDate), NullDate(userRole.EffectiveDate), userRole.IsTrialUsed);
        }

        public override void RemoveUserFromRole(int portalId, UserInfo user, UserRoleInfo userRole)
        {
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserRoles WHERE UserID = @p0 AND RoleID = @p1", user.UserID, userRole.RoleID);
        }

        private static object[] RoleValues(RoleInfo role)
        {
            return new object[] { role.PortalID, role.RoleGroupID < 0 ? null : (object)role.RoleGroupID, role.RoleName, role.Description, role.IsPublic, role.AutoAssignment,
                role.ServiceFee, role.BillingFrequency ?? "N", role.BillingPeriod, role.TrialFee, role.TrialPeriod, role.TrialFrequency ?? "N", role.IconFile, role.RSVPCode,
                (int)role.SecurityMode, (int)role.Status };
        }

        private static object NullDate(DateTime date)
        {
            return date == Null.NullDate ? null : (object)date;
        }
    }
}
