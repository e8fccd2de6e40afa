/*
 * Maps each ImportExportFormat value to a lowercase file extension, csv, xlsx or xml, and returns
 * an empty string for any other value.
 */
namespace ZalneLix.UMS.Tools.ImportExport
{
	public abstract class FormatConverter
	{
		#region Public Static Methods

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

		#endregion
	}

}
