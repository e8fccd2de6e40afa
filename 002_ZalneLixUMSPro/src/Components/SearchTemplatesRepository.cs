/*
 * Lists the saved search templates of one portal with a plain SQL query through the DAL2 data
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Abstractions;
using ZalneLix.UMS_Pro.Entities;


namespace ZalneLix.UMS_Pro.Components
{
    public class SearchTemplatesRepository : EntityRepository<SearchTemplates>, ISearchTemplatesRepository
    {
        public List<SearchTemplates> GetTemplateByPortalId(int portalId)
        {
            List<SearchTemplates> list = new List<SearchTemplates>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // The portal id is sent as the @0 parameter. A portal with no templates yields an
                // empty list.
                list = ctx.ExecuteQuery<SearchTemplates>(CommandType.Text, @"select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_SearchTemplates where PortalId = @0", portalId).ToList();
            }

            return list;
        }
    }
}
