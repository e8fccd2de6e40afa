using System;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Services.Scheduling;

namespace ZalneLix.Host
{
    /// <summary>
    /// run-task: runs one scheduled task once as DNN's scheduler does: each enabled Schedule row of the task (one added
    /// when the task has none), with a history item handed to the task's constructor, DoWork, then the history row with
    /// its notes.
    /// </summary>
    public class TaskRunner
    {
        public static bool Run(string typeName)
        {
            Type type = FindType(typeName);
            string typeFullName = type.FullName + ", " + type.Assembly.GetName().Name;
            bool succeeded = true;
            foreach (int scheduleId in ScheduleIds(typeFullName))
            {
                succeeded = Run(type, typeFullName, scheduleId) && succeeded;
            }
            return succeeded;
        }

        /// <summary>Runs the task of one Schedule row (its settings are the row's) with a history item of its own.</summary>
        private static bool Run(Type type, string typeFullName, int scheduleId)
        {
            ScheduleHistoryItem item = new ScheduleHistoryItem();
            item.TypeFullName = typeFullName;
            item.ScheduleID = scheduleId;
            DateTime start = DateTime.Now;
            SchedulerClient client = (SchedulerClient)Activator.CreateInstance(type, new object[] { item });
            try
            {
                client.DoWork();
            }
            catch (Exception exc)
            {
                client.Errored(ref exc);
            }
            Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}ScheduleHistory (ScheduleID, StartDate, EndDate, Succeeded, LogNotes) VALUES (@p0, @p1, @p2, @p3, @p4)",
                item.ScheduleID, start, DateTime.Now, item.Succeeded, item.LogNotes);
            Console.WriteLine(typeFullName + " (schedule " + scheduleId + ")" + (item.Succeeded ? ": succeeded" : ": failed"));
            Console.WriteLine(item.LogNotes);
            return item.Succeeded;
        }

        /// <summary>The task's enabled rows, as DNN's scheduler runs each of them; a row is added when the type has none.</summary>
        private static List<int> ScheduleIds(string typeFullName)
        {
            // The task's rows, however their type name is spaced ("T,A" or "T, A").
            List<int> ids = new List<int>();
            DataTable rows = Installer.Query("SELECT ScheduleID, Enabled FROM {databaseOwner}{objectQualifier}Schedule WHERE REPLACE(TypeFullName, ' ', '') = @p0 ORDER BY ScheduleID",
                typeFullName.Replace(" ", ""));
            foreach (DataRow row in rows.Rows)
            {
                if (Convert.ToBoolean(row["Enabled"]))
                {
                    ids.Add(Convert.ToInt32(row["ScheduleID"]));
                }
            }
            if (rows.Rows.Count == 0)
            {
                ids.Add(Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}Schedule (TypeFullName) VALUES (@p0)", typeFullName));
            }
            return ids;
        }

        /// <summary>The task's type by its full name, with or without its assembly, among the application's assemblies.</summary>
        private static Type FindType(string typeName)
        {
            Type type = Type.GetType(typeName, false) ?? System.Web.Compilation.BuildManager.GetType(typeName, false);
            if (type == null)
            {
                throw new TypeLoadException("No scheduled task type " + typeName);
            }
            return type;
        }
    }
}
