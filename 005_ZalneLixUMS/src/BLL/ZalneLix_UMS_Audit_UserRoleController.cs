/*
 * Business-layer wrapper for user-role audit rows, holding no state. Each call goes straight to
 * DataProvider.Instance(). Reads turn the provider's IDataReader into
 * ZalneLix_UMS_Audit_UserRoleInfo objects through CBO and always close the reader in finally.
 */
using System;
using System.Data;
using System.Collections;
using ZalneLix.UMS.DAL;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.UMS.BLL
{
	public class ZalneLix_UMS_Audit_UserRoleController {

	
	
	
	public int Add(ZalneLix_UMS_Audit_UserRoleInfo zalneLix_UMS_Audit_UserRole)
	{
	    
		// Sends RoleId, UserId, the modifier and date, and IsRoleAdded, but not AuditUserRoleId.
		// The result passes through Convert.ToInt32, so a null return gives 0.
		return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_Audit_UserRoleAdd(zalneLix_UMS_Audit_UserRole.RoleId, zalneLix_UMS_Audit_UserRole.UserId, zalneLix_UMS_Audit_UserRole.LastModifiedByUserID, zalneLix_UMS_Audit_UserRole.LastModifiedOnDate, zalneLix_UMS_Audit_UserRole.IsRoleAdded));
	
	}	
	public void Update(ZalneLix_UMS_Audit_UserRoleInfo zalneLix_UMS_Audit_UserRole)
	{
	    
		 // AuditUserRoleId selects the row; every other field on the object replaces the stored
		 // value.
		 DataProvider.Instance().ZalneLix_UMS_Audit_UserRoleUpdate(zalneLix_UMS_Audit_UserRole.AuditUserRoleId, zalneLix_UMS_Audit_UserRole.RoleId, zalneLix_UMS_Audit_UserRole.UserId, zalneLix_UMS_Audit_UserRole.LastModifiedByUserID, zalneLix_UMS_Audit_UserRole.LastModifiedOnDate, zalneLix_UMS_Audit_UserRole.IsRoleAdded);
	
	}	
	public void Delete(int AuditUserRoleId)
	{
	    
		 // Deletion is by the audit row's own id, not by user or role.
		 DataProvider.Instance().ZalneLix_UMS_Audit_UserRoleDelete(AuditUserRoleId);
	
	}	
	
	public ZalneLix_UMS_Audit_UserRoleInfo GetItem(int AuditUserRoleId)
	{
	    ZalneLix_UMS_Audit_UserRoleInfo zalneLix_UMS_Audit_UserRole = null;
        IDataReader dr = null;
        try
        {
            dr = DataProvider.Instance().ZalneLix_UMS_Audit_UserRoleGet(AuditUserRoleId);
            // CBO.FillObject copies matching columns of the returned row onto a new
            // ZalneLix_UMS_Audit_UserRoleInfo.
            zalneLix_UMS_Audit_UserRole = CBO.FillObject<ZalneLix_UMS_Audit_UserRoleInfo>(dr);
        }
        finally
        {
            // Closing in finally frees the reader even when FillObject throws.
            if (dr != null)
            {
                dr.Close();
                dr.Dispose();
                dr = null;
            }
        }
        return zalneLix_UMS_Audit_UserRole;		

	}	
	
	public int CountAll()
	{
	    
		// Convert.ToInt32 turns a null count into 0.
		return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_Audit_UserRoleCountAll());
	
	}
	public ArrayList GetAll()
	{
	    ArrayList ZalneLix_UMS_Audit_UserRoleCollection = null;
        IDataReader dr = null;
        try
        {
            dr = DataProvider.Instance().ZalneLix_UMS_Audit_UserRoleGetAll();
            // FillCollection maps every row to ZalneLix_UMS_Audit_UserRoleInfo; callers must cast
            // each ArrayList item.
            ZalneLix_UMS_Audit_UserRoleCollection = CBO.FillCollection(dr, typeof(ZalneLix_UMS_Audit_UserRoleInfo));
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
        return ZalneLix_UMS_Audit_UserRoleCollection;		

	}	
	
	public void DeleteAll()
	{
	    
		 DataProvider.Instance().ZalneLix_UMS_Audit_UserRoleDeleteAll();
	
	}	
	
	
	
	}
}
