/*
 * Moves license-domain rows between ZalneLix_SEOUP_LicenseDomainsInfo objects and the DataProvider
 * singleton. Writes forward the fields; reads map a data reader through CBO and close it in a
 * finally block. Domain, LastCheck and DomainStatus are sent exactly as the info object stores
 * them, which is ciphertext when EncryptInput was true at the time they were assigned.
 */
using System;
using System.Data;
using System.Collections;
using DotNetNuke;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.SEO.URLProvider.Data
{
	/// <summary>
	/// Controller class for ZalneLix_SEOUP_LicenseDomains.
	/// </summary>
	public class ZalneLix_SEOUP_LicenseDomainsController
	{
		#region "Constructors"
 
		public int Add(ZalneLix_SEOUP_LicenseDomainsInfo zalneLix_SEOUP_LicenseDomains)
		{
			// Returns the provider result as the new DomainLicId; the id on the argument is not
			// sent.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_LicenseDomainsAdd(zalneLix_SEOUP_LicenseDomains.Domain, zalneLix_SEOUP_LicenseDomains.LastCheck, zalneLix_SEOUP_LicenseDomains.DomainStatus));
		}

		public  void Update(ZalneLix_SEOUP_LicenseDomainsInfo zalneLix_SEOUP_LicenseDomains)
		{
			DataProvider.Instance().ZalneLix_SEOUP_LicenseDomainsUpdate(zalneLix_SEOUP_LicenseDomains.DomainLicId, zalneLix_SEOUP_LicenseDomains.Domain, zalneLix_SEOUP_LicenseDomains.LastCheck, zalneLix_SEOUP_LicenseDomains.DomainStatus);
		}

		public  void Delete(int DomainLicId)
		{
			DataProvider.Instance().ZalneLix_SEOUP_LicenseDomainsDelete(DomainLicId);
		}

		public ZalneLix_SEOUP_LicenseDomainsInfo GetItem(int DomainLicId)
		{
			IDataReader dr = null;
			// If the provider call or the mapping throws, the exception propagates after the
			// finally block, so this variable is never returned unassigned.
			ZalneLix_SEOUP_LicenseDomainsInfo yourObject;
			try 
			{
				dr = DataProvider.Instance().ZalneLix_SEOUP_LicenseDomainsGet(DomainLicId);
				yourObject = (ZalneLix_SEOUP_LicenseDomainsInfo)CBO.FillObject(dr, typeof(ZalneLix_SEOUP_LicenseDomainsInfo));
			} 
			finally 
			{
				if (dr != null) 
				{
					dr.Close();
					dr.Dispose();
				}
			}	
			return yourObject;
		}

		public int CountAll()
		{
			return  Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_LicenseDomainsCountAll());
		}


		/// <summary>
		/// Builds one info object per row; the values come back exactly as stored, and the
		/// Decrypted properties on each object turn them back into text.
		/// </summary>
		public ArrayList GetAll()
		{
			IDataReader dr = null;
			ArrayList list;
			try 
			{
				dr = DataProvider.Instance().ZalneLix_SEOUP_LicenseDomainsGetAll();
				list = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_LicenseDomainsInfo));
			} 
			finally 
			{
				if (dr != null) 
				{
					dr.Close();
					dr.Dispose();
				}
			}
			return list;		
		}

		/// <summary>
		/// Deletes rows with one provider call that takes no arguments.
		/// </summary>
		public  void DeleteAll()
		{
			DataProvider.Instance().ZalneLix_SEOUP_LicenseDomainsDeleteAll();
		}
		
		#endregion


	}
}
