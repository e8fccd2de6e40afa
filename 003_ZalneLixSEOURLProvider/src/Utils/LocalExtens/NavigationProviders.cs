/*
 * Provides menu navigation providers and a Solpart menu control that show localized nodes in DNN
 * menus. Both providers pass the node collection through
 * LocalizeExtensionTools.Instance.GetNodesList before binding it. The Solpart provider does this
 * only at the root level. The SolPartMenu subclass, when localization is on and the menu is
 * root-only, roots the menu at the current language's home tab instead.
 */
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using System;
using System.Web;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;

namespace ZalneLix.SEO.URLProvider.Utils.LocalExtens
{
    public class DNNMenuNavigationProvider : DotNetNuke.NavigationControl.DNNMenuNavigationProvider
    {
        public override void Bind(DNNNodeCollection objNodes)
        {
            objNodes = LocalizeExtensionTools.Instance.GetNodesList(objNodes);

            base.Bind(objNodes);


        }
    }

    public class SolpartMenuNavigationProvider : DotNetNuke.NavigationControl.SolpartMenuNavigationProvider
    {
        public override void Bind(DNNNodeCollection objNodes)
        {
            // The original nodes are bound only when the control is a SolPartMenu whose Level is
            // set to something other than "root", compared without regard to case. A missing menu,
            // an empty level or "root" all lead to the localized nodes.
            if (this.SolPartMenu != null && !String.IsNullOrEmpty(this.SolPartMenu.Level) && (String.Compare((String)this.SolPartMenu.Level, "root", StringComparison.InvariantCultureIgnoreCase) != 0))
            {
                base.Bind(objNodes);
            }
            else
            {
                objNodes = LocalizeExtensionTools.Instance.GetNodesList(objNodes);

                base.Bind(objNodes);

            }

        }

        #region Properties

        public SolPartMenu SolPartMenu
        {
            get
            {
                // The "as" cast yields null when the navigation control is some other type, and
                // Bind treats that the same as the root level.
                return this.NavigationControl as SolPartMenu;
            }
        }

        #endregion
    }

    public class SolPartMenu : DotNetNuke.UI.Skins.Controls.SolPartMenu
    {
        protected override void OnInit(EventArgs e)
        {

            if (LocalizeExtensionTools.Instance.Config.EnableLocalizeExtension)
                if (bool.Parse(RootOnly))
                {
                    // The root-only view is replaced by a menu that starts at the localized home
                    // tab for the current portal and language and is expanded one level deep.
                    UseArrows = "false";
                    PopulateNodesFromClient = false;
                    RootOnly = "false";

                        StartTabId = LocalizeExtensionTools.Instance.GetLocalizedHomeTabId(DotNetNuke.Common.Globals.GetPortalSettings().PortalId, LocalizeExtensionTools.Instance.GetCurrentLanguageCode());

                    ExpandDepth = 1;
                }

            // The base initialization runs after the properties are changed, so it sees the new
            // values.
            base.OnInit(e);
        }

    }
}
