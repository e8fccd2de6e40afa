// Stand-in for DNN's TabInfo: a page of the portal, as the Tabs table holds it.
using System;
using DotNetNuke.Security.Permissions;

namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo
    {
        private TabPermissionCollection _tabPermissions;
        private bool _isSuperTab;

        public TabInfo()
        {
            ParentId = -1;
            IsVisible = true;
            TabName = Title = Description = TabPath = CultureCode = KeyWords = IconFile = Url = string.Empty;
            SiteMapPriority = 0.5F;
            StartDate = EndDate = DateTime.MinValue;
        }

        public int TabID { get; set; }

        public int PortalID { get; set; }

        public string TabName { get; set; }

        public string Title { get; set; }

        public int ParentId { get; set; }

        public int Level { get; set; }

        public int TabOrder { get; set; }

        public bool IsVisible { get; set; }

        public bool IsDeleted { get; set; }

        public bool DisableLink { get; set; }

        public string Description { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string CultureCode { get; set; }

        public string TabPath { get; set; }

        public string KeyWords { get; set; }

        public float SiteMapPriority { get; set; }

        /// <summary>The name indented by the page's level, as page lists show it.</summary>
        public string IndentedTabName
        {
            get { return new string('.', Level * 3) + TabName; }
        }

        public TabInfo Clone()
        {
            return (TabInfo)MemberwiseClone();
        }

        /// <summary>A host page (of no portal, or marked so).</summary>
        public bool IsSuperTab
        {
            get { return _isSuperTab || PortalID == -1; }
            set { _isSuperTab = value; }
        }

        public string IconFile { get; set; }

        /// <summary>The address the page links to instead of itself (DNN's link pages); empty for a normal page.</summary>
        public string Url { get; set; }

        public bool IsSecure { get; set; }

        /// <summary>The page's address, as NavigateURL gives it.</summary>
        public string FullUrl
        {
            get { return DotNetNuke.Common.Globals.NavigateURL(TabID); }
        }

        /// <summary>The roles that may view the page (the TabPermission rows), read once.</summary>
        public TabPermissionCollection TabPermissions
        {
            get
            {
                if (_tabPermissions == null)
                {
                    _tabPermissions = TabPermissionController.GetTabPermissions(TabID, PortalID);
                }
                return _tabPermissions;
            }
        }

        /// <summary>The page's skin file ("[G]Skins/x/y.ascx"), or empty for the portal's default skin.</summary>
        public string SkinSrc { get; set; }

        /// <summary>The folder of the page's skin, as an address path.</summary>
        public string SkinPath
        {
            get
            {
                string skin = string.IsNullOrEmpty(SkinSrc) ? "[G]Skins/_default/" : SkinSrc;
                skin = skin.Replace("[G]", DotNetNuke.Common.Globals.ApplicationPath + "/Portals/_default/").Replace("[L]", DotNetNuke.Common.Globals.ApplicationPath + "/Portals/" + PortalID + "/");
                return skin.Substring(0, skin.LastIndexOf('/') + 1);
            }
        }
    }
}
