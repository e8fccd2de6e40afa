/*
 * Reads and updates import package rows through DataProvider.Instance() without holding state. The
 * read maps the provider's reader into a ZalneLix_UMS_ImportPackagesInfo with CBO and closes it in
 * finally.
 */
using System.Data;
using ZalneLix.UMS.DAL;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.UMS.BLL
{
    public class ZalneLix_UMS_ImportPackagesController {

	
	public void Update(ZalneLix_UMS_ImportPackagesInfo ipInfo)
    {
        // PackageId, ImportId, Status and ImportDate are all sent to the provider.
        DataProvider.Instance().ZalneLix_UMS_ImportPackagesUpdate(ipInfo.PackageId, ipInfo.ImportId, ipInfo.Status, ipInfo.ImportDate);
	}	
	

    public ZalneLix_UMS_ImportPackagesInfo GetItemByImportId(int importId)
    {
        ZalneLix_UMS_ImportPackagesInfo zalneLix_UMS_ImportPackages = null;
        IDataReader dr = null;
        try
        {
            // The lookup is by import id, not package id, with the second argument fixed to true.
            dr = DataProvider.Instance().ZalneLix_UMS_ImportPackagesGet_ByImportId(importId, true);
            zalneLix_UMS_ImportPackages = CBO.FillObject<ZalneLix_UMS_ImportPackagesInfo>(dr);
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
        return zalneLix_UMS_ImportPackages;		

	}
	
	}
 }
