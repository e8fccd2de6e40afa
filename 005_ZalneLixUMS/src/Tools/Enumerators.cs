namespace ZalneLix.UMS.Tools
{
    /// <summary>
    /// ExportFieldType
    /// defines the types of fields that can be
    /// exported. 
    /// Possible values are:
    /// User
    /// Profile
    /// Role
    /// UserRole
    /// CustomTable
    /// </summary>
    public enum ExportFieldType
    {
        /// <summary>
        /// User
        /// </summary>
        User,
        /// <summary>
        /// Profile
        /// </summary>
        Profile,
        /// <summary>
        /// Role
        /// </summary>
        Role,
        /// <summary>
        /// UserRole
        /// </summary>
        UserRole,
        /// <summary>
        /// CustomTable
        /// </summary>
        CustomTable
    }

    /// <summary>
    /// Features
    /// Possible values are:
    /// PerDomain
    /// PerHost
    /// </summary>
    public enum Features : byte
    {
        /// <summary>
        /// PerDomain
        /// </summary>
        PerDomain = 1,
        /// <summary>
        /// PerHost
        /// </summary>
        PerHost = 2
    }
}


namespace ZalneLix.UMS.Tools.Actions
{
  /// <summary>
  /// Contract for a query action that runs on the rows a query returns.
  /// </summary>
  public interface IQMAAction
  {
    /// <summary>
    /// Processes the rows of the given table for the query action described by aqInfo and returns a
    /// string result.
    /// </summary>
    string DoAction(System.Data.DataTable dataToProcessInAction, ZalneLix.UMS.BLL.QueryActionInfo aqInfo);
  }

  interface IQMAActionEditor
  {
    string GetActionParams();
    void InitializeEditor(int ActionQueryId, bool readFromConfig);
    bool Visible { get; set; }
  }

}


namespace ZalneLix.UMS.Tools.ImportExport
{
    /// <summary>
    /// ImportExportFormat
    /// defines the type of export file to create
    /// Possible values are:
    /// Xml
    /// CSV
    /// Excel
    /// </summary>
    public enum ImportExportFormat
    {
        /// <summary>
        /// Xml
        /// </summary>
        Xml = 1,
        /// <summary>
        /// CSV
        /// </summary>
        CSV = 2,
        /// <summary>
        /// Excel
        /// </summary>
        Excel = 3,
        /// <summary>
        /// Sigma
        /// </summary>
        Sigma = 4,
    }
}
