/*
 * Passes plug rule ids, URLs and rewrite targets to the provider and maps returned rows with CBO.
 * Readers are closed, disposed and cleared in finally blocks, so they are released when mapping
 * throws.
 */
using System;
using System.Data;
using DotNetNuke.Common.Utilities;
using System.Collections;

namespace ZalneLix.SEO.URLProvider.Data
{
	/// <summary>
	/// Thin wrapper that maps plug rule rows to ZalneLix_SEOUP_PlugRulesInfo objects; each call
	/// asks DataProvider.Instance for a provider.
	/// </summary>
	public class ZalneLix_SEOUP_PlugRulesController
	{
        #region Public Methods
		public int Add(ZalneLix_SEOUP_PlugRulesInfo zalneLix_SEOUP_PlugRules)
		{
			// Sends only Url and UrlRewrite; PlgRuleId on the object is ignored, and the
			// provider's int result is returned.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_PlugRulesAdd(zalneLix_SEOUP_PlugRules.Url, zalneLix_SEOUP_PlugRules.UrlRewrite));
		}

        public void Update(ZalneLix_SEOUP_PlugRulesInfo zalneLix_SEOUP_PlugRules)
        {
            // PlgRuleId selects the row whose Url and UrlRewrite are replaced.
            DataProvider.Instance().ZalneLix_SEOUP_PlugRulesUpdate(zalneLix_SEOUP_PlugRules.PlgRuleId, zalneLix_SEOUP_PlugRules.Url, zalneLix_SEOUP_PlugRules.UrlRewrite);
        }

        public void Delete(int PlgRuleId)
        {
            DataProvider.Instance().ZalneLix_SEOUP_PlugRulesDelete(PlgRuleId);
        }

        public ZalneLix_SEOUP_PlugRulesInfo GetItem(int PlgRuleId)
        {
            // Stays null only if FillObject returns null.
            ZalneLix_SEOUP_PlugRulesInfo objZalneLix_SEOUP_PlugRules = null;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_PlugRulesGet(PlgRuleId);
                objZalneLix_SEOUP_PlugRules = (ZalneLix_SEOUP_PlugRulesInfo)CBO.FillObject(dr, typeof(ZalneLix_SEOUP_PlugRulesInfo));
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
            return objZalneLix_SEOUP_PlugRules;
        }

        public int CountAll()
        {
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_PlugRulesCountAll());
        }

        /// <summary>
        /// Builds an ArrayList of every plug rule row in the order the reader yields them.
        /// </summary>
        public ArrayList GetAll()
        {
            ArrayList arrZalneLix_SEOUP_PlugRules = null;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_PlugRulesGetAll();
                arrZalneLix_SEOUP_PlugRules = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_PlugRulesInfo));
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
            return arrZalneLix_SEOUP_PlugRules;
        }

        public void DeleteAll()
        {
            // Forwards to the provider with no filter or confirmation at this layer.
            DataProvider.Instance().ZalneLix_SEOUP_PlugRulesDeleteAll();
        }
        #endregion
	}
}
