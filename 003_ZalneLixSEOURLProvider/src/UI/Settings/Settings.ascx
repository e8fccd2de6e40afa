<%@ Control Language="C#" AutoEventWireup="true" Inherits="DotNetNuke.Entities.Modules.PortalModuleBase" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%-- The module's settings (control key Edit): a tab strip over the settings controls. The tab comes from the address,
     else from Session["SEOUPSelectedTab"] (set by the import screens to come back to the utilities), else Globals. --%>
<script runat="server">
    private static readonly string[][] Tabs = new string[][]
    {
        new string[] { "tabGlobals", "Globals", "Globals" },
        new string[] { "tabPages", "Pages", "Pages" },
        new string[] { "tabNoIndex", "No index", "PagesNoIndex" },
        new string[] { "tab404", "404 page", "Page404" },
        new string[] { "tabRobots", "Robots", "Robots" },
        new string[] { "tabUtils", "Utilities", "IEUtils", "Tools", "PlugRules" },
        new string[] { "tabPlugins", "Plugins", "Plugins" },
        new string[] { "tabCombine", "Combine and minify", "SEOCombineAndMinify" },
        new string[] { "tabPerformance", "Core performance", "CorePerformance", "OtherOptions" },
        new string[] { "tabViewState", "View state", "ViewState" },
        new string[] { "tabLocalization", "Localization", "LocalExtension" },
        new string[] { "tabKeywords", "Keywords", "Keywords" },
        new string[] { "tabLicense", "Licence", "SEOLicense" }
    };

    protected void Page_Init(object sender, EventArgs e)
    {
        string selected = Request.QueryString["tab"] ?? (string)Session["SEOUPSelectedTab"] ?? "tabGlobals";
        foreach (string[] tab in Tabs)
        {
            string url = DotNetNuke.Common.Globals.NavigateURL(TabId, "Edit", "mid=" + ModuleId, "tab=" + tab[0]);
            TabStrip.Controls.Add(new LiteralControl("<li" + (tab[0] == selected ? " class=\"selected\"" : "") + "><a href=\"" +
                HttpUtility.HtmlAttributeEncode(url) + "\">" + HttpUtility.HtmlEncode(tab[1]) + "</a></li>"));
            if (tab[0] == selected)
            {
                for (int i = 2; i < tab.Length; i++)
                {
                    PortalModuleBase control = (PortalModuleBase)LoadControl("UserControls/" + tab[i] + ".ascx");
                    control.ID = tab[i];
                    control.ModuleConfiguration = ModuleConfiguration;
                    SettingsPane.Controls.Add(control);
                }
            }
        }
    }
</script>
<ul class="SettingsTabs"><asp:PlaceHolder ID="TabStrip" runat="server" /></ul>
<asp:PlaceHolder ID="SettingsPane" runat="server" />
