/*
 * Keeps a marker entry named "SitemapCache" in the application cache, and rewrites every portal's
 * sitemap index file each time that entry is added. AddSitemapToCache adds the entry only when it
 * is absent, arms the shared static timer to remove it after 360 minutes, then calls
 * createSitemaps. When the entry is removed, RemovedSitemapCallback records the reason in static
 * fields and calls AddSitemapToCache again. That cycle rebuilds the files roughly every six hours.
 * The static flag and reason are shared by all instances.
 */
namespace ZalneLix.SEO.SiteMap.Utils.Cache {
	using System;
	using System.Data.SqlClient;
	using DotNetNuke.Entities.Host;
	using DotNetNuke.Entities.Modules;
	using ZalneLix.SEO.SiteMap.Config;
	using ZalneLix.SEO.SiteMap.Data;
	using DotNetNuke.Entities.Portals;
	using System.IO;
	using System.Web;
	
	
	public class SitemapCache {
		
		private static bool _itemRemoved;
		private static System.Web.Caching.CacheItemRemovedReason _reason;
		/// <summary>
		/// This holds the delegate handed to the cache, so the removal calls RemovedSitemapCallback
		/// on the instance that added the entry.
		/// </summary>
		private System.Web.Caching.CacheItemRemovedCallback _onRemove;
		// Removes the entry when it is due (see AddSitemapToCache).
		private static readonly System.Threading.Timer _expiry = new System.Threading.Timer(delegate { System.Web.HttpRuntime.Cache.Remove("SitemapCache"); });
		public SitemapCache() {
			_onRemove = null;
		}
		
		public static bool ItemRemoved {
			get {
				return _itemRemoved;
			}
		}
		
		public void AddSitemapToCache() {
			// The flag is cleared on each add and set again only by the removal callback, so
			// ItemRemoved reports whether a removal has happened since the last add.
			_itemRemoved = false;
			_onRemove = new System.Web.Caching.CacheItemRemovedCallback(this.RemovedSitemapCallback);
			// 60 * 6 = 360 minutes. The same number is stored as the entry's value and used as the
			// timer's due time.
			int minutes = ((60 * 6));
			// HttpRuntime.Cache: the removal callback runs without a request. Mono's cache calls the callback of an
			// expired entry inside its lock, where adding to the cache breaks that lock, and may not start its expiry
			// timer again: the entry does not expire, the timer removes it when due.
			if ((System.Web.HttpRuntime.Cache["SitemapCache"] == null)) {
				System.Web.HttpRuntime.Cache.Add("SitemapCache", minutes, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, _onRemove);
				// A period of -1 ms makes the timer fire once. Each successful add re-arms it, so
				// there is at most one pending removal.
				_expiry.Change(TimeSpan.FromMinutes(minutes), TimeSpan.FromMilliseconds(-1));
				//re-create cache
				createSitemaps();
			}
		}
		
		/// <summary>
		/// The cache calls this with the removal reason. Re-adding the entry rebuilds the files and
		/// re-arms the timer.
		/// </summary>
		public void RemovedSitemapCallback(string k, object v, System.Web.Caching.CacheItemRemovedReason r) {
			_itemRemoved = true;
			_reason = r;
			//recreate cache
			this.AddSitemapToCache() ;
		}
		
		private void createSitemaps() {
			PortalController objPortal = new PortalController();
			foreach (PortalInfo portal in objPortal.GetPortals()) {
				int tabModuleId = Data.DataProvider.Instance().ZalneLix_SiteMap_GetTabModuleId_ByPortal(portal.PortalID);
				SiteMapSettingsInfo tabModuleSettings = SiteMapSettingsController.LoadTabModuleSettings(tabModuleId);
				// UseCache is forced to false only for the SaveFullSiteMap call. The finally block
				// restores the saved value even when generating or writing throws.
				string cacheEnabled = tabModuleSettings.UseCache;
				try {
					tabModuleSettings.UseCache = false.ToString();
					string sitemapContent = Utils.SaveFullSiteMap(System.Convert.ToInt32(portal.PortalID), tabModuleSettings, null, System.Convert.ToBoolean(tabModuleSettings.BlogEntries), System.Convert.ToBoolean(tabModuleSettings.ForumEntries), System.Convert.ToBoolean(tabModuleSettings.MyProfileEntries), System.Convert.ToBoolean(tabModuleSettings.UVgEntries), System.Convert.ToBoolean(tabModuleSettings.NewsArticlesEntries), System.Convert.ToBoolean(tabModuleSettings.PropertyAgentEntries), System.Convert.ToBoolean(tabModuleSettings.ActiveForumsEntries), System.Convert.ToBoolean(tabModuleSettings.NorderelEntries), System.Convert.ToBoolean(tabModuleSettings.CBEntries), null, true, false, System.Convert.ToBoolean(tabModuleSettings.ASEntries), System.Convert.ToBoolean(tabModuleSettings.LiveBlogEntries), System.Convert.ToBoolean(tabModuleSettings.SunBlogEntries), System.Convert.ToBoolean(tabModuleSettings.EasyNewsEntries), System.Convert.ToBoolean(tabModuleSettings.NBStoreEntries));
					// The folder sits under the application root and is created when missing. Each
					// portal gets its own file, overwritten on every run; for example, portal 3
					// writes Cache\sitemapindex_3.xml.
					string sitemapPath = (HttpRuntime.AppDomainAppPath + ("\\DesktopModules\\" + ("ZalneLix.SEO.Site-Map\\" + "Cache")));
					if ((Directory.Exists(sitemapPath) == false)) {
						Directory.CreateDirectory(sitemapPath);
					}
					sitemapPath = (sitemapPath + ("\\" + ("sitemapindex_" + (portal.PortalID + ".xml"))));
					TextWriter autoSiteMapWriter = new StreamWriter(sitemapPath);
					autoSiteMapWriter.WriteLine(sitemapContent);
					autoSiteMapWriter.Close();
				}
				finally {
					tabModuleSettings.UseCache = cacheEnabled;
				}

			}
		}
	}
}
