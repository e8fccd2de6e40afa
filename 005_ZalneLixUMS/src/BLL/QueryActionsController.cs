/*
 * Persists a portal's query-actions through the DataProvider singleton, one provider call per
 * method. Reads map the returned rows to QueryActionInfo by column name with the DotNetNuke CBO
 * mapper.
 */
using System;
using System.Collections;
using DotNetNuke.Common.Utilities;
using ZalneLix.UMS.DAL;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// The portal's query-actions: a stored query bound to an action and its parameters (table ZalneLix_UMS_ActionsQueries).
    /// </summary>
    public class QueryActionsController
    {
        /// <summary>
        /// Returns the new row's id, converted from the provider's result; ActionQueryId on the
        /// argument stays unchanged, so set it before a later Update.
        /// </summary>
        public int Add(QueryActionInfo queryAction)
        {
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_ActionsQueriesAdd(queryAction.PortalId, queryAction.ActionId, queryAction.QueryId, queryAction.ActionParams, queryAction.Name));
        }

        public void Update(QueryActionInfo queryAction)
        {
            DataProvider.Instance().ZalneLix_UMS_ActionsQueriesUpdate(queryAction.ActionQueryId, queryAction.PortalId, queryAction.ActionId, queryAction.QueryId, queryAction.ActionParams, queryAction.Name);
        }

        public void Delete(int actionQueryId)
        {
            DataProvider.Instance().ZalneLix_UMS_ActionsQueriesDelete(actionQueryId);
        }

        public QueryActionInfo GetItem(int actionQueryId)
        {
            return (QueryActionInfo)CBO.FillObject(DataProvider.Instance().ZalneLix_UMS_ActionsQueriesGet(actionQueryId), typeof(QueryActionInfo));
        }

        /// <summary>
        /// Counts only the given portal's rows, which is the same scope GetAll and DeleteAll use.
        /// </summary>
        public int CountAll(int portalId)
        {
            return DataProvider.Instance().ZalneLix_UMS_ActionsQueriesCountAll(portalId);
        }

        public ArrayList GetAll(int portalId)
        {
            return CBO.FillCollection(DataProvider.Instance().ZalneLix_UMS_ActionsQueriesGetAll(portalId), typeof(QueryActionInfo));
        }

        /// <summary>
        /// Removes every query-action of the given portal in a single provider call.
        /// </summary>
        public void DeleteAll(int portalId)
        {
            DataProvider.Instance().ZalneLix_UMS_ActionsQueriesDeleteAll(portalId);
        }

        /// <summary>
        /// The lookup is scoped to the portal, and null comes back when the reader has no row.
        /// </summary>
        public QueryActionInfo GetItemByName(int portalId, string name)
        {
            return (QueryActionInfo)CBO.FillObject(DataProvider.Instance().ZalneLix_UMS_ActionsQueriesGetByName(portalId, name), typeof(QueryActionInfo));
        }
    }
}
