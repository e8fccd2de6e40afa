
/*
 * Holds one audit entry for a profile property change as a plain mutable object: which property
 * definition changed, its old and new values as strings, the user it concerns, and who changed it
 * and when. Identity rests on AuditProfileId alone.
 */
namespace ZalneLix.UMS.BLL
{
    public class ZalneLix_UMS_Audit_ProfileInfo
    {
		private int mAuditProfileId;
		private int mPropertyDefinitionID;
		private int mLastModifiedByUserID;
		private System.DateTime mLastModifiedOnDate;
		private string mPropertyValueOld;
		private string mPropertyValueNew;
		private int mUserId;

		public int AuditProfileId
		{
			get { return this.mAuditProfileId; } 
			set { this.mAuditProfileId = value; }
		}

		public int PropertyDefinitionID
		{
			get { return this.mPropertyDefinitionID; } 
			set { this.mPropertyDefinitionID = value; }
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

		public string PropertyValueOld
		{
			get { return this.mPropertyValueOld; } 
			set { this.mPropertyValueOld = value; }
		}

		public string PropertyValueNew
		{
			get { return this.mPropertyValueNew; } 
			set { this.mPropertyValueNew = value; }
		}

		public int UserId
		{
			get { return this.mUserId; } 
			set { this.mUserId = value; }
		}

		/// <summary>
		/// Only an object of exactly this runtime type can match, so a derived-class instance never
		/// equals a base one. The cast after the check therefore cannot fail, and every other
		/// property is ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			ZalneLix_UMS_Audit_ProfileInfo obj2 = ((ZalneLix_UMS_Audit_ProfileInfo)(obj));
			return this.mAuditProfileId.Equals(obj2.AuditProfileId);
		}

		public override int GetHashCode()
		{
			// Hashes the same single field Equals compares, so equal objects land in the same
			// bucket; changing AuditProfileId after the object is stored in a HashSet or used as a
			// Dictionary key leaves it filed under its old hash.
			return this.mAuditProfileId.GetHashCode();
		}
    }
}
