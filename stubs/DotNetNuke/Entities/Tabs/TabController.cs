// Stand-in for DNN's TabController: reads the portal's pages from the Tabs table.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Tabs
{
    public class TabCollection : Dictionary<int, TabInfo>
    {
    }

    public class TabController
    {
        private static readonly TabController _instance = new TabController();

        public static TabController Instance
        {
            get { return _instance; }
        }

        /// <summary>The portal's pages (deleted ones too, as DNN gives them), in page order.</summary>
        public TabCollection GetTabsByPortal(int portalId)
        {
            TabCollection tabs = new TabCollection();
            foreach (TabInfo tab in Read("WHERE t.PortalID = @p0 ORDER BY t.TabOrder, t.TabID", portalId))
            {
                tabs.Add(tab.TabID, tab);
            }
            return tabs;
        }

        /// <summary>The portal's pages, each followed by its children, in page order.</summary>
        public static List<TabInfo> GetTabsBySortOrder(int portalId, string cultureCode, bool includeNeutral)
        {
            // cultureCode and includeNeutral are ignored here, where DNN keeps only the pages of
            // that culture and, if asked, the neutral ones.
            List<TabInfo> all = Read("WHERE t.PortalID = @p0 ORDER BY t.TabOrder, t.TabID", portalId);
            List<TabInfo> sorted = new List<TabInfo>();
            AddChildren(all, -1, sorted);
            return sorted;
        }

        private static void AddChildren(List<TabInfo> all, int parentId, List<TabInfo> sorted)
        {
            foreach (TabInfo tab in all)
            {
                if (tab.ParentId == parentId)
                {
                    sorted.Add(tab);
                    AddChildren(all, tab.TabID, sorted);
                }
            }
        }

        /// <summary>The pages for a page list: "none specified" first where asked, hidden and deleted pages only where asked.</summary>
        public static List<TabInfo> GetPortalTabs(List<TabInfo> tabs, int excludeTabId, bool includeNoneSpecified, string noneSpecifiedText, bool includeHidden,
            bool includeDeleted, bool includeURL, bool checkViewPermission, bool checkEditPermission)
        {
            List<TabInfo> list = new List<TabInfo>();
            if (includeNoneSpecified)
            {
                TabInfo none = new TabInfo();
                none.TabID = -1;
                none.TabName = noneSpecifiedText;
                list.Add(none);
            }
            foreach (TabInfo tab in tabs)
            {
                // includeURL and the two permission flags are ignored here; DNN leaves out
                // link-type pages unless includeURL is set, and when those checks are asked it
                // also leaves out pages the current user may not view or edit.
                if (tab.TabID != excludeTabId && (includeHidden || tab.IsVisible) && (includeDeleted || !tab.IsDeleted))
                {
                    list.Add(tab);
                }
            }
            return list;
        }

        public static List<TabInfo> GetPortalTabs(int portalId, int excludeTabId, bool includeNoneSpecified, string noneSpecifiedText, bool includeHidden,
            bool includeDeleted, bool includeURL, bool checkViewPermission, bool checkEditPermission)
        {
            return GetPortalTabs(GetTabsBySortOrder(portalId, null, true), excludeTabId, includeNoneSpecified, noneSpecifiedText, includeHidden,
                includeDeleted, includeURL, checkViewPermission, checkEditPermission);
        }

        /// <summary>The page's child pages, in page order.</summary>
        public static List<TabInfo> GetTabsByParent(int parentId, int portalId)
        {
            return Read("WHERE t.ParentId = @p0 AND t.PortalID = @p1 ORDER BY t.TabOrder, t.TabID", parentId, portalId);
        }

        public ArrayList GetTabsByParentId(int parentId, int portalId)
        {
            return new ArrayList(GetTabsByParent(parentId, portalId));
        }

        /// <summary>Saves the page's own fields.</summary>
        public void UpdateTab(TabInfo tab)
        {
            // Only these fields are saved here; DNN's UpdateTab also saves the page's other
            // fields, its permissions and its settings.
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Tabs SET TabName = @p1, Title = @p2, Description = @p3, KeyWords = @p4, SiteMapPriority = @p5, " +
                "IsVisible = @p6, DisableLink = @p7, CultureCode = @p8 WHERE TabID = @p0",
                tab.TabID, tab.TabName, tab.Title, tab.Description, tab.KeyWords, tab.SiteMapPriority, tab.IsVisible, tab.DisableLink, tab.CultureCode);
        }

        /// <summary>Adds the page under its parent (path and level from the parent) and returns its id.</summary>
        public int AddTab(TabInfo tab)
        {
            TabInfo parent = tab.ParentId == -1 ? null : GetTab(tab.ParentId);
            tab.Level = parent == null ? 0 : parent.Level + 1;
            tab.TabPath = (parent == null ? "" : parent.TabPath) + "//" + tab.TabName.Replace(" ", "");
            // Only these columns are set here, with no page order or permissions, both of which
            // DNN's AddTab assigns to a new page.
            tab.TabID = System.Convert.ToInt32(HostData.Query("INSERT INTO {databaseOwner}{objectQualifier}Tabs (PortalID, TabName, Title, ParentId, Level, TabPath, IsVisible, Description, KeyWords) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8); SELECT LAST_INSERT_ID()",
                tab.PortalID, tab.TabName, tab.Title, tab.ParentId, tab.Level, tab.TabPath, tab.IsVisible, tab.Description, tab.KeyWords).Rows[0][0]);
            return tab.TabID;
        }

        /// <summary>The id of the portal's page with the path (e.g. //Products//Shoes), or -1.</summary>
        public static int GetTabByTabPath(int portalId, string tabPath, string cultureCode)
        {
            List<TabInfo> tabs = Read("WHERE t.PortalID = @p0 AND t.TabPath = @p1 AND (t.CultureCode IS NULL OR t.CultureCode = '' OR t.CultureCode = @p2) ORDER BY t.TabID", portalId, tabPath, cultureCode);
            return tabs.Count == 0 ? -1 : tabs[0].TabID;
        }

        public TabInfo GetTabByName(string tabName, int portalId)
        {
            List<TabInfo> tabs = Read("WHERE t.PortalID = @p0 AND t.TabName = @p1 ORDER BY t.TabID", portalId, tabName);
            return tabs.Count == 0 ? null : tabs[0];
        }

        /// <summary>The page in the language: the page itself, as the stand-in keeps no copies of pages per language.</summary>
        public TabInfo GetTabByCulture(int tabId, int portalId, DotNetNuke.Services.Localization.Locale locale)
        {
            return GetTab(tabId, portalId, false);
        }

        public ArrayList GetTabs(int portalId)
        {
            return new ArrayList(Read("WHERE t.PortalID = @p0 ORDER BY t.TabOrder, t.TabID", portalId));
        }

        /// <summary>The pages of all portals.</summary>
        public ArrayList GetAllTabs()
        {
            return new ArrayList(Read("ORDER BY t.PortalID, t.TabOrder, t.TabID"));
        }

        public TabInfo GetTab(int tabId)
        {
            return GetTab(tabId, -1, false);
        }

        public TabInfo GetTab(int tabId, int portalId, bool ignoreCache)
        {
            List<TabInfo> tabs = Read("WHERE t.TabID = @p0", tabId);
            return tabs.Count == 0 ? null : tabs[0];
        }

        private static List<TabInfo> Read(string where, params object[] values)
        {
            List<TabInfo> tabs = new List<TabInfo>();
            IDataReader reader = HostData.Query("SELECT t.* FROM {databaseOwner}{objectQualifier}Tabs t " + where, values).CreateDataReader();
            foreach (TabInfo tab in CBO.FillCollection(reader, typeof(TabInfo)))
            {
                tabs.Add(tab);
            }
            return tabs;
        }

        public static List<TabInfo> GetPortalTabs(int portalId, int excludeTabId, bool includeNoneSpecified, bool includeHidden)
        {
            return GetPortalTabs(portalId, excludeTabId, includeNoneSpecified, "<None Specified>", includeHidden, false, false, false, false);
        }
    }
}
