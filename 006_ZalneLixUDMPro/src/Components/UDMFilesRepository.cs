/*
 * Adds one lookup to the generic repository for UDMFiles: it lists all file rows for one person,
 * where IsDnn keeps records flagged as DNN users apart from others that share the same id.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;

namespace ZalneLix.UDM_Pro.Components
{
    public class UDMFilesRepository : EntityRepository<UDMFiles>, IUDMFilesRepository
    {
        public List<UDMFiles> GetAllByPeopleId(int peopleId, bool isDnn)
        {
            List<UDMFiles> result = new List<UDMFiles>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Returns an empty list when the person has no files; @0 is peopleId and @1 is
                // isDnn.
                result = ctx.ExecuteQuery<UDMFiles>(CommandType.Text, 
                    @"select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Files where PeopleId = @0 and IsDnn = @1",
                    peopleId, isDnn).ToList();
            }
            return result;
        }
    }
}
