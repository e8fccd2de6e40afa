/*
 * Adds the template members on top of EntityRepository by calling stored procedures through a
 * DotNetNuke data context, with a fresh context opened and disposed for each call. Templates are
 * looked up and created by name, and each change is logged with a user ID and version number.
 * History is read back per template name. Form filters come from an inline SQL query whose
 * {databaseOwner}{objectQualifier} tokens DotNetNuke's data layer replaces with the site's owner
 * and prefix.
 */
using System;
using DotNetNuke.Data;
using System.Data;
using System.Collections.Generic;
using ZalneLix.UDM_Pro.Entities;
using System.Linq;

namespace ZalneLix.UDM_Pro.Components
{
    public class UDMTemplateRepository : EntityRepository<UDMTemplateInfo>, IUDMTemplateRepository
    {
        /// <summary>
        /// The stored procedure names are passed unchanged to the data context, which runs them as
        /// StoredProcedure commands.
        /// </summary>
        private const string GetByNameProcedureName = "ZalneLix_UDM_Pro_Templates_GetByName";
        private const string AddProcedureName = "ZalneLix_UDM_Pro_Templates_Add";
        private const string LogTemplateChangeProcedureName = "ZalneLix_UDM_Pro_Templates_LogChange";
        private const string HistoryGetAllProcedureName = "ZalneLix_UDM_Pro_TemplatesHistory_GetAll";

        /// <summary>
        /// Returns null when no row matches; SingleOrDefault throws if the procedure returns more
        /// than one row.
        /// </summary>
        public UDMTemplateInfo GetByName(string TemplateName)
        {
            UDMTemplateInfo rtnTemplate = null;

            using (IDataContext ctx = DataContext.Instance())
            {
                rtnTemplate = ctx.ExecuteQuery<UDMTemplateInfo>(System.Data.CommandType.StoredProcedure, GetByNameProcedureName, TemplateName).SingleOrDefault();
            }

            return rtnTemplate;

        }

        /// <summary>
        /// Returns the scalar that the add procedure yields, read as an int template ID.
        /// </summary>
        public int Add(string TemplateName)
        {
            int TemplateId;

            using (IDataContext ctx = DataContext.Instance())
            {
                TemplateId = ctx.ExecuteScalar<int>(System.Data.CommandType.StoredProcedure, AddProcedureName, TemplateName);
            }

            return TemplateId;

        }

        /// <summary>
        /// ListTemplate.SaveTemplate calls this after each write, passing the version number that
        /// was just saved.
        /// </summary>
        public void LogTemplateChange(string TemplateName, int UserId, int Version)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(System.Data.CommandType.StoredProcedure, LogTemplateChangeProcedureName, TemplateName, UserId, Version);
            }
        }


        /// <summary>
        /// ToList gives an empty list, not null, when the template has no history rows.
        /// </summary>
        public List<UDMTemplateHistoryInfo> HistoryGetAll(string TemplateName)
        {

                List<UDMTemplateHistoryInfo> rtnHistory = null;

                using (IDataContext ctx = DataContext.Instance())
                {
                    rtnHistory = ctx.ExecuteQuery<UDMTemplateHistoryInfo>(System.Data.CommandType.StoredProcedure, HistoryGetAllProcedureName, TemplateName).ToList();
                }

                return rtnHistory;

            }

        /// <summary>
        /// Unlike the other members, runs inline SQL instead of a stored procedure and returns
        /// every filter row sorted by FilterName.
        /// </summary>
        public List<FilterInfo> FormFiltersGetAll()
        {

            List<FilterInfo> rtnFilters = null;

            using (IDataContext ctx = DataContext.Instance())
            {
                rtnFilters = ctx.ExecuteQuery<FilterInfo>(System.Data.CommandType.Text, "select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_FM_Filters order by FilterName").ToList();
            }

            return rtnFilters;

        }


    }
}
