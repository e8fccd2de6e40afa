/*
 * Holds one Advanced Scheduler schedule row: what to run (assembly, class path and parameters),
 * how to reschedule it, and whether and when it next runs.
 */
using System;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.AdvancedScheduler
{
    /// <summary>
    /// The ASInfo class represents an Advanced Scheduler schedule item
    /// </summary>
    public class ASInfo
    {
        public ASInfo()
        {
            // A new item starts with the null-integer id, so any two unsaved items compare equal.
            ScheduleId = Null.NullInteger;
        }

        public int ScheduleId { get; set; }
        public string StartingParams { get; set; }
        public int TaskId { get; set; }
        public DateTime NextStart { get; set; }
        public bool Enabled { get; set; }
        public string ObjectParams { get; set; }
        public string ObjectClassPath { get; set; }
        public string ObjectAssemblyName { get; set; }

        public override bool Equals(object obj)
        {
            //Check for null.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            ASInfo objASInto = (ASInfo)obj;
            // Equality ignores every field but ScheduleId, which matches GetHashCode below, so
            // hashed collections treat items sharing an id as one.
            return ScheduleId.Equals(objASInto.ScheduleId);
        }
        public override int GetHashCode()
        {
            return ScheduleId.GetHashCode();
        }

    }

}
