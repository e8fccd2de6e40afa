/*
 * Maps CDN rule rows to and from ZalneLix_SEOUP_CDNRulesInfo through the DataProvider singleton.
 * Add, Update and the delete methods forward fields or ids. GetItem, GetAll and GetAll_ByPortalId
 * read a data reader, let CBO build the info objects, and close the reader in finally blocks even
 * when mapping throws. CountAll converts the provider's scalar result to an int.
 */
using System;
using System.Data;
using System.Collections;
using DotNetNuke;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.SEO.URLProvider.Data
{
	/// <summary>
    /// Controller class for ZalneLix_SEOUP_CDNRules
	/// </summary>
	public class ZalneLix_SEOUP_CDNRulesController
	{
		#region Constructors
		 
		public int Add(ZalneLix_SEOUP_CDNRulesInfo zalneLix_SEOUP_CDNRules)
		{
			// Returns the provider result, converted to int, as the new rule's id; CDNRuleId on
			// the argument is not passed.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_CDNRulesAdd(zalneLix_SEOUP_CDNRules.PortalId, zalneLix_SEOUP_CDNRules.LookFor, zalneLix_SEOUP_CDNRules.SendTo));
		}

		public  void Update(ZalneLix_SEOUP_CDNRulesInfo zalneLix_SEOUP_CDNRules)
		{
			DataProvider.Instance().ZalneLix_SEOUP_CDNRulesUpdate(zalneLix_SEOUP_CDNRules.CDNRuleId, zalneLix_SEOUP_CDNRules.PortalId, zalneLix_SEOUP_CDNRules.LookFor, zalneLix_SEOUP_CDNRules.SendTo);
		}

		public  void Delete(int CDNRuleId)
		{
			DataProvider.Instance().ZalneLix_SEOUP_CDNRulesDelete(CDNRuleId);
		}

		/// <summary>
		/// Reads a single rule by id with the same reader handling as the list methods.
		/// </summary>
		public ZalneLix_SEOUP_CDNRulesInfo GetItem(int CDNRuleId)
		{
			ZalneLix_SEOUP_CDNRulesInfo zalneLix_SEOUP_CDNRules = null;
			IDataReader dr = null;
			try 
			{
				dr = DataProvider.Instance().ZalneLix_SEOUP_CDNRulesGet(CDNRuleId);
				zalneLix_SEOUP_CDNRules = (ZalneLix_SEOUP_CDNRulesInfo)CBO.FillObject(dr, typeof(ZalneLix_SEOUP_CDNRulesInfo));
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
			return zalneLix_SEOUP_CDNRules;
		}

		public int CountAll()
		{
			return  Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_CDNRulesCountAll());
		}


		public ArrayList GetAll()
		{
			ArrayList arr = null;
			IDataReader dr = null;
			try 
			{
				dr = DataProvider.Instance().ZalneLix_SEOUP_CDNRulesGetAll();
				arr = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_CDNRulesInfo));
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
			return arr;		
		}

		/// <summary>
		/// Removes rules in a single provider call that takes no portal argument.
		/// </summary>
		public  void DeleteAll()
		{
			DataProvider.Instance().ZalneLix_SEOUP_CDNRulesDeleteAll();
		}
		/// <summary>
		/// Same reader handling as GetAll, restricted by the portal id passed to the provider.
		/// </summary>
		public ArrayList GetAll_ByPortalId(int PortalId)
		{
			ArrayList arr = null;
			IDataReader dr = null;
			try 
			{
				dr = DataProvider.Instance().ZalneLix_SEOUP_CDNRulesGetAll_ByPortalId(PortalId);
				arr = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_CDNRulesInfo));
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
			return arr;		
		}
		#endregion

	}
}
