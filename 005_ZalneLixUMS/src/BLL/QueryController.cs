/*
 * Keeps stored query texts that are not tied to any portal, and runs query text. The CRUD methods
 * forward to the DataProvider singleton and map rows to QueryInfo by column name, while
 * ExecuteQuery hands back the provider's reader without mapping it.
 */
using System;
using System.Collections;
using System.Data;
using DotNetNuke.Common.Utilities;
using ZalneLix.UMS.DAL;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// A stored query (table ZalneLix_UMS_Queries).
    /// </summary>
    public class QueryInfo
    {
        public int QueryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Query { get; set; }
    }

    /// <summary>
    /// The stored queries; ExecuteQuery runs a query's text.
    /// </summary>
    public class QueryController
    {
        /// <summary>
        /// Returns the new QueryId converted from the provider's result; the argument's QueryId is
        /// left untouched.
        /// </summary>
        public int Add(QueryInfo query)
        {
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_QueriesAdd(query.Name, query.Description, query.Query));
        }

        public void Update(QueryInfo query)
        {
            DataProvider.Instance().ZalneLix_UMS_QueriesUpdate(query.QueryId, query.Name, query.Description, query.Query);
        }

        public void Delete(int queryId)
        {
            DataProvider.Instance().ZalneLix_UMS_QueriesDelete(queryId);
        }

        public QueryInfo GetItem(int queryId)
        {
            return (QueryInfo)CBO.FillObject(DataProvider.Instance().ZalneLix_UMS_QueriesGet(queryId), typeof(QueryInfo));
        }

        public int CountAll()
        {
            return DataProvider.Instance().ZalneLix_UMS_QueriesCountAll();
        }

        public ArrayList GetAll()
        {
            return CBO.FillCollection(DataProvider.Instance().ZalneLix_UMS_QueriesGetAll(), typeof(QueryInfo));
        }

        public void DeleteAll()
        {
            DataProvider.Instance().ZalneLix_UMS_QueriesDeleteAll();
        }

        /// <summary>
        /// Names are looked up without a portal, unlike query-actions, and null is returned when no
        /// row matches.
        /// </summary>
        public QueryInfo GetItemByName(string queryName)
        {
            return (QueryInfo)CBO.FillObject(DataProvider.Instance().ZalneLix_UMS_QueriesGetByName(queryName), typeof(QueryInfo));
        }

        /// <summary>
        /// The returned reader is passed straight back to the caller, who reads and disposes it;
        /// the text goes to the provider unchanged.
        /// </summary>
        public IDataReader ExecuteQuery(string query)
        {
            return DataProvider.Instance().ZalneLix_UMS_ExecuteQuery(query);
        }
    }
}
