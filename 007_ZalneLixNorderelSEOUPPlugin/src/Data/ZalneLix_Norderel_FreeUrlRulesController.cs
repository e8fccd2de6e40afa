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

		public int Add(ZalneLix_Norderel_FreeUrlRulesInfo zalneLixNorderelFreeUrlRules, int Struct, int productID, int CategoryId, string pLocale)
		{
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesAdd(zalneLixNorderelFreeUrlRules.Url, zalneLixNorderelFreeUrlRules.UrlRewrite, zalneLixNorderelFreeUrlRules.TabId, Struct, productID, CategoryId, pLocale));
		}

		public void Update(ZalneLix_Norderel_FreeUrlRulesInfo zalneLixNorderelFreeUrlRules)
		{
			DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesUpdate(zalneLixNorderelFreeUrlRules.CatRuleId, zalneLixNorderelFreeUrlRules.Url, zalneLixNorderelFreeUrlRules.UrlRewrite, zalneLixNorderelFreeUrlRules.TabId);
		}

		public void Delete(int catRuleId)
		{
			DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesDelete(catRuleId);
		}

		public ZalneLix_Norderel_FreeUrlRulesInfo GetItem(int catRuleId)
		{
			IDataReader __result0 = null;

			ZalneLix_Norderel_FreeUrlRulesInfo __result;
			try
			{
				__result0 = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesGet(catRuleId);
				__result = ((ZalneLix_Norderel_FreeUrlRulesInfo)(CBO.FillObject(__result0, typeof(ZalneLix_Norderel_FreeUrlRulesInfo))));
			}
			finally
			{
				if ((__result0 != null))
				{
					__result0.Close();
					__result0.Dispose();
				}
			}

			return __result;
		}

        public ZalneLix_Norderel_FreeUrlRulesInfo GetItemByUrlRewrite(string UrlRewrite)
        {
            IDataReader __result0 = null;

            ZalneLix_Norderel_FreeUrlRulesInfo __result;
            try
            {
                __result0 = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRules_GetByUrlRewrite(UrlRewrite);
                __result = ((ZalneLix_Norderel_FreeUrlRulesInfo)(CBO.FillObject(__result0, typeof(ZalneLix_Norderel_FreeUrlRulesInfo))));
            }
            finally
            {
                if ((__result0 != null))
                {
                    __result0.Close();
                    __result0.Dispose();
                }
            }

            return __result;
        }

		public int CountAll()
		{
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesCountAll());
		}

		public ArrayList GetAll()
		{
			IDataReader __result0 = null;

			ArrayList __result;
			try
			{
				__result0 = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesGetAll();
				__result = CBO.FillCollection(__result0, typeof(ZalneLix_Norderel_FreeUrlRulesInfo));
			}
			finally
			{
				if ((__result0 != null))
				{
					__result0.Close();
					__result0.Dispose();
				}
			}

			return __result;
		}

		public void DeleteAll()
		{
			DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesDeleteAll();
		}

        public ZalneLix_Norderel_FreeUrlRulesInfo GetItemByUrl(string url, int PortalId)
        {
            IDataReader __result0 = null;

            ZalneLix_Norderel_FreeUrlRulesInfo __result;
            try
            {
                __result0 = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRules_GetByUrl(url, PortalId);
                __result = ((ZalneLix_Norderel_FreeUrlRulesInfo)(CBO.FillObject(__result0, typeof(ZalneLix_Norderel_FreeUrlRulesInfo))));
            }
            finally
            {
                if ((__result0 != null))
                {
                    __result0.Close();
                    __result0.Dispose();
                }
            }

            return __result;
        }


        public ZalneLix_Norderel_FreeUrlRulesInfo GetItem200ByCatRuleId(int CatRuleId)
        {
            IDataReader __result0 = null;

            ZalneLix_Norderel_FreeUrlRulesInfo __result;
            try
            {
                __result0 = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRules_Get200ByCatRuleId(CatRuleId);
                __result = ((ZalneLix_Norderel_FreeUrlRulesInfo)(CBO.FillObject(__result0, typeof(ZalneLix_Norderel_FreeUrlRulesInfo))));
            }
            finally
            {
                if ((__result0 != null))
                {
                    __result0.Close();
                    __result0.Dispose();
                }
            }

            return __result;
        }

	}

}
