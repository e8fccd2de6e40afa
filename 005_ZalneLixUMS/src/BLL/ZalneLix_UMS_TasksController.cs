/*
 * Stateless business-layer wrapper for task rows that forwards every call to
 * DataProvider.Instance(). Reads map the provider's IDataReader into ZalneLix_UMS_TasksInfo with
 * CBO and close the reader in finally. Tasks can be fetched by their own id or by import id, and
 * RefreshStatuses acts on all tasks at once.
 */
using System;
using System.Data;
using ZalneLix.UMS.DAL;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL {
    /// <summary>
	///     ZalneLix_UMS_TasksController is a class that provides the business logic for the ZalneLix_UMS_Tasks table.
	/// </summary>

	public class ZalneLix_UMS_TasksController {

    


	#region CRUD Method's
	
	
	public int Add(ZalneLix_UMS_TasksInfo zalneLix_UMS_Tasks)
	{
	    
		// Add and Update send different field sets. Add passes ImportId, Exception, ExportId and
		// TaskName but not TaskId or IsEnabled. The provider result goes through Convert.ToInt32,
		// so null gives 0.
		return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_TasksAdd(zalneLix_UMS_Tasks.TaskCreatedDate, zalneLix_UMS_Tasks.CreatedBy, zalneLix_UMS_Tasks.TaskType, zalneLix_UMS_Tasks.UserIP, zalneLix_UMS_Tasks.StartTime, zalneLix_UMS_Tasks.EndTime, zalneLix_UMS_Tasks.PortalId, zalneLix_UMS_Tasks.TaskStatus,zalneLix_UMS_Tasks.ImportId,zalneLix_UMS_Tasks.Exception,zalneLix_UMS_Tasks.ExportId,zalneLix_UMS_Tasks.TaskName));
	
	}
	
	public void Update(ZalneLix_UMS_TasksInfo zalneLix_UMS_Tasks)
	{
	    
		 // Update passes IsEnabled but not ImportId, ExportId or TaskName, so this call cannot
		 // change those three columns.
		 DataProvider.Instance().ZalneLix_UMS_TasksUpdate(zalneLix_UMS_Tasks.TaskId, zalneLix_UMS_Tasks.TaskCreatedDate,zalneLix_UMS_Tasks.CreatedBy,zalneLix_UMS_Tasks.TaskType, zalneLix_UMS_Tasks.UserIP,zalneLix_UMS_Tasks.StartTime, zalneLix_UMS_Tasks.EndTime, zalneLix_UMS_Tasks.PortalId, zalneLix_UMS_Tasks.TaskStatus, zalneLix_UMS_Tasks.Exception, zalneLix_UMS_Tasks.IsEnabled);
	
	}
	
	public void Delete(int TaskId)
	{
	    
		 DataProvider.Instance().ZalneLix_UMS_TasksDelete(TaskId);
	
	}
	
	#endregion
    

	#region Select Method's

	
	public ZalneLix_UMS_TasksInfo GetItem(int TaskId)
	{
	    ZalneLix_UMS_TasksInfo zalneLix_UMS_Tasks = null;
        IDataReader dr = null;
        try
        {
            // CBO.FillObject copies the returned row onto a new ZalneLix_UMS_TasksInfo by
            // column-name matching.
            dr = DataProvider.Instance().ZalneLix_UMS_TasksGet(TaskId);
            zalneLix_UMS_Tasks = CBO.FillObject<ZalneLix_UMS_TasksInfo>(dr);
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
        return zalneLix_UMS_Tasks;		

	}

    public ZalneLix_UMS_TasksInfo GetItem_ByImportId(int ImportId)
    {
        ZalneLix_UMS_TasksInfo zalneLix_UMS_Tasks = null;
        IDataReader dr = null;
        try
        {
            // Looks a task up by the import it belongs to. When several tasks share an import,
            // FillObject maps a single row.
            dr = DataProvider.Instance().ZalneLix_UMS_TasksGet_ByImportId(ImportId);
            zalneLix_UMS_Tasks = CBO.FillObject<ZalneLix_UMS_TasksInfo>(dr);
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
        return zalneLix_UMS_Tasks;
    }
	
	
    public void RefreshStatuses()
	{
        // Takes no arguments and returns nothing; the status logic is entirely in the provider
        // call.
        DataProvider.Instance().ZalneLix_UMS_TasksRefreshStatuses();
	}
	
	#endregion
    
	}
}
