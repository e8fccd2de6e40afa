/*
 * Keeps the product's licence data and answers licence questions for the views. LicenseDomainsInfo
 * and LicenseKeyInfo are written and read as XML through LicenseUtilsConfig.Serialize and
 * Deserialize. LicenseTools runs the trial checker or the domain monitor only when the HTTP cache
 * has no answer, then keeps each answer for 15 minutes under its own key. LicenseUtilsConfig fixes
 * the key file's path and builds the licence client for the request's alias. Every cached call
 * needs a live HttpContext, so these helpers work only while a request is being handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml.Serialization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using ZalneLix.Fusion.LS.Client;
using ZalneLix.Fusion.LS.Client.LicService;

namespace ZalneLix.UDM_Pro.Tools.Licensing
{
    /// <summary>
    /// The registered domains as kept in the licence key file's companion list.
    /// </summary>
    [Serializable]
    public class LicenseDomainsInfo
    {
        /// <summary>
        /// XmlSerializer writes the list as a Domains element holding one Domain element per entry,
        /// and the field must stay public to be serialized.
        /// </summary>
        [XmlArray("Domains"), XmlArrayItem("Domain", typeof(LicenseDomain))]
        public List<LicenseDomain> _listDomains;

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create the object, and it leaves the
        /// list empty rather than null.
        /// </summary>
        public LicenseDomainsInfo()
        {
            _listDomains = new List<LicenseDomain>();
        }

        public void AddEditDomain(string domainAlias, DateTime pLastDateCheck, string pDomainStatus)
        {
            // Aliases match exactly, case included, so "Site.com" and "site.com" become two
            // entries. An existing entry keeps its alias and gets the new date and status.
            LicenseDomain d = _listDomains.Find(p => p.DomainAlias == domainAlias);
            if (d == null)
            {
                d = new LicenseDomain();
                d.DomainAlias = domainAlias;
                _listDomains.Add(d);
            }
            d.LastDateCheck = pLastDateCheck;
            d.DomainStatus = pDomainStatus;
        }
    }

    public class LicenseDomain
    {
        public string DomainAlias { get; set; }
        public DateTime LastDateCheck { get; set; }
        public string DomainStatus { get; set; }
    }

    [Serializable]
    public class LicenseKeyInfo
    {
        public string LicenseKey { get; set; }
    }

    /// <summary>
    /// Trial and registration state of the product for the views (part 001's trial checker and the registered domains).
    /// </summary>
    public abstract class LicenseTools
    {
        public static bool IsEvaluationExpired(string pHostUrl)
        {
            // The key does not include pHostUrl, so for 15 minutes every caller gets the answer
            // worked out for the first caller's host.
            return Cached("FusionDL_License_IsExpired_Cache", delegate { return CheckTrial(pHostUrl).IsExpired; });
        }

        public static int ReturnEvaluationDaysLeft(string pHostUrl)
        {
            // The "0" format rounds to whole days, so 4.6 days left gives "5" and then 5.
            return Cached("FusionDL_License_NoOfDaysLeft_Cache", delegate { return Convert.ToInt32(CheckTrial(pHostUrl).ExpireTime.TotalDays.ToString("0")); });
        }

        public static Dictionary<string, InstallationStatus> ReturnAllLicensedDomains()
        {
            // Building the monitor reads its stored domains, and only its domain-to-status pairs
            // are cached.
            return Cached("FusionDL_License_Domains_Cache", delegate { return new RegisteredLicenseMonitorEx().RegisteredDomainsPairs; });
        }

        private static TrialChecker CheckTrial(string pHostUrl)
        {
            // Each call makes a new checker, so a miss on both the expiry key and the days-left
            // key runs two separate checks.
            TrialChecker trialChecker = new TrialChecker(Assembly.GetExecutingAssembly(), pHostUrl);
            trialChecker.Check();
            return trialChecker;
        }

        /// <summary>The value kept in the cache under the key for 15 minutes, computed where the cache has none.</summary>
        private static T Cached<T>(string key, Func<T> compute)
        {
            // HttpContext.Current is null outside a request, and this line would then throw.
            object cached = HttpContext.Current.Cache[key];
            if (cached != null)
            {
                // A cached object of another type under the same key would fail this cast with
                // InvalidCastException.
                return (T)cached;
            }
            T value = compute();
            // Insert replaces any item under the key. The expiry is absolute and TimeSpan.Zero
            // turns sliding expiry off, so an entry lives 15 minutes however often it is read.
            HttpContext.Current.Cache.Insert(key, value, null, DateTime.Now.AddMinutes(15), TimeSpan.Zero);
            return value;
        }

        public static bool IsAnyDomainRegistered()
        {
            // An empty domain list gives false.
            foreach (InstallationStatus status in ReturnAllLicensedDomains().Values)
            {
                if (status == InstallationStatus.Registered)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Whether the signed-in user administers the portal (or the host).</summary>
        public static bool IsAdmin()
        {
            // Host users pass at once. Others need a current portal with a non-empty administrator
            // role name and membership of that role.
            UserInfo user = UserController.GetCurrentUserInfo();
            PortalSettings portal = PortalController.GetCurrentPortalSettings();
            return user.IsSuperUser || (portal != null && !string.IsNullOrEmpty(portal.AdministratorRoleName) && user.IsInRole(portal.AdministratorRoleName));
        }
    }

    /// <summary>
    /// The licence key file, the alias the product is registered for, and the licence client for a key.
    /// </summary>
    public static class LicenseUtilsConfig
    {
        public static string ReturnLicenseKeyFileName()
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.UDM_Pro\\Config\\udmprolic.rgv";
        }

        public static void Serialize(string file, object o)
        {
            // The folder is made first so File.CreateText finds it, and CreateText then overwrites
            // any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (StreamWriter writer = File.CreateText(file))
            {
                new XmlSerializer(o.GetType()).Serialize(writer, o);
            }
        }

        /// <summary>
        /// The object is used only for its runtime type: passing a new LicenseKeyInfo makes the
        /// result a LicenseKeyInfo, which the caller casts.
        /// </summary>
        public static object Deserialize(string file, object o)
        {
            using (StreamReader reader = File.OpenText(file))
            {
                return new XmlSerializer(o.GetType()).Deserialize(reader);
            }
        }

        /// <summary>The portal alias of the request, lower-cased, or the request's host and port.</summary>
        public static string ReturnProperAlias(HttpRequest request)
        {
            PortalSettings portal = PortalController.GetCurrentPortalSettings();
            if (portal != null && portal.PortalAlias != null)
            {
                return portal.PortalAlias.HTTPAlias.ToLower();
            }
            // Authority keeps a non-default port, so a request to localhost on port 8080 gives
            // "localhost:8080".
            return request.Url.Authority.ToLower();
        }

        public static LicenseUtility ReturnLicenseInstallationStatus(HttpRequest request, string licenseKey)
        {
            // The client is bound to this assembly, the given key and the alias of the current
            // request.
            return new LicenseUtility(Assembly.GetExecutingAssembly(), licenseKey, ReturnProperAlias(request));
        }
    }
}
