/*
 * Stores, removes and reads file data attached to tasks through DataProvider.Instance(), holding
 * no state. The read maps the provider's reader into a ZalneLix_UMS_TasksFilesInfo with CBO and
 * closes it in finally.
 */
using System.Data;
using ZalneLix.UMS.DAL;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.UMS.BLL {
	/// <summary>
	///     ZalneLix_UMS_TasksFilesController is a class that provides the business logic for the ZalneLix_UMS_TasksFiles table.
	/// </summary>

	public class ZalneLix_UMS_TasksFilesController {

    


	#region CRUD Method's
	
	
	public void Add(ZalneLix_UMS_TasksFilesInfo zalneLix_UMS_TasksFiles)
	{
	    
		 // Sends TaskId, FileGuid, the file bytes, the IsZipped flag and FileExt; nothing is
		 // returned.
		 DataProvider.Instance().ZalneLix_UMS_TasksFilesAdd(zalneLix_UMS_TasksFiles.TaskId, zalneLix_UMS_TasksFiles.FileGuid, zalneLix_UMS_TasksFiles.FileData, zalneLix_UMS_TasksFiles.IsZipped, zalneLix_UMS_TasksFiles.FileExt);
	
	}
	
	public void Delete(int TaskId)
	{
	    
		 // Deletion is keyed by TaskId rather than by a file id.
		 DataProvider.Instance().ZalneLix_UMS_TasksFilesDelete(TaskId);
	
	}
	
	#endregion
    

	#region Select Method's

	
	public ZalneLix_UMS_TasksFilesInfo GetItem(int TaskId)
	{
	    ZalneLix_UMS_TasksFilesInfo zalneLix_UMS_TasksFiles = null;
        IDataReader dr = null;
        try
        {
            // The lookup is also by TaskId, and FillObject maps a single row into one
            // ZalneLix_UMS_TasksFilesInfo.
            dr = DataProvider.Instance().ZalneLix_UMS_TasksFilesGet(TaskId);
            zalneLix_UMS_TasksFiles = CBO.FillObject<ZalneLix_UMS_TasksFilesInfo>(dr);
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
        return zalneLix_UMS_TasksFiles;

	}
	
	#endregion
    
	}
}
