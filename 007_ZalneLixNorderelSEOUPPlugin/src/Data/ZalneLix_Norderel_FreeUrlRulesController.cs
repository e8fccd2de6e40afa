/*
 * Thin layer over DataProvider for the free URL rules: each method fetches a provider through
 * DataProvider.Instance() and either forwards scalar arguments or maps the returned reader into
 * ZalneLix_Norderel_FreeUrlRulesInfo objects with DotNetNuke's CBO helpers. All the getters follow
 * one pattern: open the reader, map it, then close and dispose it in finally, so the reader is
 * released even when mapping throws. No state is held between calls.
 */
using System;
using Microsoft.VisualBasic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke;
using System.Collections;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.Norderel.SEOUP.Plugin.Data
{
	public class ZalneLix_Norderel_FreeUrlRulesController
	{

		/// <summary>
		/// Only Url, UrlRewrite and TabId are read from the info object. Structure, product,
		/// category and locale come from the separate arguments, so the info's ProductId,
		/// CategoryId and Locale are not used here.
		/// </summary>
		public int Add(ZalneLix_Norderel_FreeUrlRulesInfo zalneLixNorderelFreeUrlRules, int Struct, int productID, int CategoryId, string pLocale)
		{
            return DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesAdd(zalneLixNorderelFreeUrlRules.Url, zalneLixNorderelFreeUrlRules.UrlRewrite, zalneLixNorderelFreeUrlRules.TabId, Struct, productID, CategoryId, pLocale);
		}

		public void Update(ZalneLix_Norderel_FreeUrlRulesInfo zalneLixNorderelFreeUrlRules)
		{
			// Writes only Url, UrlRewrite and TabId for the rule identified by CatRuleId;
			// HttpStatus, ProductId, CategoryId and Locale on the info are not sent.
			DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesUpdate(zalneLixNorderelFreeUrlRules.CatRuleId, zalneLixNorderelFreeUrlRules.Url, zalneLixNorderelFreeUrlRules.UrlRewrite, zalneLixNorderelFreeUrlRules.TabId);
		}

		public void Delete(int catRuleId)
		{
			DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesDelete(catRuleId);
		}

		public ZalneLix_Norderel_FreeUrlRulesInfo GetItem(int catRuleId)
		{
			IDataReader dr = null;

			ZalneLix_Norderel_FreeUrlRulesInfo rule;
			try
			{
				dr = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesGet(catRuleId);
				// CBO.FillObject maps the reader's row onto a new info object by matching column
				// names to property names.
				rule = ((ZalneLix_Norderel_FreeUrlRulesInfo)(CBO.FillObject(dr, typeof(ZalneLix_Norderel_FreeUrlRulesInfo))));
			}
			finally
			{
				// The reader is null only if the provider call itself threw; that exception still
				// propagates after this block.
				if ((dr != null))
				{
					dr.Close();
					dr.Dispose();
				}
			}

			return rule;
		}

        public ZalneLix_Norderel_FreeUrlRulesInfo GetItemByUrlRewrite(string UrlRewrite)
        {
            IDataReader dr = null;

            ZalneLix_Norderel_FreeUrlRulesInfo rule;
            try
            {
                dr = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRules_GetByUrlRewrite(UrlRewrite);
                rule = ((ZalneLix_Norderel_FreeUrlRulesInfo)(CBO.FillObject(dr, typeof(ZalneLix_Norderel_FreeUrlRulesInfo))));
            }
            finally
            {
                if ((dr != null))
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            return rule;
        }

		public int CountAll()
		{
			return DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesCountAll();
		}

		public ArrayList GetAll()
		{
			IDataReader dr = null;

			ArrayList rules;
			try
			{
				dr = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesGetAll();
				// FillCollection maps every row, giving one info object per rule in the order the
				// reader yields them.
				rules = CBO.FillCollection(dr, typeof(ZalneLix_Norderel_FreeUrlRulesInfo));
			}
			finally
			{
				if ((dr != null))
				{
					dr.Close();
					dr.Dispose();
				}
			}

			return rules;
		}

		public void DeleteAll()
		{
			DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesDeleteAll();
		}

        public ZalneLix_Norderel_FreeUrlRulesInfo GetItemByUrl(string url, int PortalId)
        {
            IDataReader dr = null;

            ZalneLix_Norderel_FreeUrlRulesInfo rule;
            try
            {
                dr = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRules_GetByUrl(url, PortalId);
                rule = ((ZalneLix_Norderel_FreeUrlRulesInfo)(CBO.FillObject(dr, typeof(ZalneLix_Norderel_FreeUrlRulesInfo))));
            }
            finally
            {
                if ((dr != null))
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            return rule;
        }


        public ZalneLix_Norderel_FreeUrlRulesInfo GetItem200ByCatRuleId(int CatRuleId)
        {
            IDataReader dr = null;

            ZalneLix_Norderel_FreeUrlRulesInfo rule;
            try
            {
                dr = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRules_Get200ByCatRuleId(CatRuleId);
                rule = ((ZalneLix_Norderel_FreeUrlRulesInfo)(CBO.FillObject(dr, typeof(ZalneLix_Norderel_FreeUrlRulesInfo))));
            }
            finally
            {
                if ((dr != null))
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            return rule;
        }

	}

}
