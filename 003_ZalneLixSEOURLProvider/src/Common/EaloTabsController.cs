namespace ZalneLix.SEO.URLProvider.Common
{
    using DotNetNuke.Entities.Tabs;
    using ZalneLix.SEO.URLProvider.Utils.Tabs;

    /// <summary>
    /// Page names translated by the Ealo localization module (its Ealo table, read by TabUtils).
    /// </summary>
    public class EaloTabsController
    {
        /// <summary>The page's name in the language, or empty where Ealo has none.</summary>
        public static string GetLocalizeTabName(TabInfo tab, string locale)
        {
            return TabUtils.GetEaloResource(tab.TabID + "::" + locale);
        }
    }
}
