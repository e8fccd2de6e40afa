/*
 * Performs one stored query action when the Advanced Scheduler calls it. The parameter string
 * names an action-query record, whose query is run, and the result rows go to the action chosen by
 * its ActionId. Every failure surfaces as an ApplicationException, so the scheduler sees the job
 * as failed: a bad id, a missing record, a failing query or a non-empty action result.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZalneLix.UMS.BLL;
using ZalneLix.UMS.Tools.Actions;

namespace ZalneLix.UMS.Tools.AdvancedScheduler
{
    public class AdvScheduledAction : ZalneLix.UMS.AdvancedScheduler.ASSchedulerClientInterface
    {
        public AdvScheduledAction()
        {
        }

        /// <summary>
        /// The method actually doing a work for schedule job
        /// </summary>
        /// <param name="parameters">ActionQueryId from ZalneLix_QM_ActionsQueries table</param>
        public void DoWork(string parameters)
        {
            int actionQueryId;
            try
            {
                // Int32.Parse throws on null, empty, non-numeric or out-of-range text such as
                // "12a" or "3000000000", and each case is rewrapped with the original as the inner
                // exception.
                actionQueryId = Int32.Parse(parameters);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Invalid ActionQueryId in parameters.", ex);
            }
            QueryActionsController qaController = new QueryActionsController();
            QueryActionInfo qaInfo = qaController.GetItem(actionQueryId);
            if (qaInfo!=null)
            {
                QueryController queryController = new QueryController();
                QueryInfo queryInfo = queryController.GetItem(qaInfo.QueryId);
                if (queryInfo==null)
                {
                    throw new ApplicationException(ToString() +
                        ": Query with QueryId found in table ZalneLix_QM_ActionsQueries doesn't exist in ZalneLix_QM_Queries table");
                }
                DataTable dataTable = new DataTable();
                try
                {
                    // The whole reader is loaded into a DataTable, so the action receives an
                    // in-memory table rather than a live reader.
                    IDataReader reader = queryController.ExecuteQuery(queryInfo.Query);
                    dataTable.Load(reader);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(ToString() +
                        ": Error runnning specified query.", ex);  

                }
                // ActionId is cast to the QueryActions enum, and the factory picks the
                // implementation for it. An empty string from DoAction means success, and any
                // other text becomes the error message.
                IQMAAction currAction = QMAActionsFactory.GetAction((ZalneLix.UMS.Tools.Consts.QueryActions)qaInfo.ActionId);
                string result = currAction.DoAction(dataTable, qaInfo);
                if (result != string.Empty)
                {
                    throw new ApplicationException(ToString()+": "+result);
                }
            }
            else
            {
                throw new ApplicationException(ToString() +
                        ": Action with ActionQueryId provided not found in database (ZalneLix_QM_ActionsQueries table)");
            }
            
            
            
        }
    }
}
