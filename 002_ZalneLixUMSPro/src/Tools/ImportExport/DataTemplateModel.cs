namespace ZalneLix.UMS_Pro.Tools.ImportExport
{
    /// <summary>
    /// A data template of the SQL/AD import request (SqlAdRequest.DataTemplateList); nothing in the part reads its
    /// members.
    /// </summary>
    public class DataTemplateModel
    {
    }
}
