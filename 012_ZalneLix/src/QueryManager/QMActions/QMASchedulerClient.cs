/*
 * Runs one stored pairing of a query with an action, chosen by the numeric parameter string. It
 * loads the pairing, then the query it names, and runs that query's SQL into an in-memory
 * DataTable. It then loads the action record and asks QMAActionsFactory for the matching action
 * object, which receives the table and the pairing. An action reports failure by returning a
 * non-empty string. Every failure, including a bad parameter or a missing row, becomes an
 * exception that the outer handler logs and rethrows with a trail of progress markers.
 */
using System;
using System.Data;
using DotNetNuke.Services.Exceptions;
using ZalneLix.AdvancedScheduler;
using ZalneLix.QueryManager.Business;
using ZalneLix.QueryManager.QMActions.Business;

namespace ZalneLix.QueryManager.QMActions
{
    public class QMASchedulerClient : ASSchedulerClientInterface
    {
        /// <summary>
        /// The parameter holds the pairing id as text: "42" selects ActionsQueries row 42, while
        /// "abc", null or a value outside Int32 range fails the parse.
        /// </summary>
        public void DoWork(string parameters)
        {
            // Each step appends a marker with no separator, so the rethrown message shows how far
            // the run got before it failed.
            var debuglog = ""; //- for debugging
            try
            {
                int actionQueryId;
                try
                {
                    debuglog += "QMASchedulerClient.DoWork Before Int32.Parse(parameters)"; //- for debugging
                    actionQueryId = Int32.Parse(parameters);
                    debuglog += "QMASchedulerClient.DoWork After Int32.Parse(parameters)"; //- for debugging
                }
                catch (Exception ex)
                {
                    // The parse error is kept as the inner exception, but the outer handler copies
                    // only this message into the exception it rethrows.
                    throw new ApplicationException("Invalid ActionQueryId in parameters.", ex);
                }

                QueryManagerActionsQueriesController aqController = new QueryManagerActionsQueriesController();
                debuglog += "QMASchedulerClient.DoWork Before GetItem"; //- for debugging
                // Null means no pairing has this id; that case is reported by the final else
                // branch.
                QueryManagerActionsQueriesInfo aqInfo = aqController.GetItem(actionQueryId);
                debuglog += "QMASchedulerClient.DoWork After GetItem"; //- for debugging
                debuglog = debuglog + "Name: " + (aqInfo != null ? aqInfo.Name : String.Empty);
                if (aqInfo != null)
                {
                    debuglog += "QMASchedulerClient.DoWork aqInfo not null"; //- for debugging

                    debuglog += "QMASchedulerClient.DoWork Before GetItem Query"; //- for debugging
                    QueryManagerController queriesController = new QueryManagerController();
                    QueryManagerInfo queryInfo = queriesController.GetItem(aqInfo.QueryId);

                    debuglog += "QMASchedulerClient.DoWork After GetItem Query"; //- for debugging

                    if (queryInfo == null)
                    {
                        throw new ApplicationException(this.ToString() + ": Query with QueryId found in table ZalneLix_QM_ActionsQueries doesn't exist in ZalneLix_QM_Queries table");
                    }
                    else
                    {
                        IDataReader queryDR;
                        DataTable queryDT = new DataTable();
                        try
                        {
                            debuglog += "QMASchedulerClient.DoWork Before ExecuteQuery"; //- for debugging
                            queryDR = queriesController.ExecuteQuery(queryInfo.Query);
                            // Load reads the whole result set before the action is looked up, so
                            // the query runs even when the action row turns out to be missing.
                            queryDT.Load(queryDR);
                            debuglog += "QMASchedulerClient.DoWork After ExecuteQuery"; //- for debugging
                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException(this.ToString() + ": Error running specified query.", ex);
                        }

                        debuglog += "QMASchedulerClient.DoWork Before GetItem Action"; //- for debugging
                        QueryManagerActionsController actionsController = new QueryManagerActionsController();
                        QueryManagerActionsInfo actionInfo = actionsController.GetItem(aqInfo.ActionId);

                        debuglog += "QMASchedulerClient.DoWork After GetItem Action"; //- for debugging

                        if (actionInfo != null)
                        {
                            debuglog += "QMASchedulerClient.DoWork Before GetAction by Symbol"; //- for debugging
                            // A symbol the factory does not know throws from GetAction and reaches
                            // the outer handler like any other failure.
                            IQMAAction action = QMAActionsFactory.GetAction(actionInfo.Symbol);
                            debuglog += "QMASchedulerClient.DoWork After GetAction by Symbol"; //- for debugging

                            // The action gets every row of the result plus the pairing record; an
                            // empty return value means success.
                            string result = action.DoAction(queryDT, aqInfo);

                            debuglog += "QMASchedulerClient.DoWork After action.DoAction"; //- for debugging


                            // A null result also counts as failure, because null is not equal to
                            // String.Empty; the message is then ": " followed by the result.
                            if (result != String.Empty)
                            {
                                debuglog += "QMASchedulerClient.DoWork Inside if (result != String.Empty)"; //- for debugging
                                debuglog = debuglog + "QMASchedulerClient.DoWork Assigned(this): " + (this != null ? "yes" : "no"); //- for debugging
                                debuglog = debuglog + "QMASchedulerClient.DoWork before throw: : " + result; //- for debugging
                                throw new ApplicationException(": " + result);
                            }
                            else
                            {
                                debuglog += "QMASchedulerClient.DoWork After GetAction by Symbol"; //- for debugging
                            }
                        }
                        else
                        {
                            throw new ApplicationException(this.ToString() + ": Action with ActionId provided not found in database (ZalneLix_QM_Actions table)");
                        }
                    }
                }
                else
                {
                    throw new ApplicationException(this.ToString() + ": Action with ActionQueryId provided not found in database (ZalneLix_QM_ActionsQueries table)");
                }
            }
            catch (Exception ex)
            {
                // The caught exception is logged first. The exception thrown next carries only its
                // message plus the marker trail, so callers see a plain Exception for every
                // failure path.
                Exceptions.LogException(ex);
                throw new Exception(ex.Message + "debugLOG: " + debuglog); //- for debugging
            }
        }
    }
}
