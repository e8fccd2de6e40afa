/*
 * Runs a membership import as an ASP.NET asynchronous handler. BeginProcessRequest copies the
 * request values into an ImportLogic, turning the hex-encoded SQL text back into a string and
 * reading the duplicate-handling option. It then wraps the ImportLogic, the context and the
 * callback in an AsyncRequestResult and starts a dedicated thread that runs AsyncRequest.Process.
 * The result object it returns is what the runtime later passes to EndProcessRequest, which cleans
 * it up.
 */
using System;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Diagnostics;

using ZalneLix.ExtSrcMembershipImportLogic;
using AsyncTransaction;

namespace AsyncTransaction
{
    /// <summary>
    /// IRequiresSessionState gives the handler read and write access to session state during the
    /// request.
    /// </summary>
    public class AsyncTaskHandler : IHttpAsyncHandler, IRequiresSessionState
    {
        #region IHttpHandler Members
        //IHttpHandler Members
        public void ProcessRequest(HttpContext context)
        {

        }


        public bool IsReusable
        {
            // True lets ASP.NET reuse this instance across requests. All per-request data lives in
            // locals and in the returned result, not on the handler.
            get { return true; }
        }

        #endregion

        #region IHttpAsyncHandler Members

        public IAsyncResult BeginProcessRequest(HttpContext context,
                                                AsyncCallback cb,
                                                Object extraData)
        {
            ImportLogic impLogic = new ImportLogic(context.Request["path"]);

            impLogic.FirstName = context.Request["fn"];
            impLogic.LastName = context.Request["ln"];
            impLogic.UserName = context.Request["un"];
            impLogic.Password = context.Request["pass"];
            impLogic.Email = context.Request["email"];
            impLogic.WebSite = context.Request["web"];
            impLogic.Im = context.Request["im"];
            impLogic.Street = context.Request["street"];
            impLogic.Unit = context.Request["unit"];
            impLogic.City = context.Request["city"];
            impLogic.Country = context.Request["country"];
            impLogic.Region = context.Request["reg"];
            impLogic.Zip = context.Request["zip"];
            impLogic.Phone = context.Request["phone"];
            impLogic.Cell = context.Request["cell"];
            impLogic.Fax = context.Request["fax"];
            impLogic.Locale = context.Request["loc"];
            impLogic.TimeZone = context.Request["time"];
            impLogic.ConnectionString = context.Request["cs"];
            impLogic.SqlCommand = context.Request["sql"];
            // The sql value arrives as pairs of hex digits and is turned back into text here. If
            // the value is missing, HexStringToByteArray fails when it reads Length.
            impLogic.SqlCommand = StringHExToString(impLogic.SqlCommand);
            impLogic.DatabaseSourceType = context.Request["dbType"];
            // These Parse calls throw when pid, ntf, rndpass or auth is absent or malformed.
            // Boolean.Parse accepts True or False in any letter case.
            impLogic.PortalId = Int32.Parse(context.Request["pid"]);
            impLogic.SendUserNotification = Boolean.Parse(context.Request["ntf"]);
            impLogic.IsRandomPassword = Boolean.Parse(context.Request["rndpass"]);
            impLogic.AdditionalRolesXML = context.Request["roles"];
            impLogic.PasswordSufix = context.Request["psfx"];
            impLogic.AuthorizedOnOff = Boolean.Parse(context.Request["auth"]);
            string dpl = context.Request["dpl"];
            // dpl holds a mode and an optional username suffix, separated by ';'. For example,
            // "3;_old" selects ImportWithSuffix with the suffix "_old". A mode other than 1, 2 or
            // 3 leaves DuplicatesType unchanged.
            string[] aDpl = dpl.Split(";".ToCharArray());
            switch(aDpl[0])
            {
                case "1":
                    impLogic.DuplicatesType = ImportLogic.DuplicatesImportType.DoNotImport;
                    break;
                case "2":
                    impLogic.DuplicatesType = ImportLogic.DuplicatesImportType.ExportToFile;
                    break;
                case "3":
                    impLogic.DuplicatesType = ImportLogic.DuplicatesImportType.ImportWithSuffix;
                    break;
            }
            if (aDpl.Length == 2)
            {
                impLogic.UsernameSufix = aDpl[1];
            }
            


            //Create the custom async result
            AsyncTransaction.AsyncRequestResult async = new AsyncRequestResult(context, cb, impLogic);
            // The thread runs Process on the AsyncRequest that holds the result.
            // BeginProcessRequest returns without waiting for it.
            AsyncTransaction.AsyncRequest request = new AsyncRequest(async);

            //Create a delegate 
            Thread workerThread = new Thread(new ThreadStart(request.Process));

            //Start the thread running the callback delegate
            workerThread.Start();

       

            return async;
        }

        public void EndProcessRequest(IAsyncResult result)
        {
            // Cleanup applies only to results this handler created. Any other IAsyncResult is
            // ignored.
            if (result is AsyncRequestResult)
            {
                AsyncRequestResult requestResult = (AsyncRequestResult)result;
        
                //Cleanup any resources
                requestResult.CleanUp();
            }
         
        }

        #endregion
        //////////////////////////////////////////////////////
        /// Utility functions
        private string StringHExToString(string sInput)
        {
            string sOut = "";
            // For example, "4142" gives bytes 65 and 66, which become "AB". Each byte is cast
            // straight to a char, so each byte yields one char with a code from 0 to 255.
            byte[] byteVals = HexStringToByteArray(sInput);
            for (int i = 0; i < byteVals.Length; i++)
            {
                sOut += (char)byteVals[i];
            }
            return sOut;
        }
        //////////////////////////////////////////////////////
        /// Utility functions
        private byte[] HexStringToByteArray(string hexString)
        {
            // Every byte needs two hex digits, so an odd length is rejected. A pair that is not
            // hex makes Convert.ToByte throw a FormatException.
            if (hexString.Length % 2 != 0)
                throw new ArgumentException();

            byte[] retval = new byte[hexString.Length / 2];
            for (int i = 0; i < retval.Length; i++)
            {
                retval[i] = Convert.ToByte(
                  hexString.Substring(i * 2, 2), 16);
            }
            return retval;
        }
    }
}
