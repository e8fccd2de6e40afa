// Stand-in for DNN's PortalController and PortalInfo: the portals of the Portals table.
using System;
using System.Collections;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Portals
{
    public class PortalInfo
    {
        public PortalInfo()
        {
            DefaultLanguage = "en-US";
            HomeTabId = AdminTabId = SuperTabId = SplashTabId = LoginTabId = UserTabId = -1;
        }

        public int PortalID { get; set; }
        public string PortalName { get; set; }
        public string HomeDirectory { get; set; }
        public int AdministratorId { get; set; }
        public string LogoFile { get; set; }
        public string FooterText { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int UserRegistration { get; set; }
        public int BannerAdvertising { get; set; }
        public string Currency { get; set; }
        public string Email { get; set; }
        public float HostFee { get; set; }
        public int HostSpace { get; set; }
        public int PageQuota { get; set; }
        public int UserQuota { get; set; }
        public int AdministratorRoleId { get; set; }
        public string AdministratorRoleName { get; set; }
        public int RegisteredRoleId { get; set; }
        public string RegisteredRoleName { get; set; }
        public string Description { get; set; }
        public string KeyWords { get; set; }
        public string BackgroundFile { get; set; }
        public Guid GUID { get; set; }
        public int AdminTabId { get; set; }
        public int SuperTabId { get; set; }
        public int SplashTabId { get; set; }
        public int HomeTabId { get; set; }
        public int LoginTabId { get; set; }
        public int UserTabId { get; set; }
        public string DefaultLanguage { get; set; }
        public int Pages { get; set; }
        public int Users { get; set; }
        public string CultureCode { get; set; }
    }

    public class PortalController
    {
        private static readonly PortalController _instance = new PortalController();

        public static PortalController Instance
        {
            get { return _instance; }
        }

        public PortalInfo GetPortal(int portalId)
        {
            ArrayList portals = Read("WHERE p.PortalID = @p0", portalId);
            return portals.Count == 0 ? null : (PortalInfo)portals[0];
        }

        public ArrayList GetPortals()
        {
            return Read("ORDER BY p.PortalID");
        }

        /// <summary>The portal of the current request.</summary>
        public PortalSettings GetCurrentPortalSettings()
        {
            return HttpContext.Current == null ? null : (PortalSettings)HttpContext.Current.Items["PortalSettings"];
        }

        private static ArrayList Read(string where, params object[] values)
        {
            return CBO.FillCollection(HostData.Query("SELECT p.* FROM {databaseOwner}{objectQualifier}Portals p " + where, values).CreateDataReader(), typeof(PortalInfo));
        }
    }

    public interface IPortalAliasController
    {
        PortalAliasInfo GetPortalAlias(string alias);

        System.Collections.Generic.IEnumerable<PortalAliasInfo> GetPortalAliasesByPortalId(int portalId);
    }

    public class PortalAliasController : ServiceLocator<IPortalAliasController, PortalAliasController>, IPortalAliasController
    {
        public PortalAliasInfo GetPortalAlias(string alias)
        {
            ArrayList aliases = Read("WHERE a.HTTPAlias = @p0", alias);
            return aliases.Count == 0 ? null : (PortalAliasInfo)aliases[0];
        }

        public PortalAliasInfo GetPortalAlias(string alias, int portalId)
        {
            ArrayList aliases = Read("WHERE a.HTTPAlias = @p0 AND a.PortalID = @p1", alias, portalId);
            return aliases.Count == 0 ? null : (PortalAliasInfo)aliases[0];
        }

        public System.Collections.Generic.IEnumerable<PortalAliasInfo> GetPortalAliasesByPortalId(int portalId)
        {
            foreach (PortalAliasInfo alias in Read("WHERE a.PortalID = @p0 ORDER BY a.PortalAliasID", portalId))
            {
                yield return alias;
            }
        }

        private static ArrayList Read(string where, params object[] values)
        {
            return CBO.FillCollection(HostData.Query("SELECT a.* FROM {databaseOwner}{objectQualifier}PortalAlias a " + where, values).CreateDataReader(), typeof(PortalAliasInfo));
        }
    }
}
