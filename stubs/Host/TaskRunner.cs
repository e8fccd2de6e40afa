using System;
using DotNetNuke.Services.Scheduling;

namespace ZalneLix.Host
{
    /// <summary>
    /// run-task: runs one scheduled task once as DNN's scheduler does: the task's Schedule row (added when missing),
    /// a history item handed to the task's constructor, DoWork, then the history row with its notes.
    /// </summary>
    public class TaskRunner
    {
        public static bool Run(string typeName)
        {
            Type type = FindType(typeName);
            string typeFullName = type.FullName + ", " + type.Assembly.GetName().Name;
            ScheduleHistoryItem item = new ScheduleHistoryItem();
            item.TypeFullName = typeFullName;
            item.ScheduleID = ScheduleId(typeFullName);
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
            Console.WriteLine(typeFullName + (item.Succeeded ? ": succeeded" : ": failed"));
            Console.WriteLine(item.LogNotes);
            return item.Succeeded;
        }

        private static int ScheduleId(string typeFullName)
        {
            // The task's row, however its type name is spaced ("T,A" or "T, A").
            object id = Installer.Scalar("SELECT ScheduleID FROM {databaseOwner}{objectQualifier}Schedule WHERE REPLACE(TypeFullName, ' ', '') = @p0", typeFullName.Replace(" ", ""));
            return id == null ? Installer.Execute("INSERT INTO {databaseOwner}{objectQualifier}Schedule (TypeFullName) VALUES (@p0)", typeFullName) : Convert.ToInt32(id);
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
