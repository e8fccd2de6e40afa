/*
 * Adds two gallery lookups keyed by person id and the IsDnn flag to the generic repository, with
 * the same filter in both. CheckIfExist answers whether any gallery row matches, and
 * GetGalleryByPeopleId returns all matching rows. Each opens and disposes its own DataContext.
 */
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Data.PetaPoco;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

namespace ZalneLix.UDM_Pro.Components
{
    public class UDMGalleryRepository : EntityRepository<UDMGallery>, IUDMGalleryRepository
    {
        public bool CheckIfExist(int PeopleId, bool IsDnn)
        {
            bool result = false;
            using (IDataContext ctx = DataContext.Instance())
            {

                // Reads every matching row into entities and then tests whether there is at least
                // one, so the answer is true for one or more rows.
                result = ctx.ExecuteQuery<UDMGallery>(CommandType.Text, "select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Gallery where PeopleId = @0 and IsDnn = @1", PeopleId, IsDnn).Any();

            }
            return result;
        }

        public List<UDMGallery> GetGalleryByPeopleId(int peopleId, bool IsDnn)
        {
            List<UDMGallery> result = new List<UDMGallery>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Returns an empty list when nothing matches; @0 is peopleId and @1 is IsDnn.
                result = ctx.ExecuteQuery<UDMGallery>(CommandType.Text, "select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Gallery where PeopleId = @0 and IsDnn = @1", peopleId, IsDnn).ToList();
            }
            return result;
        }
    }

}
