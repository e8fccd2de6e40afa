// Stand-in for the NordeRelStore shop's AdminUtils (no registry serves the shop): the address of a product's page, which
// part 013 asks for by reflection in the form of the shop's version 6.0 (this assembly's version).
using System.Reflection;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;

[assembly: AssemblyVersion("6.0.0.0")]

namespace NordeRelStore
{
    internal class AdminUtils
    {
        /// <summary>
        /// The product's address (with the category path and the suffix after it) on the given page, or on the shop's page
        /// of the portal where none is given, made friendly by the site's provider.
        /// </summary>
        internal static string ViewProductURL(int productId, int portalId, int parentTabId, bool showMetaInfo, bool showSearchBox,
            bool showCategoriesBox, string virtualCategoryPath, string sefUrlSuffix, int instanceId, bool isWishList,
            int dealerManufacturerId, bool useFriendlyUrls)
        {
            int tabId = parentTabId > 0 ? parentTabId : new ModuleController().GetModuleByDefinition(portalId, "NordeRelStore").TabID;
            return Globals.NavigateURL(tabId, "", "ProductID=" + productId + virtualCategoryPath) + sefUrlSuffix;
        }
    }
}
