
/*
 * Pairs a named file and its raw bytes with a package id, keyed by ExceptionId for equality and
 * hashing.
 */
namespace ZalneLix.UMS.BLL
{
  public class ZalneLix_UMS_PackageExceptionFilesInfo
    {


        public int ExceptionId { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// The getter hands back the stored array itself, so a caller that edits the bytes changes
        /// this object's data too.
        /// </summary>
        public byte[] FileData { get; set; }

        public int PackageId { get; set; }


        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            ZalneLix_UMS_PackageExceptionFilesInfo obj2 = ((ZalneLix_UMS_PackageExceptionFilesInfo)(obj));
            return this.ExceptionId.Equals(obj2.ExceptionId);
        }

        public override int GetHashCode()
        {
            return this.ExceptionId.GetHashCode();
        }
    }
}
