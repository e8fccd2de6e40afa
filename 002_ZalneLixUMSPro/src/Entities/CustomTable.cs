namespace ZalneLix.UMS_Pro.Entities
{
    /// <summary>
    /// A table made for the module's own data (ZalneLix_UMS_Pro_ExternalTable...), a row of ExternalTablesGetAll.
    /// </summary>
    public class CustomTable
    {
        public string TableName { get; set; }
    }
}
