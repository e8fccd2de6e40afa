/*
 * Stateless business-layer wrapper for per-field user audit rows. It forwards each create, update,
 * delete, count and read to DataProvider.Instance(). Read methods map the provider's IDataReader
 * into ZalneLix_UMS_Audit_UsersInfo objects with CBO and close the reader in finally.
 */
using System;
using System.Data;
using System.Collections;
using ZalneLix.UMS.DAL;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.UMS.BLL {

	/// <summary>
	///     ZalneLix_UMS_Audit_UsersController is a class that provides the business logic for the ZalneLix_UMS_Audit_Users table.
	/// </summary>

	public class ZalneLix_UMS_Audit_UsersController {

    


	#region CRUD Method's
	
	
	public int Add(ZalneLix_UMS_Audit_UsersInfo zalneLix_UMS_Audit_Users)
	{
	    
		// Sends UserId, FieldName, the modifier and date, and the old and new field values.
		// AuditUserId is not sent. The provider result goes through Convert.ToInt32, so null
		// becomes 0.
		return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_Audit_UsersAdd(zalneLix_UMS_Audit_Users.UserId, zalneLix_UMS_Audit_Users.FieldName, zalneLix_UMS_Audit_Users.LastModifiedByUserID, zalneLix_UMS_Audit_Users.LastModifiedOnDate, zalneLix_UMS_Audit_Users.FieldValueOld, zalneLix_UMS_Audit_Users.FieldValueNew));
	
	}
	
	public void Update(ZalneLix_UMS_Audit_UsersInfo zalneLix_UMS_Audit_Users)
	{
	    
		 // AuditUserId is the key; the remaining six fields are all written, so unset properties
		 // overwrite stored values too.
		 DataProvider.Instance().ZalneLix_UMS_Audit_UsersUpdate(zalneLix_UMS_Audit_Users.AuditUserId, zalneLix_UMS_Audit_Users.UserId, zalneLix_UMS_Audit_Users.FieldName, zalneLix_UMS_Audit_Users.LastModifiedByUserID, zalneLix_UMS_Audit_Users.LastModifiedOnDate, zalneLix_UMS_Audit_Users.FieldValueOld, zalneLix_UMS_Audit_Users.FieldValueNew);
	
	}
	
	public void Delete(int AuditUserId)
	{
	    
		 // Removes one audit row by its own id.
		 DataProvider.Instance().ZalneLix_UMS_Audit_UsersDelete(AuditUserId);
	
	}
	
	#endregion
    

	#region Select Method's

	
	public ZalneLix_UMS_Audit_UsersInfo GetItem(int AuditUserId)
	{
	    ZalneLix_UMS_Audit_UsersInfo zalneLix_UMS_Audit_Users = null;
        IDataReader dr = null;
        try
        {
            dr = DataProvider.Instance().ZalneLix_UMS_Audit_UsersGet(AuditUserId);
            // FillObject fills a new ZalneLix_UMS_Audit_UsersInfo from the returned row by
            // column-name matching.
            zalneLix_UMS_Audit_Users = CBO.FillObject<ZalneLix_UMS_Audit_UsersInfo>(dr);
        }
        finally
        {
            // Runs whether or not mapping succeeded, so the reader is not left open.
            if (dr != null)
            {
                dr.Close();
                dr.Dispose();
                dr = null;
            }
        }
        return zalneLix_UMS_Audit_Users;

	}
	
	
	public int CountAll()
	{
	    
		// A null count from the provider comes back as 0 after Convert.ToInt32.
		return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_Audit_UsersCountAll());
	
	}

	public ArrayList GetAll()
	{
	    ArrayList ZalneLix_UMS_Audit_UsersCollection = null;
        IDataReader dr = null;
        try
        {
            dr = DataProvider.Instance().ZalneLix_UMS_Audit_UsersGetAll();
            // Every row becomes a ZalneLix_UMS_Audit_UsersInfo inside an untyped ArrayList.
            ZalneLix_UMS_Audit_UsersCollection = CBO.FillCollection(dr, typeof(ZalneLix_UMS_Audit_UsersInfo));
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
        return ZalneLix_UMS_Audit_UsersCollection;

	}
	
	public void DeleteAll()
	{
	    
		 // Passes no arguments, so no filter is applied.
		 DataProvider.Instance().ZalneLix_UMS_Audit_UsersDeleteAll();
	
	}
	
	
	
	#endregion
    
	}

}
