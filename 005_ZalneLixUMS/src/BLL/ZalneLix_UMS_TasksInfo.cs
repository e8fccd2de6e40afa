
/*
 * Describes one task as a mutable object: creator, type, status and exception text as strings,
 * timing, portal, import and export ids, an enabled flag and a name. Only TaskId decides equality
 * and the hash code, so these objects can serve as keys by task id alone.
 */
namespace ZalneLix.UMS.BLL
{
    public class ZalneLix_UMS_TasksInfo
    {
		private int mTaskId;
		private System.DateTime mTaskCreatedDate;
		private int mCreatedBy;
		private string mTaskType;
		private string mUserIP;
		/// <summary>
		/// StartTime and EndTime default to DateTime.MinValue when never set, which a caller
		/// comparing times would see as the earliest possible date.
		/// </summary>
		private System.DateTime mStartTime;
		private System.DateTime mEndTime;
		private int mPortalId;
		private string mTaskStatus;
		private int mImportId;
		private string mException;

		public int TaskId
		{
			get { return this.mTaskId; } 
			set { this.mTaskId = value; }
		}

		public System.DateTime TaskCreatedDate
		{
			get { return this.mTaskCreatedDate; } 
			set { this.mTaskCreatedDate = value; }
		}

		public int CreatedBy
		{
			get { return this.mCreatedBy; } 
			set { this.mCreatedBy = value; }
		}

		public string TaskType
		{
			get { return this.mTaskType; } 
			set { this.mTaskType = value; }
		}

		public string UserIP
		{
			get { return this.mUserIP; } 
			set { this.mUserIP = value; }
		}

		public System.DateTime StartTime
		{
			get { return this.mStartTime; } 
			set { this.mStartTime = value; }
		}

		public System.DateTime EndTime
		{
			get { return this.mEndTime; } 
			set { this.mEndTime = value; }
		}

		public int PortalId
		{
			get { return this.mPortalId; } 
			set { this.mPortalId = value; }
		}

		public string TaskStatus
		{
			get { return this.mTaskStatus; } 
			set { this.mTaskStatus = value; }
		}

		public int ImportId
		{
			get { return this.mImportId; } 
			set { this.mImportId = value; }
		}

		public string Exception
		{
			get { return this.mException; } 
			set { this.mException = value; }
		}

        /// <summary>
        /// These auto-properties, like every other field besides TaskId, play no part in Equals or
        /// GetHashCode.
        /// </summary>
        public bool IsEnabled { get; set; }

        public int ExportId { get; set; }

        public string TaskName { get; set; }

		/// <summary>
		/// Requires the exact same runtime type, then compares TaskId. For example, two new
		/// instances both hold TaskId 0 and so compare equal regardless of TaskName.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			ZalneLix_UMS_TasksInfo obj2 = ((ZalneLix_UMS_TasksInfo)(obj));
			return this.mTaskId.Equals(obj2.TaskId);
		}

		/// <summary>
		/// Hashes the field Equals compares; changing TaskId while the object sits in a hash-based
		/// collection leaves it under its old hash.
		/// </summary>
		public override int GetHashCode()
		{
			return this.mTaskId.GetHashCode();
		}
    }
}
