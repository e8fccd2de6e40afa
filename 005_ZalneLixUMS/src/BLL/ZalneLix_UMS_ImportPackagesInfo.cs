/*
 * Carries one imported package's ids, numeric status and import date through auto-properties. Two
 * instances count as equal, and hash alike, whenever PackageId matches, whatever ImportId, Status
 * or ImportDate hold.
 */
using System;

namespace ZalneLix.UMS.BLL
{
    public class ZalneLix_UMS_ImportPackagesInfo
    {

        public int PackageId { get; set; }

        public int ImportId { get; set; }

        public int Status { get; set; }

        public DateTime ImportDate { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            ZalneLix_UMS_ImportPackagesInfo obj2 = ((ZalneLix_UMS_ImportPackagesInfo)(obj));
            return this.PackageId.Equals(obj2.PackageId);
        }

        public override int GetHashCode()
        {
            return this.PackageId.GetHashCode();
        }
    }
}
