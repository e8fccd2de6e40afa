
/*
 * Holds one audit entry for a change to a named user field, keeping the old and new values as
 * strings plus who changed it and when. Equality and hashing both use AuditUserId alone.
 */
namespace ZalneLix.UMS.BLL
{
    public class ZalneLix_UMS_Audit_UsersInfo
    {
		private int mAuditUserId;
		private int mUserId;
		private string mFieldName;
		private int mLastModifiedByUserID;
		/// <summary>
		/// Stays at DateTime.MinValue until assigned, since nothing here initialises it.
		/// </summary>
		private System.DateTime mLastModifiedOnDate;
		private string mFieldValueOld;
		private string mFieldValueNew;

		public int AuditUserId
		{
			get { return this.mAuditUserId; } 
			set { this.mAuditUserId = value; }
		}

		public int UserId
		{
			get { return this.mUserId; } 
			set { this.mUserId = value; }
		}

		public string FieldName
		{
			get { return this.mFieldName; } 
			set { this.mFieldName = value; }
		}

		public int LastModifiedByUserID
		{
			get { return this.mLastModifiedByUserID; } 
			set { this.mLastModifiedByUserID = value; }
		}

		public System.DateTime LastModifiedOnDate
		{
			get { return this.mLastModifiedOnDate; } 
			set { this.mLastModifiedOnDate = value; }
		}

		public string FieldValueOld
		{
			get { return this.mFieldValueOld; } 
			set { this.mFieldValueOld = value; }
		}

		public string FieldValueNew
		{
			get { return this.mFieldValueNew; } 
			set { this.mFieldValueNew = value; }
		}

		/// <summary>
		/// Requires the exact same runtime type, then compares only AuditUserId, so entries with
		/// different FieldName or values still match when their ids agree.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			ZalneLix_UMS_Audit_UsersInfo obj2 = ((ZalneLix_UMS_Audit_UsersInfo)(obj));
			return this.mAuditUserId.Equals(obj2.AuditUserId);
		}

		/// <summary>
		/// Hashes the same field Equals uses, keeping equal objects in one bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return this.mAuditUserId.GetHashCode();
		}
    }
}
