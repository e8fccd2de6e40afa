
namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Carries a task's file as raw bytes with a Guid, an extension and a zipped flag. Equality and
    /// hashing use TaskId only.
    /// </summary>
    public class ZalneLix_UMS_TasksFilesInfo
    {
		private int mTaskId;
		private System.Guid mFileGuid;
		private byte[] mFileData;

		public int TaskId
		{
			get { return this.mTaskId; } 
			set { this.mTaskId = value; }
		}

		public System.Guid FileGuid
		{
			get { return this.mFileGuid; } 
			set { this.mFileGuid = value; }
		}

		/// <summary>
		/// Returns the stored array reference directly rather than a copy.
		/// </summary>
		public byte[] FileData
		{
			get { return this.mFileData; } 
			set { this.mFileData = value; }
		}

        public bool IsZipped { get; set; }

        public string FileExt { get; set; }
		/// <summary>
		/// Two instances with the same TaskId are equal even when FileGuid, FileData or FileExt
		/// differ, so a set keyed on these objects keeps one file per task.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			ZalneLix_UMS_TasksFilesInfo obj2 = ((ZalneLix_UMS_TasksFilesInfo)(obj));
			return this.mTaskId.Equals(obj2.TaskId);
		}

		public override int GetHashCode()
		{
			return this.mTaskId.GetHashCode();
		}
    }
}
