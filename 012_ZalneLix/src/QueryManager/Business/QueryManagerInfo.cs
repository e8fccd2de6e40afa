using System;

namespace ZalneLix.QueryManager.Business
{
	/// <summary>
	///	This is the Info class for ZalneLix_QM_Queries: a stored query, its name and description.
	/// </summary>
	public class QueryManagerInfo
	{
		#region Private Members

		private Int32 mQueryId;
		private String mName;
		private String mDescription;
		private String mQuery;

		#endregion

		public int QueryId
		{
			get { return mQueryId; }
			set { mQueryId = value; }
		}

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public string Description
		{
			get { return mDescription; }
			set { mDescription = value; }
		}

		public string Query
		{
			get { return mQuery; }
			set { mQuery = value; }
		}
	}
}
