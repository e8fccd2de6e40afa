namespace ZalneLix.UMS_Pro.Tools
{
    /// <summary>
    /// A column of an export template: its source, its name there, whether it
    /// is exported and where.
    /// </summary>
    public class ExportField
    {
        public string FieldName { get; set; }
        public ExportFieldType Type { get; set; }
        public bool Included { get; set; }
        public int OrderID { get; set; }
    }
}
