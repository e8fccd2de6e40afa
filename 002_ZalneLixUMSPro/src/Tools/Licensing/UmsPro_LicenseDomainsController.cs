/*
 * Wraps the license-domain stored procedures using DotNetNuke's DAL2 data context. Each method
 * opens its own IDataContext, runs one stored procedure with positional parameters, and disposes
 * the context when done. DotNetNuke replaces the {databaseOwner}{objectQualifier} tokens in each
 * procedure name with the installation's owner and table prefix.
 */
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Data;
using System.Data;

namespace ZalneLix.UMS_Pro.Tools.Licensing
{
    public class UmsPro_LicenseDomainsController
    {
        /// <summary>
        /// Returns the scalar the procedure selects, converted to int. The Domain, LastCheck and
        /// DomainStatus arguments are bound by position, so their order must match the procedure's
        /// parameter list.
        /// </summary>
        public int Add(UmsPro_LicenseDomainsInfo fusionEUP__LicenseDomains)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.ExecuteScalar<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}UMS_Pro_LicenseDomainsAdd",
                                         fusionEUP__LicenseDomains.Domain,
                                         fusionEUP__LicenseDomains.LastCheck,
                                         fusionEUP__LicenseDomains.DomainStatus);
            }
        }
        
        public void Update(UmsPro_LicenseDomainsInfo fusionEUP__LicenseDomains)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                // DomainLicId is passed first, ahead of the same three fields Add sends, again
                // bound by position.
                ctx.Execute(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}UMS_Pro_LicenseDomainsUpdate",
                                        fusionEUP__LicenseDomains.DomainLicId,
                                        fusionEUP__LicenseDomains.Domain,
                                        fusionEUP__LicenseDomains.LastCheck,
                                        fusionEUP__LicenseDomains.DomainStatus);
            }
        }
        
        public void Delete(int DomainLicId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}UMS_Pro_LicenseDomainsDelete", DomainLicId);
            }
        }

        public UmsPro_LicenseDomainsInfo GetItem(int DomainLicId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                // ToList reads the rows before the context is disposed. Take(1).SingleOrDefault
                // then yields the first mapped row, or null when no rows come back.
                return ctx.ExecuteQuery<UmsPro_LicenseDomainsInfo>(System.Data.CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}UMS_Pro_LicenseDomainsDelete", DomainLicId).ToList().Take(1).SingleOrDefault();
            }
        }

        public int CountAll()
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.ExecuteScalar<int>(System.Data.CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}UMS_Pro_LicenseDomainsCountAll");
            }
        }

        public List<UmsPro_LicenseDomainsInfo> GetAll()
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                // ToList gives the caller a concrete List, which is empty when the procedure
                // returns no rows.
                return ctx.ExecuteQuery<UmsPro_LicenseDomainsInfo>(System.Data.CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}UMS_Pro_LicenseDomainsGetAll").ToList();
            }
        }

        
    }
}
