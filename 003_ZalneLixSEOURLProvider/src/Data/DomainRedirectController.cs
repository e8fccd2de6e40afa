/*
 * Passes domain redirect records between DomainRedirectInfo objects and the DataProvider
 * singleton. Writes forward the object's fields as separate arguments. Reads turn the returned
 * data reader into DomainRedirectInfo objects through CBO and close the reader in a finally block,
 * whether or not mapping succeeds.
 */
using System;
using System.Data;
using System.Collections;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.SEO.URLProvider.Data
{
	/// <summary>
	/// Controller class for domain redirects.
	/// </summary>
	public class DomainRedirectController
	{
		#region "Constructors"
 
		public int Add(DomainRedirectInfo domainRedirectInfo)
		{
			// Converts the provider's result with Convert.ToInt32 and returns it as the new
			// record's id; DomainId on the argument is not sent.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_DomainRedirectAdd(domainRedirectInfo.DomainAlias, domainRedirectInfo.PortalId, domainRedirectInfo.DNNPortalAliasID ,domainRedirectInfo.HttpStatus));
		}

		public  void Update(DomainRedirectInfo domainRedirectInfo)
		{
			// The argument order differs from Add: domain id, portal id and alias id come first,
			// then the domain alias and the status.
			DataProvider.Instance().ZalneLix_SEOUP_DomainRedirectUpdate(domainRedirectInfo.DomainId, domainRedirectInfo.PortalId, domainRedirectInfo.DNNPortalAliasID, domainRedirectInfo.DomainAlias, domainRedirectInfo.HttpStatus);
		}

		public  void Delete(int domainId)
		{
			DataProvider.Instance().ZalneLix_SEOUP_DomainRedirectDelete(domainId);
		}

		public void Set301(int domainID, int portalID)
		{
			DataProvider.Instance().ZalneLix_SEOUP_DomainRedirectSet301(domainID, portalID);
		}

		/// <summary>
		/// Returns one DomainRedirectInfo per row of the portal's result set, mapped by
		/// CBO.FillCollection.
		/// </summary>
		public ArrayList GetAllByPortalID(int portalID)
		{
			ArrayList arr = null;
			IDataReader dr = null;
			try 
			{
				dr = DataProvider.Instance().ZalneLix_SEOUP_DomainRedirectGetAll(portalID);
				arr = CBO.FillCollection(dr, typeof(DomainRedirectInfo));
			} 
			finally 
			{
				// The null check covers the case where the provider call throws before a reader is
				// assigned.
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
		/// Returns a domainRedirectInfo object by dnnPortalAliasId
		/// </summary>
		/// <param name="dNNPortalAliasId"></param>
		/// <returns></returns>
		public DomainRedirectInfo GetByDNNPortalAliasID(int dNNPortalAliasId)
		{
			DomainRedirectInfo objDomainRedirectInfo = null;
			IDataReader dr = null;
			try 
			{
				dr = DataProvider.Instance().ZalneLix_SEOUP_DomainRedirectGetByDNNPortalAliasID(dNNPortalAliasId);
				objDomainRedirectInfo = (DomainRedirectInfo)CBO.FillObject(dr, typeof(DomainRedirectInfo));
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
			return objDomainRedirectInfo;
		}

		
		#endregion


	}
}
