// Stand-in for DNN's PageBase: the base of DNN's pages, with the page's language.
using System.Globalization;
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;

namespace DotNetNuke.Framework
{
    public class PageBase : Page
    {
        private CultureInfo _pageCulture;

        /// <summary>The language the page is shown in.</summary>
        public CultureInfo PageCulture
        {
            get
            {
                if (_pageCulture == null)
                {
                    _pageCulture = Localization.GetPageLocale((PortalSettings)Context.Items["PortalSettings"]);
                }
                return _pageCulture;
            }
        }
    }
}
