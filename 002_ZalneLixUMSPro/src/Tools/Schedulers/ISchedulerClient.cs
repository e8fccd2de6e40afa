/*
 * Internal contract for scheduler jobs that run with a parameter string.
 */
namespace ZalneLix.UMS_Pro.Tools.Schedulers
{
    internal interface ISchedulerClient
    {
       void DoWork(string parameters);
    }
}
