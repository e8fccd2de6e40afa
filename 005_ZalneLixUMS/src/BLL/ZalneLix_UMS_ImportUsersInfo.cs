/*
 * Holds one user row of an import as auto-properties, including the UserData text, the IsImported
 * and IsUserExists flags, and the CreateStatusLog text. Identity rests on ImportUserId alone.
 */
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Summary description for ZalneLix_UMS_ImportUsersInfo.
    /// </summary>
    public class ZalneLix_UMS_ImportUsersInfo
    {
        #region Public Methods

        public int ImportId { get; set; }

        public int ImportUserId { get; set; }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public string UserData { get; set; }

        public bool IsImported { get; set; }

        public string CreateStatusLog { get; set; }

        public bool IsUserExists { get; set; }

        public string UserImportInfo { get; set; }

        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }
            ZalneLix_UMS_ImportUsersInfo p = (ZalneLix_UMS_ImportUsersInfo)obj;
            // UserId and UserName play no part here, so two rows naming the same user are still
            // unequal unless their ImportUserId values match.
            return (ImportUserId == p.ImportUserId);
        }

        public override int GetHashCode()
        {
            return ImportUserId.GetHashCode();
        }

        #endregion

    }
}
