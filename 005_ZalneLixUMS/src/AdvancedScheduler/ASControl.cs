/*
 * Stores and reads the advanced scheduler's jobs. Each method makes one call on the DataProvider
 * singleton, and the read methods turn the returned reader into ASInfo objects through the
 * DotNetNuke CBO mapper, which fills properties by matching column names.
 */
using System;
using System.Collections;
using DotNetNuke.Common.Utilities;
using ZalneLix.UMS.DAL;

namespace ZalneLix.UMS.AdvancedScheduler
{
    /// <summary>
    /// The advanced scheduler's jobs (table ZalneLix_UMS_AS_Schedules).
    /// </summary>
    public class ASControl
    {
        /// <summary>
        /// Returns the new job's id by converting the provider's result; ScheduleId on the passed
        /// object is neither read nor set here.
        /// </summary>
        public int Add(ASInfo schedule)
        {
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_AS_SchedulesAdd(schedule.StartingParams, schedule.NextStart, schedule.Enabled, schedule.ObjectParams, schedule.ObjectClassPath, schedule.ObjectAssemblyName, schedule.TaskId));
        }

        /// <summary>
        /// Every stored column is overwritten with the object's values, so load the job with
        /// GetItem first and change only what is needed.
        /// </summary>
        public void Update(ASInfo schedule)
        {
            DataProvider.Instance().ZalneLix_UMS_AS_SchedulesUpdate(schedule.ScheduleId, schedule.StartingParams, schedule.NextStart, schedule.Enabled, schedule.ObjectParams, schedule.ObjectClassPath, schedule.ObjectAssemblyName, schedule.TaskId);
        }

        public void Delete(int scheduleId)
        {
            DataProvider.Instance().ZalneLix_UMS_AS_SchedulesDelete(scheduleId);
        }

        public ASInfo GetItem(int scheduleId)
        {
            return (ASInfo)CBO.FillObject(DataProvider.Instance().ZalneLix_UMS_AS_SchedulesGet(scheduleId), typeof(ASInfo));
        }

        public ArrayList GetAll()
        {
            return CBO.FillCollection(DataProvider.Instance().ZalneLix_UMS_AS_SchedulesGetAll(), typeof(ASInfo));
        }

        /// <summary>
        /// The job of the object's parameters and class path; null when none.
        /// </summary>
        public ASInfo GetItemByObject(string objectParam, string objectClassPath)
        {
            return (ASInfo)CBO.FillObject(DataProvider.Instance().ZalneLix_UMS_AS_SchedulesGetByObject(objectParam, objectClassPath), typeof(ASInfo));
        }
    }
}
