using System;
using System.Web;
using System.Web.UI;

using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;

using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.Utils.LocalExtens
{
    /// <summary>
    /// HTTP module of the localize extension (registered as SEOLocalizationExtensions by
    /// LocalizeExtensionWebConfigController). For DNN page requests of a portal whose localize
    /// extension is enabled it:
    /// - before the page runs (session and portal settings are there): handles ?language=xx,
    ///   the portal root and the root language pages (LocalizeExtensionTools.Process*);
    /// - once the page has set its culture (PreLoad): points the portal's home, login, user,
    ///   register and splash pages at the current language (SetPortalPages) and handles the
    ///   pages after login, logout and registration (ProcessCustomPageRedirect);
    /// - at the end of the page (PreRenderComplete): sends the redirect the tools registered,
    ///   so the page's own processing is not cut short.
    /// </summary>
    public class LocalizeExtensionModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.PreRequestHandlerExecute += new EventHandler(onPreRequestHandlerExecute);
        }

        public void Dispose()
        {
        }

        private void onPreRequestHandlerExecute(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;
            Page page = application.Context.Handler as Page;
            if (page == null)
            {
                return;
            }

            PortalSettings portalSettings = Globals.GetPortalSettings();
            if (portalSettings == null || portalSettings.ActiveTab == null)
            {
                return;
            }

            LocalizeExtensionTools tools = LocalizeExtensionTools.Instance;
            if (!tools.Config.EnableLocalizeExtension)
            {
                return;
            }

            // A postback stays on its page; only plain page requests are sent elsewhere.
            if (application.Request.HttpMethod != "POST")
            {
                bool redirected = false;
                // the language parameter is kept in the session
                if (application.Context.Session != null)
                {
                    redirected = tools.ProcessRedirectOnLanguageParameter();
                }
                if (!redirected)
                {
                    redirected = tools.ProcessRedirectOnHomePageAccess();
                }
                if (!redirected)
                {
                    tools.ProcessRedirectOnRootLanguagePageAccess();
                }
            }

            page.PreLoad += new EventHandler(onPagePreLoad);
            page.PreRenderComplete += new EventHandler(onPagePreRenderComplete);
        }

        private void onPagePreLoad(object sender, EventArgs e)
        {
            LocalizeExtensionTools tools = LocalizeExtensionTools.Instance;

            string languageCode = tools.GetCurrentLanguageCode();
            if (string.IsNullOrEmpty(languageCode))
            {
                languageCode = tools.GetDefaultLanguageCode(Globals.GetPortalSettings().PortalId);
            }
            if (!string.IsNullOrEmpty(languageCode))
            {
                tools.SetPortalPages(languageCode);
            }

            if (HttpContext.Current.Request.HttpMethod != "POST" && HttpContext.Current.Items[Consts._c_LE_Redirect] == null)
            {
                tools.ProcessCustomPageRedirect();
            }
        }

        private void onPagePreRenderComplete(object sender, EventArgs e)
        {
            // { url, reason } as LocalizeExtensionTools registers it
            string[] redirect = HttpContext.Current.Items[Consts._c_LE_Redirect] as string[];
            if (redirect == null || redirect.Length == 0 || string.IsNullOrEmpty(redirect[0]))
            {
                return;
            }
            HttpContext.Current.Items.Remove(Consts._c_LE_Redirect);
            HttpContext.Current.Response.Redirect(redirect[0], true);
        }
    }
}
