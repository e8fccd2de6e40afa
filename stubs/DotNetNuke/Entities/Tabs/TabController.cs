// Stand-in for DNN's TabController: reads the portal's pages from the Tabs table.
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
                if (tab.TabID != excludeTabId && (includeHidden || tab.IsVisible) && (includeDeleted || !tab.IsDeleted))
                {
                    list.Add(tab);
                }
            }
            return list;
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
    }
}
