/*
 * Contract for an action that processes a DataTable and returns a string.
 */
using System.Data;
using ZalneLix.QueryManager.QMActions.Business;

namespace ZalneLix.QueryManager.QMActions
{
	public interface IQMAAction
	{
		string DoAction(DataTable dataToProcessInAction, QueryManagerActionsQueriesInfo aqInfo);
	}
}
