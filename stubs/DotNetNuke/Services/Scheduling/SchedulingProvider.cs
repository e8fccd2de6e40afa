// Stand-in for DNN's scheduling provider: the scheduled tasks of the Schedule table. The host runs a task once
// with run-task, as the scheduler would run it.
using System.Collections;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Services.Scheduling
{
    public class ScheduleItem
    {
        public ScheduleItem()
        {
            ScheduleID = -1;
            TimeLapseMeasurement = RetryTimeLapseMeasurement = "s";
            AttachToEvent = FriendlyName = Servers = string.Empty;
        }

        public int ScheduleID { get; set; }
        public string TypeFullName { get; set; }
        public int TimeLapse { get; set; }
        public string TimeLapseMeasurement { get; set; }
        public int RetryTimeLapse { get; set; }
        public string RetryTimeLapseMeasurement { get; set; }
        public int RetainHistoryNum { get; set; }
        public string AttachToEvent { get; set; }
        public bool Enabled { get; set; }
        public string FriendlyName { get; set; }
        public string Servers { get; set; }

        /// <summary>The task's setting (ScheduleItemSettings table), or null.</summary>
        public string GetSetting(string key)
        {
            System.Data.DataTable setting = HostData.Query("SELECT SettingValue FROM {databaseOwner}{objectQualifier}ScheduleItemSettings WHERE ScheduleID = @p0 AND SettingName = @p1", ScheduleID, key);
            return setting.Rows.Count == 0 ? null : setting.Rows[0][0] as string;
        }
    }

    public class SchedulingProvider
    {
        private static readonly SchedulingProvider _instance = new SchedulingProvider();

        public static SchedulingProvider Instance()
        {
            return _instance;
        }

        /// <summary>The task of the type (as written in its TypeFullName), or null.</summary>
        public ScheduleItem GetSchedule(string typeFullName, string server)
        {
            // In this stub the server argument is ignored, and the first row with that
            // TypeFullName is returned; DNN also matches the task against the server.
            ArrayList items = CBO.FillCollection(HostData.Query("SELECT s.* FROM {databaseOwner}{objectQualifier}Schedule s WHERE s.TypeFullName = @p0", typeFullName).CreateDataReader(), typeof(ScheduleItem));
            return items.Count == 0 ? null : (ScheduleItem)items[0];
        }

        public int AddSchedule(ScheduleItem scheduleItem)
        {
            HostData.Execute("INSERT INTO {databaseOwner}{objectQualifier}Schedule (TypeFullName, TimeLapse, TimeLapseMeasurement, RetryTimeLapse, RetryTimeLapseMeasurement, " +
                "RetainHistoryNum, AttachToEvent, Enabled, FriendlyName, Servers) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                scheduleItem.TypeFullName, scheduleItem.TimeLapse, scheduleItem.TimeLapseMeasurement, scheduleItem.RetryTimeLapse, scheduleItem.RetryTimeLapseMeasurement,
                scheduleItem.RetainHistoryNum, scheduleItem.AttachToEvent, scheduleItem.Enabled, scheduleItem.FriendlyName, scheduleItem.Servers);
            return GetSchedule(scheduleItem.TypeFullName, null).ScheduleID;
        }

        /// <summary>Every task of the Schedule table.</summary>
        public ArrayList GetSchedule()
        {
            return CBO.FillCollection(HostData.Query("SELECT s.* FROM {databaseOwner}{objectQualifier}Schedule s ORDER BY s.ScheduleID").CreateDataReader(), typeof(ScheduleItem));
        }

        /// <summary>Sets the task's setting (ScheduleItemSettings table), replacing its value.</summary>
        public void AddScheduleItemSetting(int ScheduleID, string Name, string Value)
        {
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}ScheduleItemSettings WHERE ScheduleID = @p0 AND SettingName = @p1", ScheduleID, Name);
            HostData.Execute("INSERT INTO {databaseOwner}{objectQualifier}ScheduleItemSettings (ScheduleID, SettingName, SettingValue) VALUES (@p0, @p1, @p2)", ScheduleID, Name, Value);
        }
    }
}
