using System;
using System.Collections;
using System.Data;
using System.Text;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;

namespace ZalneLix.SEO.SiteMap.Utils
{
    /// <summary>
    /// Sitemap url entries for the pages of the modules that SaveFullSiteMapEx asks for: forum threads, MyProfile
    /// pages, UVG videos and Property Agent properties. Like the other generators, each gives url elements with
    /// no urlset wrapper, only for pages that all users may view, and nothing when the module is not installed.
    /// </summary>
    internal static class ModuleContentSiteMapGen
    {
        /// <summary>The entry of one address, with today's date as lastmod, as the other generators write it.</summary>
        internal static void AppendUrl(StringBuilder s, string location, string frequency, string priority)
        {
            s.AppendLine("<url>");
            s.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(location)));
            s.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
            s.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
            s.AppendLine(string.Format("<priority>{0}</priority>", priority));
            s.AppendLine("</url>");
        }

        /// <summary>The absolute address of a page with parameters, or null when all users may not view the page.</summary>
        internal static string PageUrl(int portalId, int tabId, string mainUrl, params string[] parameters)
        {
            TabInfo tab = new TabController().GetTab(tabId, portalId, false);
            if (tab == null || !Utils.CheckTabRoles(tab.TabPermissions))
            {
                return null;
            }
            string url = Utils.ResolveUrl2(Globals.NavigateURL(tabId, "", parameters), mainUrl);
            return url.StartsWith("/") ? mainUrl.TrimEnd('/') + url : url;
        }

        /// <summary>One entry for the page of each module instance in the list.</summary>
        internal static string ModulePages(ArrayList modules, int portalId, string mainUrl, string frequency, string priority)
        {
            StringBuilder s = new StringBuilder();
            foreach (ModuleInfo module in modules)
            {
                string location = module.IsDeleted ? null : PageUrl(portalId, module.TabID, mainUrl);
                if (location != null)
                {
                    AppendUrl(s, location, frequency, priority);
                }
            }
            return s.ToString();
        }
    }

    /// <summary>The pages of the portal's Forum modules, where their threads are listed.</summary>
    internal static class ForumSiteMapGenerator
    {
        public static string GetSiteMapsThreads(int portalId, string mainUrl, string portalAliasId, string frequency, string priority)
        {
            return ModuleContentSiteMapGen.ModulePages(Utils.GetForumModulesId(portalId), portalId, mainUrl, frequency, priority);
        }
    }

    /// <summary>The pages of the portal's MyProfile modules.</summary>
    internal static class MyProfileSiteMapGenerator
    {
        public static string GetSiteMapsMyProfile(int portalId, string mainUrl, string portalAliasId, string frequency, string priority)
        {
            return ModuleContentSiteMapGen.ModulePages(Utils.GetMyProfileModulesId(portalId), portalId, mainUrl, frequency, priority);
        }
    }

    /// <summary>Each video (ZalneLix_SiteMap_UVGGetAllVideos) on the page of the portal's UVG player module that shows it.</summary>
    internal static class UVgSiteMapGenerator
    {
        public static string GetSiteMapsUVG(int portalId, string mainUrl, string portalAliasId, string frequency, string priority)
        {
            StringBuilder s = new StringBuilder();
            ArrayList players = Utils.GetVideoPlayerModulesId(portalId);
            using (IDataReader dr = Data.DataProvider.Instance().ZalneLix_SiteMap_UVGGetAllVideos())
            {
                DataTable videos = Globals.ConvertDataReaderToDataTable(dr);
                foreach (ModuleInfo player in players)
                {
                    foreach (DataRow video in videos.Select("ModuleID = " + player.ModuleID))
                    {
                        string location = ModuleContentSiteMapGen.PageUrl(portalId, player.TabID, mainUrl, "VideoID=" + video["VideoID"]);
                        if (location != null)
                        {
                            ModuleContentSiteMapGen.AppendUrl(s, location, frequency, priority);
                        }
                    }
                }
            }
            return s.ToString();
        }
    }

    /// <summary>Each property (ZalneLix_SiteMap_GetVantrianProperites) on the page of the Property Agent module that holds it.</summary>
    internal static class PropertyAgentSiteMapGen
    {
        public static string GetSiteMapProperty(int portalId, string mainUrl, string frequency, string priority)
        {
            StringBuilder s = new StringBuilder();
            ArrayList agents = Utils.GetPropertyAgentModulesId(portalId);
            using (IDataReader dr = Data.DataProvider.Instance().ZalneLix_SiteMap_GetVantrianProperites(portalId))
            {
                DataTable properties = Globals.ConvertDataReaderToDataTable(dr);
                foreach (ModuleInfo agent in agents)
                {
                    foreach (DataRow property in properties.Select("ModuleID = " + agent.ModuleID))
                    {
                        string location = ModuleContentSiteMapGen.PageUrl(portalId, agent.TabID, mainUrl, "agentType=View", "PropertyID=" + property["PropertyID"]);
                        if (location != null)
                        {
                            ModuleContentSiteMapGen.AppendUrl(s, location, frequency, priority);
                        }
                    }
                }
            }
            return s.ToString();
        }
    }
}
