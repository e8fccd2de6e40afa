/*
 * Describes one exportable field: its column, inclusion flag, order and type.
 */
namespace ZalneLix.UMS.Tools
{
	public class ExportField
	{
		public int FieldId;
		public string FieldName;
		public string ColumnName;
		public bool Incluted;
		public int PortalID;
		public int OrderID;
		public ExportFieldType Type;
	}
}
