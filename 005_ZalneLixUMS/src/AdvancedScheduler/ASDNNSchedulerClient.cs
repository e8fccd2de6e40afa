using System;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Exceptions;
using System.Collections;
using System.Reflection;

namespace ZalneLix.UMS.AdvancedScheduler
{
    /// <summary>
    /// Runs Advanced Scheduler events as part of the DNN schedule, so that the progress indicator is visible while they run.
    /// </summary>
    public class ASDNNSchedulerClient : SchedulerClient
    {

        public ASDNNSchedulerClient(ScheduleHistoryItem objScheduleHistoryItem)
        {
            ScheduleHistoryItem = objScheduleHistoryItem;
        }

        /// <summary>
        /// Any exception from loading, running or updating an item stops the loop, so later due
        /// items wait for the next pass.
        /// </summary>
        public void CallHelperModule()
        {
            ASConfigController config = new ASConfigController();
            
            ASControl ctl = new ASControl();
            //List of schedule events from AS side. This will be executed from DNN scheduler
            ArrayList asScheduleTask = ctl.GetAll();
            foreach (ASInfo scheduleAS in asScheduleTask)
            {
                if (scheduleAS.Enabled && scheduleAS.NextStart != Null.NullDate && scheduleAS.NextStart <= DateTime.Now)
                {
                    // Only enabled items with a real next start that is due are run; Null.NullDate
                    // marks an item with no pending run.
                    Assembly objAss = Assembly.Load(scheduleAS.ObjectAssemblyName);
                    // A class path missing from the assembly gives null, and the item is skipped
                    // without its next start changing, so it stays due on every pass.
                    Type objType = objAss.GetType(scheduleAS.ObjectClassPath);
                    if (objType != null)
                    {
                        //create object and run its job
                        object objInstance = Activator.CreateInstance(objType);
                        ((ASSchedulerClientInterface)objInstance).DoWork(scheduleAS.ObjectParams);
                         
                        //configure next action
                        config.SetFromConfigString(scheduleAS.StartingParams);
                        // The item is re-read by id before updating, so the write starts from the
                        // stored row rather than the copy from the start of the loop.
                        ASInfo updItem = ctl.GetItem(scheduleAS.ScheduleId);
                        // Kind "O" items are disabled and cleared after one run; any other kind
                        // gets a next start computed from the current time.
                        if (config.ScheduleKind == "O")
                        {
                            updItem.NextStart = Null.NullDate;
                            updItem.Enabled = false;
                        }
                        else
                        {
                            updItem.NextStart = config.GetNextStart(DateTime.Now);
                        }
                        ctl.Update(updItem);
                    }
                }
            }
        }

        /// <summary>
        /// A failure is logged and reported through Errored, and the run is marked unsuccessful.
        /// </summary>
        public override void DoWork()
        {
            try
            {
                //notification that the event is progressing
                Progressing();

                string strmessage = "Performing AdvancedScheduler actions";
                

                ScheduleHistoryItem.AddLogNote(strmessage);

                //Advanced scheduler. Calling helper module
                CallHelperModule();

                //Indicate the AS services has been successful
                strmessage = "AdvancedScheduler actions have been completed successfully";
                

                ScheduleHistoryItem.AddLogNote(strmessage);
                // Set only after every due item has been processed without an exception.
                ScheduleHistoryItem.Succeeded = true;


            }

            catch (Exception exc)
            {
                ScheduleHistoryItem.Succeeded = false;

                Exceptions.LogException(exc);

                ScheduleHistoryItem.AddLogNote("AdvancedScheduler actions failed.");
                // notification that we have errored
                Errored(ref exc);
            }
        }
    }
}
