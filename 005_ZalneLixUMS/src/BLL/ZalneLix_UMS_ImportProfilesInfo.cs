/*
 * Data holder for one profile property definition copied into an import's staging data. Its
 * properties mirror a portal profile definition plus the ImportId and ImportProfileId that tie it
 * to the import, and the CBO mapper fills them by column name.
 */
using System;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// A profile property definition of an import (table ZalneLix_UMS_ImportProfiles).
    /// </summary>
    public class ZalneLix_UMS_ImportProfilesInfo
    {
        public int ImportProfileId { get; set; }
        public int PropertyDefinitionID { get; set; }
        public int ModuleDefID { get; set; }
        public bool Deleted { get; set; }
        public int DataType { get; set; }
        public string DefaultValue { get; set; }
        public string PropertyCategory { get; set; }
        public string PropertyName { get; set; }
        public int Length { get; set; }
        public bool Required { get; set; }
        public string ValidationExpression { get; set; }
        public int ViewOrder { get; set; }
        public bool Visible { get; set; }
        public int ImportId { get; set; }
        public string Visibility { get; set; }
    }
}
