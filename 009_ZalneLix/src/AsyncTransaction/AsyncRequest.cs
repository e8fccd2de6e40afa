/*
 * Runs one asynchronous import: takes the import logic object from the result's AsyncState, writes
 * the import message to the response, and calls Complete in a finally block so the callback still
 * fires when the import throws.
 */
namespace AsyncTransaction
{
    public class AsyncRequest
    {
        private AsyncRequestResult result;

        public AsyncRequest(AsyncRequestResult ar)
        {
            result = ar;
        }

        public AsyncRequestResult Result
        {
            get { return result; }
        }

        public void Process()
        {

            try
            {

                ZalneLix.ExtSrcMembershipImportLogic.ImportLogic logic = Result.AsyncState as ZalneLix.ExtSrcMembershipImportLogic.ImportLogic;

                string msg = Result.ImportUsers(logic);

                Result.Context.Response.Write(msg);
            }
            finally
            {
                Result.Complete();
            }
        }
    }
}
