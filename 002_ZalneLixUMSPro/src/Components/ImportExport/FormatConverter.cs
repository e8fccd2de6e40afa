/*
 * Maps an ImportExportFormat value to the file extension used for it, returning an empty string
 * for any value not listed.
 */
namespace ZalneLix.UMS_Pro.Components.ImportExport
{
    public abstract class FormatConverter
    {
        public static string FormatToString(ImportExportFormat format)
        {
            switch (format)
            {
                case ImportExportFormat.CSV:
                    return "csv";
                case ImportExportFormat.Excel:
                    return "xlsx";
                case ImportExportFormat.Xml:
                    return "xml";
                default:
                    return "";
            }
        }
    }
}
