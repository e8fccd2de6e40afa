/*
 * Connects callers to DataProvider.Instance for redirect rules and turns returned rows into
 * RedirectRulesInfo objects or ArrayLists with CBO. Writes unpack a RedirectRulesInfo into the
 * provider's positional parameters. Every read follows one pattern: fetch a reader, map it, then
 * close, dispose and clear it in finally so it is released even when mapping throws. Each method
 * asks Instance afresh, so no provider object is kept between calls.
 */
using System;
using System.Data;
using DotNetNuke.Common.Utilities;
using System.Collections;

namespace ZalneLix.SEO.URLProvider.Data
{
	public class RedirectRulesController
	{
		public int Add(RedirectRulesInfo zalneLix_SEOUP_RedirectRules, bool DeleteOldHttpStatus200, string pFormattedLocale)
		{
			// RedirectId, DomainAlias and SubRuleUrl on the object are not sent. Locale comes from
			// the object, while DeleteOldHttpStatus200 and pFormattedLocale come from the caller.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesAdd(zalneLix_SEOUP_RedirectRules.PortalId,zalneLix_SEOUP_RedirectRules.TabId,zalneLix_SEOUP_RedirectRules.HttpStatus,zalneLix_SEOUP_RedirectRules.Active,zalneLix_SEOUP_RedirectRules.Url,zalneLix_SEOUP_RedirectRules.Auto,zalneLix_SEOUP_RedirectRules.Manual,zalneLix_SEOUP_RedirectRules.IsDeleted,zalneLix_SEOUP_RedirectRules.Hidden,zalneLix_SEOUP_RedirectRules.Disabled, DeleteOldHttpStatus200, zalneLix_SEOUP_RedirectRules.Locale, pFormattedLocale));
		}

        public void Update(RedirectRulesInfo zalneLix_SEOUP_RedirectRules)
        {
            // Sends RedirectId as the key plus the same flags as Add, but not Locale, DomainAlias
            // or SubRuleUrl, so those values are not written by this call.
            DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesUpdate(zalneLix_SEOUP_RedirectRules.RedirectId,zalneLix_SEOUP_RedirectRules.PortalId,zalneLix_SEOUP_RedirectRules.TabId,zalneLix_SEOUP_RedirectRules.HttpStatus,zalneLix_SEOUP_RedirectRules.Active,zalneLix_SEOUP_RedirectRules.Url,zalneLix_SEOUP_RedirectRules.Auto,zalneLix_SEOUP_RedirectRules.Manual,zalneLix_SEOUP_RedirectRules.IsDeleted,zalneLix_SEOUP_RedirectRules.Hidden,zalneLix_SEOUP_RedirectRules.Disabled);
        }

        public void Delete(int redirectId)
        {
            DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesDelete(redirectId);
        }

        public RedirectRulesInfo GetItem(int redirectId)
        {
            // Starts as null and is replaced only by what FillObject returns.
            RedirectRulesInfo objZalneLix_SEOUP_RedirectRules = null;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet(redirectId);
                objZalneLix_SEOUP_RedirectRules = (RedirectRulesInfo)CBO.FillObject(dr, typeof(RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return objZalneLix_SEOUP_RedirectRules;
        }

        public int CountAll()
        {
			// The provider already returns an int, so the conversion leaves the count unchanged.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesCountAll());
        }

        /// <summary>
        /// Returns every rule row in reader order as an ArrayList of RedirectRulesInfo.
        /// </summary>
        public ArrayList GetAll()
        {
            ArrayList arrZalneLix_SEOUP_RedirectRules = null;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGetAll();
                arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return arrZalneLix_SEOUP_RedirectRules;
        }

        /// <summary>
        /// Same pattern as GetAll, using the provider's status-200 query.
        /// </summary>
        public ArrayList GetAllByStatus200()
        {
            ArrayList arrZalneLix_SEOUP_RedirectRules = null;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGetAll_ByStatus200();
                arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return arrZalneLix_SEOUP_RedirectRules;
        }

        public void DeleteAll()
        {
            DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesDeleteAll();
        }

		/// <summary>
		/// Returns all of the tab's rule rows, whereas GetByTabId_Status200 maps just one row into
		/// a single object.
		/// </summary>
		public ArrayList GetByTabId(int tabId)
		{
            ArrayList arrZalneLix_SEOUP_RedirectRules = null;
            IDataReader dr = null;
            try
            {
				dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByTabId(tabId);
                arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return arrZalneLix_SEOUP_RedirectRules;
		}

        public RedirectRulesInfo GetByTabId_Status200(int tabId)
        {
            RedirectRulesInfo objZalneLix_SEOUP_RedirectRules = null;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByTabId_Status200(tabId);
                objZalneLix_SEOUP_RedirectRules = (RedirectRulesInfo)CBO.FillObject(dr, typeof(RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return objZalneLix_SEOUP_RedirectRules;
        }

        public void GenerateRedirectRules(int portalId, string notAllowedPortals)
        {
            // Always sends false for rulesWithCapitals, so callers of this method cannot set that
            // option; notAllowedPortals is passed through unchanged.
            DataProvider.Instance().ZalneLix_SEOUP_GenerateRedirectRules(portalId, false, notAllowedPortals);
        }

        public ArrayList GetByUrl(string url, string pLocale, string pCurrAlias)
        {
            ArrayList arrZalneLix_SEOUP_RedirectRules = null;
            IDataReader dr = null;
            try
            {
                // URL, locale and current alias go straight to the provider, which decides which
                // rules match; every returned row is mapped.
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByUrl(url, pLocale, pCurrAlias);
                arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return arrZalneLix_SEOUP_RedirectRules;
        }

        /// <summary>
        /// The regex lookup takes only the URL, with no locale or alias argument.
        /// </summary>
        public ArrayList GetByUrlRegex(string url)
        {
            ArrayList arrZalneLix_SEOUP_RedirectRules = null;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByUrlRegex(url);
                arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return arrZalneLix_SEOUP_RedirectRules;
        }

        public ArrayList GetByTabIdAlias(int tabId)
        {
            ArrayList arrZalneLix_SEOUP_RedirectRules = null;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByTabIdAlias(tabId);
                arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return arrZalneLix_SEOUP_RedirectRules;
        }

        /// <summary>
        /// Calls the provider's rebuild-cache update method and returns its boolean result.
        /// </summary>
        public bool NeedRebuild()
        {
            return Convert.ToBoolean(DataProvider.Instance().ZalneLix_SEOUP_Update_RebuildCache());
        }

	}
}
