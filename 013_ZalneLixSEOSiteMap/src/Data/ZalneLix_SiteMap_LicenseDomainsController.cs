/*
 * Thin CRUD wrapper over DataProvider's license-domain methods. Writes pass the Info object's
 * Domain, LastCheck and DomainStatus values through exactly as the object holds them, whether
 * plain or already encrypted by its setters. Reads map rows with DNN's CBO into
 * ZalneLix_SiteMap_LicenseDomainsInfo objects and close the reader in a finally block even when
 * mapping throws.
 */
using System;
using System.Collections;
using System.Data;
using DotNetNuke;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.SEO.SiteMap.Data
{
    public class ZalneLix_SiteMap_LicenseDomainsController
    {

        public int Add(ZalneLix_SiteMap_LicenseDomainsInfo zalneLix_SiteMap_LicenseDomains)
        {
            // Returns the int produced by the provider's add call.
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_SiteMap_LicenseDomainsAdd(zalneLix_SiteMap_LicenseDomains.Domain, zalneLix_SiteMap_LicenseDomains.LastCheck, zalneLix_SiteMap_LicenseDomains.DomainStatus));
        }

        public void Update(ZalneLix_SiteMap_LicenseDomainsInfo zalneLix_SiteMap_LicenseDomains)
        {
            DataProvider.Instance().ZalneLix_SiteMap_LicenseDomainsUpdate(zalneLix_SiteMap_LicenseDomains.DomainLicId, zalneLix_SiteMap_LicenseDomains.Domain, zalneLix_SiteMap_LicenseDomains.LastCheck, zalneLix_SiteMap_LicenseDomains.DomainStatus);
        }

        public void Delete(int DomainLicId)
        {
            DataProvider.Instance().ZalneLix_SiteMap_LicenseDomainsDelete(DomainLicId);
        }

        public ZalneLix_SiteMap_LicenseDomainsInfo GetItem(int DomainLicId)
        {
            ZalneLix_SiteMap_LicenseDomainsInfo toReturn;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SiteMap_LicenseDomainsGet(DomainLicId);
                // With false, CBO leaves the reader open, which is why the finally block closes
                // and disposes it.
                toReturn = CBO.FillObject<ZalneLix_SiteMap_LicenseDomainsInfo>(dr, false);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return toReturn;
        }

        public int CountAll()
        {
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_SiteMap_LicenseDomainsCountAll());
        }

        public ArrayList GetAll()
        {
            ArrayList toReturn;
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SiteMap_LicenseDomainsGetAll();
                // Each row becomes one ZalneLix_SiteMap_LicenseDomainsInfo in an untyped
                // ArrayList, so callers must cast the elements.
                toReturn = CBO.FillCollection(dr, typeof(ZalneLix_SiteMap_LicenseDomainsInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Removes every license-domain record in one provider call.
        /// </summary>
        public void DeleteAll()
        {
            DataProvider.Instance().ZalneLix_SiteMap_LicenseDomainsDeleteAll();
        }

    }
}
