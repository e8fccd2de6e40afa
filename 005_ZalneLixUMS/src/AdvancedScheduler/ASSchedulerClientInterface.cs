/*
 * Declares a one-method contract that receives its work parameters as a single string.
 */
using DotNetNuke.Common;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.AdvancedScheduler
{
    public interface ASSchedulerClientInterface
    {
        void DoWork(string parameters);
    }
}
