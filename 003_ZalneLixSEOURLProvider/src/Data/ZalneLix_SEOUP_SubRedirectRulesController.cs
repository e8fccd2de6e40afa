/*
 * Wraps the data provider's sub-redirect-rule calls so callers work with
 * ZalneLix_SEOUP_SubRedirectRulesInfo objects instead of raw parameters and readers. Writes unpack
 * an info object into the provider call, while reads take an IDataReader from the provider and let
 * CBO map its columns onto the info type, closing the reader in every case. Each method fetches
 * the provider through DataProvider.Instance() and the class keeps no state of its own.
 */
using System;
using System.Data;
using System.Collections;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using System.Data.SqlClient;

namespace ZalneLix.SEO.URLProvider.Data
{
    /// <summary>
    ///The Controller class for ZalneLix_SEOUP_SubRedirectRules Module
    /// </summary>
    public class ZalneLix_SEOUP_SubRedirectRulesController
    {

        /// <summary>
        /// Add passes only RedirectId and Url, not SubRuleId; whatever the provider returns is
        /// converted to int, so a null result becomes 0 and a non-numeric one throws.
        /// </summary>
        public int Add(ZalneLix_SEOUP_SubRedirectRulesInfo zalneLix_SEOUP_SubRedirectRules)
        {
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_SubRedirectRulesAdd(zalneLix_SEOUP_SubRedirectRules.RedirectId,zalneLix_SEOUP_SubRedirectRules.Url));
        }


        /// <summary>
        ///Update an existing ZalneLix_SEOUP_SubRedirectRules object in the database
        /// </summary>
        public void Update(ZalneLix_SEOUP_SubRedirectRulesInfo zalneLix_SEOUP_SubRedirectRules)
        {
           // SubRuleId picks the row to change, while RedirectId and Url carry the new values.
           DataProvider.Instance().ZalneLix_SEOUP_SubRedirectRulesUpdate(zalneLix_SEOUP_SubRedirectRules.SubRuleId,zalneLix_SEOUP_SubRedirectRules.RedirectId,zalneLix_SEOUP_SubRedirectRules.Url);
        }


        /// <summary>
        ///Delete a ZalneLix_SEOUP_SubRedirectRules object from the database
        /// </summary>
        public void Delete(int SubRuleId)
        {
            DataProvider.Instance().ZalneLix_SEOUP_SubRedirectRulesDelete(SubRuleId);
        }

        public void Delete_ByRedirectId(int RedirectId)
        {
            // Keyed by the parent RedirectId rather than SubRuleId, so one call can reach every
            // sub-rule that shares that RedirectId.
            DataProvider.Instance().ZalneLix_SEOUP_SubRedirectRulesDelete_ByRedirectId(RedirectId);
        }


        /// <summary>
        ///Gets a single ZalneLix_SEOUP_SubRedirectRules object from the database
        /// </summary>
        public ZalneLix_SEOUP_SubRedirectRulesInfo GetItem(int SubRuleId)
        {
            ZalneLix_SEOUP_SubRedirectRulesInfo zalneLix_SEOUP_SubRedirectRules = null;
            IDataReader dr = null;
            try
            {

                dr = DataProvider.Instance().ZalneLix_SEOUP_SubRedirectRulesGet(SubRuleId);
                zalneLix_SEOUP_SubRedirectRules = (ZalneLix_SEOUP_SubRedirectRulesInfo)CBO.FillObject(dr, typeof(ZalneLix_SEOUP_SubRedirectRulesInfo));

            }
            finally
            {
                // The reader stays null if the provider call throws, hence the check; otherwise it
                // is closed even when mapping fails, so no reader is left open.
                if ((dr != null))
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return zalneLix_SEOUP_SubRedirectRules;

        }


        /// <summary>
        ///Return the number of records in the table
        /// </summary>
        public int CountAll()
        {
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_SubRedirectRulesCountAll());
        }
        /// <summary>
        ///Return All Records for Table
        /// </summary>
        public ArrayList GetAll()
        {
            ArrayList al = null;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_SubRedirectRulesGetAll();

                // Builds one info object per row read, in the order the reader returns them.
                al = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_SubRedirectRulesInfo));
            }
            finally
            {
                if ((dr != null))
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }
            return al;
        }
        /// <summary>
        ///Delete All records for Table
        /// </summary>
        public void DeleteAll()
        {
            DataProvider.Instance().ZalneLix_SEOUP_SubRedirectRulesDeleteAll();
        }
    }
}
