// Stand-in for DNN's scheduler client: a scheduled task's base class, run once by the host's run-task.
using System;

namespace DotNetNuke.Services.Scheduling
{
    public abstract class SchedulerClient
    {
        public ScheduleHistoryItem ScheduleHistoryItem { get; set; }

        public abstract void DoWork();

        /// <summary>
        /// This does nothing in this stub; DNN's SchedulerClient raises its ProcessProgressing
        /// event here.
        /// </summary>
        public void Progressing()
        {
        }

        public void Errored(ref Exception objException)
        {
            ScheduleHistoryItem.Succeeded = false;
            ScheduleHistoryItem.AddLogNote("EXCEPTION: " + objException.Message);
        }
    }

    public class ScheduleHistoryItem : ScheduleItem
    {
        private readonly System.Text.StringBuilder _logNotes = new System.Text.StringBuilder();

        public bool Succeeded { get; set; }

        public string LogNotes
        {
            get { return _logNotes.ToString(); }
        }

        public void AddLogNote(string notes)
        {
            _logNotes.Append(notes);
        }
    }
}
