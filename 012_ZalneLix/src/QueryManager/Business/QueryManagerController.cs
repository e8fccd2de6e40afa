/*
 * Business layer for stored query records. Each method forwards to the provider returned by
 * DataProvider.Instance(). For reads, it turns the returned data reader into QueryManagerInfo
 * objects with DotNetNuke's CBO mapper. Readers are closed in finally blocks, so a mapping error
 * still releases the connection. The one exception is ExecuteQuery, which hands its open reader to
 * the caller.
 */
using System;
using System.Data;
using System.Collections;
using ZalneLix.QueryManager.Data;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.QueryManager.Business
{
	public class QueryManagerController
	{
		#region zalneLix_QM_Queries

		public int Add(QueryManagerInfo zalneLix_QM_Queries)
		{
			// The add procedure's scalar result is already converted to int by the provider, so
			// this conversion leaves the value as is.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_QM_QueriesAdd( zalneLix_QM_Queries.Name, zalneLix_QM_Queries.Description, zalneLix_QM_Queries.Query));
		}

		public void Update(QueryManagerInfo zalneLix_QM_Queries)
		{
			DataProvider.Instance().ZalneLix_QM_QueriesUpdate( zalneLix_QM_Queries.QueryId, zalneLix_QM_Queries.Name, zalneLix_QM_Queries.Description, zalneLix_QM_Queries.Query);
		}

		public void Delete(int QueryId)
		{
			DataProvider.Instance().ZalneLix_QM_QueriesDelete( QueryId);
		}

		public QueryManagerInfo GetItem(int QueryId)
		{
			QueryManagerInfo objQueryManagerInfo = null;
			IDataReader dr = null;
			try
			{
				dr = DataProvider.Instance().ZalneLix_QM_QueriesGet(QueryId);
				// CBO copies the reader's columns onto QueryManagerInfo properties with matching
				// names; callers should allow for a null result.
				objQueryManagerInfo = (QueryManagerInfo) CBO.FillObject(dr, typeof(QueryManagerInfo));
			}
			finally
			{
				// Runs whether or not the read or mapping threw, so the reader and the connection
				// behind it are always released.
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
			}
			return objQueryManagerInfo;
		}

		public int CountAll()
		{
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_QM_QueriesCountAll());
		}

		public ArrayList GetAll()
		{
			ArrayList arrQueryManagerInfo = null;
			IDataReader dr = null;
			try
			{
				dr = DataProvider.Instance().ZalneLix_QM_QueriesGetAll();
				arrQueryManagerInfo = CBO.FillCollection(dr, typeof(QueryManagerInfo));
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
			return arrQueryManagerInfo;
		}

		public void DeleteAll()
		{
			DataProvider.Instance().ZalneLix_QM_QueriesDeleteAll();
		}

		public QueryManagerInfo GetItemByName(string QueryName)
		{
			QueryManagerInfo objQueryManagerInfo = null;
			IDataReader dr = null;
			try
			{
				dr = DataProvider.Instance().ZalneLix_QM_QueriesGetByName(QueryName);
				objQueryManagerInfo = (QueryManagerInfo) CBO.FillObject(dr, typeof(QueryManagerInfo));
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
			return objQueryManagerInfo;
		}

		/// <summary>
		/// The reader comes back still open; the SQL provider opened it with
		/// CommandBehavior.CloseConnection, so the caller must close it to free the connection.
		/// </summary>
		public IDataReader ExecuteQuery(string Query)
		{
			return DataProvider.Instance().ZalneLix_QM_ExecuteQuery(Query);
		}
		#endregion
	}
}
