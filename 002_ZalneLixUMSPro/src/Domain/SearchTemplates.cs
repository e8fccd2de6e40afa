using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Domain
{
    /// <summary>
    /// Saved-search template. Each of the three filter slots pairs a filter with its operator and
    /// its input, so the First, Second and Third fields must stay in step.
    /// </summary>
    public class TemplateSaveRequest
    {
        // This class is used a parameter for a save template search
        public string TemplateName { get; set; }
        public int SearchTemplateId { get; set; }
        #region  REVISED 10-24-20
        public List<string> TableColumns { get; set; }
        public List<string> RolesVisibleInBulkActions { get; set; }
        public List<string> RolesIncludedInBulkActions { get; set; }
        public List<string> RolesExcludedInBulkActions { get; set; }
        public List<string> RolesWithAccess { get; set; }
        public string FirstFilter { get; set; }
        public string SecondFilter { get; set; }
        public string ThirdFilter { get; set; }
        public string FirstOperator { get; set; }
        public string SecondOperator { get; set; }
        public string ThirdOperator { get; set; }
        public string FirstInput { get; set; }
        public string SecondInput { get; set; }
        public string ThirdInput { get; set; }
        public int PortalId { get; set; }
        public List<PredefinedSearch> PredefinedSearch { get; set; }
        #endregion
    }
    /// <summary>
    /// Reply shape for a chosen template. ListOfColumns holds only the template's columns.
    /// VisibleRoles holds role ids as ints, while the save request holds roles as strings.
    /// </summary>
    public class ChooseTemplateResponse
    {
        // SearchTemplate - this is a TemplateSaveRequest but with template set to be default
        // true item.
        // ListOfColumns is the Search Template Columns ONLY. This is a list of colums
        // That determines what to display in the Search Template for Users and Roles.
        public SearchTemplates SearchTemplate { get; set; }
        public List<PredefinedSearch> PredefinedSearch { get; set; }
        public List<string> ListOfColumns { get; set; }

        #region Revised 11-05-20
        public List<int> VisibleRoles { get; set; }
        #endregion
    }
}
