/*
 * Business-layer wrapper for profile audit rows, holding no state. Each method forwards to
 * DataProvider.Instance(). Read methods map the returned IDataReader into
 * ZalneLix_UMS_Audit_ProfileInfo objects with DotNetNuke's CBO helpers and close the reader in a
 * finally block, so it is released even when mapping throws.
 */
using System;
using System.Data;
using System.Collections;
using ZalneLix.UMS.DAL;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.UMS.BLL
{
	public class ZalneLix_UMS_Audit_ProfileController {

	
	
	
	public int Add(ZalneLix_UMS_Audit_ProfileInfo zalneLix_UMS_Audit_Profile)
	{
	    
		// Sends every field except AuditProfileId. The provider's return value is converted with
		// Convert.ToInt32, so a null result becomes 0 and a non-numeric one throws.
		return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_Audit_ProfileAdd(zalneLix_UMS_Audit_Profile.PropertyDefinitionID, zalneLix_UMS_Audit_Profile.LastModifiedByUserID, zalneLix_UMS_Audit_Profile.LastModifiedOnDate, zalneLix_UMS_Audit_Profile.PropertyValueOld, zalneLix_UMS_Audit_Profile.PropertyValueNew, zalneLix_UMS_Audit_Profile.UserId));
	
	}	
	public void Update(ZalneLix_UMS_Audit_ProfileInfo zalneLix_UMS_Audit_Profile)
	{
	    
		 // The row is identified by AuditProfileId, and all other columns are overwritten with the
		 // object's current values.
		 DataProvider.Instance().ZalneLix_UMS_Audit_ProfileUpdate(zalneLix_UMS_Audit_Profile.AuditProfileId, zalneLix_UMS_Audit_Profile.PropertyDefinitionID, zalneLix_UMS_Audit_Profile.LastModifiedByUserID, zalneLix_UMS_Audit_Profile.LastModifiedOnDate, zalneLix_UMS_Audit_Profile.PropertyValueOld, zalneLix_UMS_Audit_Profile.PropertyValueNew, zalneLix_UMS_Audit_Profile.UserId);
	
	}	
	public void Delete(int AuditProfileId)
	{
	    
		 DataProvider.Instance().ZalneLix_UMS_Audit_ProfileDelete(AuditProfileId);
	
	}	
	
	public ZalneLix_UMS_Audit_ProfileInfo GetItem(int AuditProfileId)
	{
	    ZalneLix_UMS_Audit_ProfileInfo zalneLix_UMS_Audit_Profile = null;
        IDataReader dr = null;
        try
        {
            dr = DataProvider.Instance().ZalneLix_UMS_Audit_ProfileGet(AuditProfileId);
            // FillObject maps the reader's row onto a new ZalneLix_UMS_Audit_ProfileInfo by
            // matching column names to properties.
            zalneLix_UMS_Audit_Profile = CBO.FillObject<ZalneLix_UMS_Audit_ProfileInfo>(dr);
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
        return zalneLix_UMS_Audit_Profile;		

	}	
	
	public int CountAll()
	{
	    
		// The count object from the provider is converted the same way as in Add, so null gives 0.
		return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_Audit_ProfileCountAll());
	
	}
	public ArrayList GetAll()
	{
	    ArrayList ZalneLix_UMS_Audit_ProfileCollection = null;
        IDataReader dr = null;
        try
        {
            dr = DataProvider.Instance().ZalneLix_UMS_Audit_ProfileGetAll();
            // FillCollection produces one ZalneLix_UMS_Audit_ProfileInfo per row, returned in an
            // untyped ArrayList.
            ZalneLix_UMS_Audit_ProfileCollection = CBO.FillCollection(dr, typeof(ZalneLix_UMS_Audit_ProfileInfo));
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
        return ZalneLix_UMS_Audit_ProfileCollection;		

	}	
	
	public void DeleteAll()
	{
	    
		 // Takes no filter and passes no arguments.
		 DataProvider.Instance().ZalneLix_UMS_Audit_ProfileDeleteAll();
	
	}	
	
	
	
	}
}
