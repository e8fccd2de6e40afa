/*
 * A name/value setting row that stores the value as a string, plus when it was changed and by
 * which user id.
 */
using DotNetNuke.ComponentModel.DataAnnotations;
using System;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_GlobalOptions")]
    [PrimaryKey("SettingId", AutoIncrement = true)]
    public class GlobalOptions
    {
        public int SettingId { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int ModifiedBy { get; set; }
    }

}
