/*
 * Stores and reads exception files attached to packages through DataProvider.Instance(), holding
 * no state. The read maps the provider's reader into a ZalneLix_UMS_PackageExceptionFilesInfo with
 * CBO and closes it in a finally block.
 */
using System.Data;
using ZalneLix.UMS.DAL;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.UMS.BLL {
	/// <summary>
	///     ZalneLix_UMS_PackageExceptionFilesController is a class that provides the business logic for the ZalneLix_UMS_PackageExceptionFiles table.
	/// </summary>

	public class ZalneLix_UMS_PackageExceptionFilesController {

    


	#region CRUD Method's
	
	
	public void Add(ZalneLix_UMS_PackageExceptionFilesInfo zalneLix_UMS_PackageExceptionFiles)
	{
	    
		 // Sends FileName, FileData and PackageId. Unlike the other controllers' Add methods, it
		 // returns nothing, so callers get no id back.
		 DataProvider.Instance().ZalneLix_UMS_PackageExceptionFilesAdd(zalneLix_UMS_PackageExceptionFiles.FileName, zalneLix_UMS_PackageExceptionFiles.FileData, zalneLix_UMS_PackageExceptionFiles.PackageId);
	
	}
	
	#endregion
    

	#region Select Method's

	
	public ZalneLix_UMS_PackageExceptionFilesInfo GetItem(int ExceptionId)
	{
	    ZalneLix_UMS_PackageExceptionFilesInfo zalneLix_UMS_PackageExceptionFiles = null;
        IDataReader dr = null;
        try
        {
            // The lookup is keyed by ExceptionId, the file row's own id, rather than by PackageId.
            dr = DataProvider.Instance().ZalneLix_UMS_PackageExceptionFilesGet(ExceptionId);
            zalneLix_UMS_PackageExceptionFiles = CBO.FillObject<ZalneLix_UMS_PackageExceptionFilesInfo>(dr);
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
        return zalneLix_UMS_PackageExceptionFiles;		

	}
	
	#endregion
    
	}

}
