
/*
 * Holds one audit entry recording a role change for a user as a mutable object: the role and user
 * ids, who made the change and when, and a flag, all identified by AuditUserRoleId.
 */
namespace ZalneLix.UMS.BLL
{
    public class ZalneLix_UMS_Audit_UserRoleInfo
    {
		private int mAuditUserRoleId;
		private int mRoleId;
		private int mUserId;
		private int mLastModifiedByUserID;
		private System.DateTime mLastModifiedOnDate;
		private bool mIsRoleAdded;

		public int AuditUserRoleId
		{
			get { return this.mAuditUserRoleId; } 
			set { this.mAuditUserRoleId = value; }
		}

		public int RoleId
		{
			get { return this.mRoleId; } 
			set { this.mRoleId = value; }
		}

		public int UserId
		{
			get { return this.mUserId; } 
			set { this.mUserId = value; }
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

		public bool IsRoleAdded
		{
			get { return this.mIsRoleAdded; } 
			set { this.mIsRoleAdded = value; }
		}

		/// <summary>
		/// Compares only AuditUserRoleId and requires the same exact type. Two freshly created
		/// instances both hold AuditUserRoleId 0 and so compare equal even when their RoleId or
		/// UserId differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			ZalneLix_UMS_Audit_UserRoleInfo obj2 = ((ZalneLix_UMS_Audit_UserRoleInfo)(obj));
			return this.mAuditUserRoleId.Equals(obj2.AuditUserRoleId);
		}

		/// <summary>
		/// Matches Equals by hashing only AuditUserRoleId.
		/// </summary>
		public override int GetHashCode()
		{
			return this.mAuditUserRoleId.GetHashCode();
		}
    }
}
