/*
 * Internal SearchTemplates repository contract that adds a per-portal template list.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    internal interface ISearchTemplatesRepository : IEntityRepository<SearchTemplates>
    {
        List<SearchTemplates> GetTemplateByPortalId(int portalId);
    }
}
