/*
 * Provides create, read, update, delete and count operations for license-domain records by passing
 * each call straight to DataProvider.Instance(). For reads, it turns the returned data reader into
 * ZalneLix_UDM_LicenseDomainsInfo objects through CBO. Objects built this way go through the Info
 * property setters with EncryptInput left false, so values are kept exactly as stored and must be
 * read through the Decrypted properties when they hold ciphertext. Every reader is closed in a
 * finally block, so a failing fill does not leave it open.
 */
using System;
using System.Collections;
using DotNetNuke.Common.Utilities;
namespace ZalneLix.UserDirectoryManager.Data {
	
	
	/// <summary>
	/// This is ZalneLix_UDM_LicenseDomains Controller class provides the business logic for the ZalneLix_UDM_LicenseDomains abstraction
	/// </summary>
	public class ZalneLix_UDM_LicenseDomainsController {
		
		#region Public
		
		/// <summary>
		/// This method inserts a new ZalneLix_UDM_LicenseDomains object in the database
		/// </summary>
		/// <param name="zalneLix_UDM_LicenseDomains">The ZalneLix UDM License Domains Info</param>
		public int Add(ZalneLix_UDM_LicenseDomainsInfo zalneLix_UDM_LicenseDomains) {
				// DomainLicId is not sent, so the store assigns the key; the provider's return
				// value is converted to int and handed back as that new id.
				return Convert.ToInt32(DataProvider.Instance().ZalneLix_UDM_LicenseDomainsAdd(
						zalneLix_UDM_LicenseDomains.Domain,
						zalneLix_UDM_LicenseDomains.LastCheck,
						zalneLix_UDM_LicenseDomains.DomainStatus));
		}
		
		/// <summary>
		/// This method updates an existing ZalneLix_UDM_LicenseDomains object in the database
		/// </summary>
		/// <param name="zalneLix_UDM_LicenseDomains">The ZalneLix UDM License Domains Info</param>
		public void Update(ZalneLix_UDM_LicenseDomainsInfo zalneLix_UDM_LicenseDomains) {
				// DomainLicId selects the row and the other three values overwrite it exactly as
				// given, with no encryption applied here.
				DataProvider.Instance().ZalneLix_UDM_LicenseDomainsUpdate(
						zalneLix_UDM_LicenseDomains.DomainLicId,
						zalneLix_UDM_LicenseDomains.Domain,
						zalneLix_UDM_LicenseDomains.LastCheck,
						zalneLix_UDM_LicenseDomains.DomainStatus);
		}
		
		/// <summary>
		/// This method deletes the specified ZalneLix_UDM_LicenseDomains from the repository.
		/// </summary>
		/// <param name="DomainLicId">The Domain Lic id</param>
		public void Delete(int DomainLicId) {
				DataProvider.Instance().ZalneLix_UDM_LicenseDomainsDelete(DomainLicId);
		}
		
		/// <summary>
		/// This method gets a ZalneLix_UDM_LicenseDomains given a Primary Key.
		/// </summary>
		/// <param name="DomainLicId">The Domain Lic id.</param>
		/// <returns>ZalneLix_UDM_LicenseDomainsInfo.</returns>
		public ZalneLix_UDM_LicenseDomainsInfo GetItem(int DomainLicId) {
				ZalneLix_UDM_LicenseDomainsInfo mZalneLix_UDM_LicenseDomainsInfo = null;
				System.Data.IDataReader dr = null;
				try {
						dr = DataProvider.Instance().ZalneLix_UDM_LicenseDomainsGet(DomainLicId);
						// FillObject reads the row into a new Info object through its setters; the
						// finally below closes the reader whether or not this throws.
						mZalneLix_UDM_LicenseDomainsInfo = (ZalneLix_UDM_LicenseDomainsInfo)CBO.FillObject(dr,typeof(ZalneLix_UDM_LicenseDomainsInfo));
				} finally {
						if (dr != null) {
								dr.Close();
								dr.Dispose();
						}
				}
			return mZalneLix_UDM_LicenseDomainsInfo;
		}		
		/// <summary>
		/// This method gets the ZalneLix_UDM_LicenseDomains Count in the System.
		/// </summary>
		/// <returns></returns>
		public int CountAll(){
				return Convert.ToInt32(DataProvider.Instance().ZalneLix_UDM_LicenseDomainsCountAll());
		}
	
		#endregion
		#region Public Non-UI functions
		
		/// <summary>
		/// Gets all ZalneLix_UDM_LicenseDomains.
		/// </summary>
		/// <returns>List of ZalneLix_UDM_LicenseDomains</returns>
		public ArrayList GetAll(){
				ArrayList arrayList = null;
				System.Data.IDataReader dr = null;
				try {
						dr = DataProvider.Instance().ZalneLix_UDM_LicenseDomainsGetAll();
						// Each row becomes one Info object in the returned ArrayList, in the order
						// the provider yields them.
						arrayList = CBO.FillCollection(dr,typeof(ZalneLix_UDM_LicenseDomainsInfo));
				} finally {
						if (dr != null) {
								dr.Close();
								dr.Dispose();
						}
				}
			return arrayList;
		}
	
		public void DeleteAll() {
				DataProvider.Instance().ZalneLix_UDM_LicenseDomainsDeleteAll();
		}
		
		#endregion

	}
}
