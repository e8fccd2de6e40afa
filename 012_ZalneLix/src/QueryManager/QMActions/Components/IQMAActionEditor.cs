/*
 * Contract for action editors: load an action query's saved parameters, then serialise the edited
 * ones.
 */
namespace ZalneLix.QueryManager.QMActions.Components
{
    public partial interface IQMAActionEditor
    {
        #region Interface methods

        void InitializeEditor(int ActionQueryId, bool readFromConfig);

        string GetActionParams();
        #endregion
    }
}
