/*
 * Implements IAsyncResult for an asynchronous ASP.NET request and also carries out the user import
 * itself. The constructor stores the HttpContext, the completion callback and the opaque state.
 * ImportUsers reads rows from the import source, creates users and returns a message for the
 * response. Complete then sets the completed flag, signals any wait handle already created and
 * invokes the callback. The wait handle is built lazily under the same lock Complete takes, so a
 * handle requested after completion starts out signalled.
 */
using System;
using System.Threading;
using System.Web;

namespace AsyncTransaction
{
    public class AsyncRequestResult : IAsyncResult
    {
        // ref to context object
        private HttpContext context = null;

        // ref to callback delegate, will be called upon completion
        private AsyncCallback callback = null;

        // opaque data
        private Object data = null;

        // thread signaling
        private ManualResetEvent completeEvent = null;
        /// <summary>
        /// Guards creation of completeEvent against Complete checking it, so the handle is either
        /// created already signalled or is set by Complete.
        /// </summary>
        private Object objLock = new Object();

        // complete flag
        private bool isComplete = false;

        /// <summary>
        /// No wait handle is made here; AsyncWaitHandle creates one only if someone asks for it.
        /// </summary>
        public AsyncRequestResult(HttpContext ctx, AsyncCallback cb, Object d)
        {
            this.context = ctx;
            this.callback = cb;
            this.data = d;
        }

        public HttpContext Context
        {
            get { return context; }
        }

        public void Complete()
        {
            // Set before taking the lock, so a handle that AsyncWaitHandle creates after this
            // point starts signalled.
            isComplete = true;

            lock (objLock)
            {
                // set the wait handle if requested
                if (completeEvent != null)
                {
                    completeEvent.Set();
                }
            }

            if (callback != null)
            {
                // Invoked on the thread that called Complete, after the flag and any handle are
                // already set.
                callback(this);
            }
        }

        public void CleanUp()
        {
        }

        /// <summary>
        /// Parses the logic's DatabaseSourceType string into the enum and gets a connection and
        /// reader from the logic. It then calls CreateUser for each row with the logic's
        /// random-password setting and counts the rows for which it returns a positive value. An
        /// exception is logged to file and turned into the returned error text rather than thrown.
        /// </summary>
        public string ImportUsers(ZalneLix.ExtSrcMembershipImportLogic.ImportLogic logic)
        {
            string msg = "";
            try
            {
                // Enum.Parse throws for a name that is not a DatabaseSource member; the catch
                // below turns that into the error message.
                ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.DatabaseSource dbType = (ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.DatabaseSource)Enum.Parse( typeof(ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.DatabaseSource) , logic.DatabaseSourceType);
            
                int counter = 0;                               

                using (System.Data.IDbConnection cDB = logic.GetConnection(dbType))
                {
                    System.Data.IDataReader reader = logic.GetReader(cDB);

                    try
                    {
                        while (reader.Read())
                        {                           
                                // A row counts only when CreateUser returns more than zero; e.g.,
                                // three rows returning 5, 0 and 7 give a counter of 2.
                                if (logic.CreateUser(reader, logic.IsRandomPassword) > 0) counter++;                             
                        }
                        reader.Close();
                    }
                    finally
                    {
                        // Closes the reader again only if the loop threw before the Close above
                        // ran.
                        if (reader != null && !reader.IsClosed) reader.Close();
                        if (cDB.State != System.Data.ConnectionState.Closed) cDB.Close();
                    }
                   
                }

                // The session value is a format string whose {0} receives the count, e.g.
                // "Imported {0} users" with counter 2 gives "Imported 2 users"; if the key is
                // absent the message stays empty.
                if (Context.Session["ImportOK"] != null)
                {
                    msg = Context.Session["ImportOK"].ToString();                       
                    msg = String.Format(msg, counter);                    
                }
            }
            catch (Exception exc)
            {
                logic.WriteStringWithDateToFile("Error -> " + exc.Message + " ->" + exc.StackTrace);
                // Message and stack trace are separated by a line-break tag because the text is
                // written straight into the HTML response.
                msg = "Error during import! -> " + exc.Message +"<BR>"+ exc.StackTrace;

            }



            return msg;
        }
      

        //
        // IAsyncResult Implementation
        //
        public Object AsyncState
        {
            get { return data; }
        }

        public Boolean CompletedSynchronously
        {
            // Reported as false because completion is signalled later through Complete, not during
            // the begin call.
            get { return false; }
        }

        /// <summary>
        /// The handle is made on first request; one made after completion starts signalled, since
        /// Complete has already run.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (objLock)
                {
                    if (completeEvent == null)
                        completeEvent = new ManualResetEvent(isComplete);
                    return completeEvent;
                }
            }
        }

        public Boolean IsCompleted
        {
            get
            {
                // Read without the lock; it only ever moves from false to true, in Complete.
                return isComplete;
            }
        }
    }

}
