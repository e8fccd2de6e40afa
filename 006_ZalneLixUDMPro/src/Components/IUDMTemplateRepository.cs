/*
 * Extends the generic template repository with lookup by name, creation returning an ID, change
 * logging with user and version, history listing and form filter listing.
 */
using ZalneLix.UDM_Pro.Entities;
using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Components
{
    public interface IUDMTemplateRepository : IEntityRepository<UDMTemplateInfo>
    {
        UDMTemplateInfo GetByName(string TemplateName);
        int Add(string TemplateName);
        void LogTemplateChange(string TemplateName, int UserId, int Version);
        List<UDMTemplateHistoryInfo> HistoryGetAll(string TemplateName);
        List<FilterInfo> FormFiltersGetAll();
    }
}
