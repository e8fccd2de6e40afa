/*
 * Wraps the abstract data provider for the rewrite rules table and turns each provider call into
 * typed results. Single-row reads pass the provider's IDataReader to CBO.FillObject, and
 * collection reads pass it to CBO.FillCollection. Each read sits inside a using block, so the
 * reader is disposed once its rows are copied. Every method calls DataProvider.Instance() afresh,
 * so no provider object is held between calls.
 */
using System;
using System.Collections;
using System.Data;
using DotNetNuke;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.CB.SEOUP.Plugin.Data
{
    /// <summary>
    /// Summary description for FreeUrlRulesController
    /// </summary>
    public class ZalneLix_CB_FreeUrlRulesController
    {
        /*Custom methods*/

        public int Add(ZalneLix_CB_FreeUrlRulesInfo zalneLixCBFreeUrlRules)
        {
            // Sends only Url, UrlRewrite and TabId; any CatRuleId already set on the argument is
            // ignored, and the provider's integer result is returned unchanged.
            return DataProvider.Instance().ZalneLix_CB_FreeUrlRulesAdd(zalneLixCBFreeUrlRules.Url,
                zalneLixCBFreeUrlRules.UrlRewrite, zalneLixCBFreeUrlRules.TabId);
        }

        public void Update(ZalneLix_CB_FreeUrlRulesInfo zalneLixCBFreeUrlRules)
        {
            // Unlike Add, this passes CatRuleId along with the three other fields.
            DataProvider.Instance().ZalneLix_CB_FreeUrlRulesUpdate(zalneLixCBFreeUrlRules.CatRuleId,
                zalneLixCBFreeUrlRules.Url, zalneLixCBFreeUrlRules.UrlRewrite, zalneLixCBFreeUrlRules.TabId);
        }

        public void Delete(int catRuleId)
        {
            DataProvider.Instance().ZalneLix_CB_FreeUrlRulesDelete(catRuleId);
        }

        public ZalneLix_CB_FreeUrlRulesInfo GetItem(int catRuleId)
        {
            ZalneLix_CB_FreeUrlRulesInfo zalneLixCBFreeUrlRules;

            using (IDataReader dr = DataProvider.Instance().ZalneLix_CB_FreeUrlRulesGet(catRuleId))
            {
                // CBO.FillObject maps reader columns to the same-named properties of
                // ZalneLix_CB_FreeUrlRulesInfo; callers such as SEOPlugin.ParseRewriteUrl42x treat
                // a null result as no matching rule.
                zalneLixCBFreeUrlRules = (ZalneLix_CB_FreeUrlRulesInfo)CBO.FillObject(dr,
                    typeof(ZalneLix_CB_FreeUrlRulesInfo));
            }
            return zalneLixCBFreeUrlRules;
        }

        public ZalneLix_CB_FreeUrlRulesInfo GetItemByUrlRewrite(string UrlRewrite)
        {
            ZalneLix_CB_FreeUrlRulesInfo zalneLixCBFreeUrlRules;

            using (IDataReader dr = DataProvider.Instance().ZalneLix_CB_FreeUrlRules_GetByUrlRewrite(UrlRewrite))
            {
                zalneLixCBFreeUrlRules = (ZalneLix_CB_FreeUrlRulesInfo)CBO.FillObject(dr,
                    typeof(ZalneLix_CB_FreeUrlRulesInfo));
            }
            return zalneLixCBFreeUrlRules;
        }

        public int CountAll()
        {
            return DataProvider.Instance().ZalneLix_CB_FreeUrlRulesCountAll();
        }

        public ArrayList GetAll()
        {
            ArrayList zalneLixCBFreeUrlRulesCollection = null;

            using (IDataReader dr = DataProvider.Instance().ZalneLix_CB_FreeUrlRulesGetAll())
            {
                // Returns an ArrayList holding one ZalneLix_CB_FreeUrlRulesInfo per row, which the
                // caller must cast.
                zalneLixCBFreeUrlRulesCollection = CBO.FillCollection(dr, typeof(ZalneLix_CB_FreeUrlRulesInfo));
            }
            return zalneLixCBFreeUrlRulesCollection;
        }

        public void DeleteAll()
        {
            DataProvider.Instance().ZalneLix_CB_FreeUrlRulesDeleteAll();

        }

        public ZalneLix_CB_FreeUrlRulesInfo GetItemByUrl(string url)
        {

            ZalneLix_CB_FreeUrlRulesInfo zalneLixCBFreeUrlRules;

            // Matches on the stored friendly Url; SEOPlugin.ParseRewriteUrl42x calls this twice,
            // first with the query text appended and then without it.
            using (IDataReader dr = DataProvider.Instance().ZalneLix_CB_FreeUrlRules_GetByUrl(url))
            {
                zalneLixCBFreeUrlRules = (ZalneLix_CB_FreeUrlRulesInfo)CBO.FillObject(dr,
                    typeof(ZalneLix_CB_FreeUrlRulesInfo));
            }
            return zalneLixCBFreeUrlRules;


        }
        /// <summary>
        /// This function will bring all related url for articles
        /// </summary>
        /// <param name="articleId">ArticleID as id</param>
        /// <returns>List of url rules with urlrewrite, url and id</returns>
        public ArrayList GetByArticleId(string articleId)
        {


            ArrayList zalneLixCBFreeUrlRulesCollection = null;

            // The article id goes to the provider as a string, with no parsing or validation.
            using (IDataReader dr = DataProvider.Instance().ZalneLix_CB_FreeUrlRules_GetByArticle(articleId))
            {
                zalneLixCBFreeUrlRulesCollection = CBO.FillCollection(dr, typeof(ZalneLix_CB_FreeUrlRulesInfo));
            }
            return zalneLixCBFreeUrlRulesCollection;


        }
    }
}
