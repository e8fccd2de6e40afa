// Stand-in for DNN's exception log: an exception is written to the trace (the host's console).
using System;
using System.Diagnostics;

namespace DotNetNuke.Services.Log.EventLog
{
    public class ExceptionLogController
    {
        public enum ExceptionLogType
        {
            GENERAL_EXCEPTION,
            MODULE_LOAD_EXCEPTION,
            PAGE_LOAD_EXCEPTION,
            SCHEDULER_EXCEPTION,
            SECURITY_EXCEPTION
        }

        public void AddLog(Exception objException)
        {
            AddLog(objException, ExceptionLogType.GENERAL_EXCEPTION);
        }

        public void AddLog(Exception objException, ExceptionLogType logType)
        {
            Trace.TraceError(logType + ": " + objException);
        }
    }
}
