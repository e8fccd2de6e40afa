/*
 * Moves schedule entries between ASInfo objects and the data provider's ZalneLix_AS_Schedules
 * calls. Writes pass each ASInfo property as a separate argument. Reads turn the returned data
 * reader into ASInfo objects with CBO, which matches columns to properties by name. Every read
 * closes and disposes its reader in a finally block, so the reader is released even when filling
 * the object throws.
 */
using System;
using System.Data;
using System.Collections;

using DotNetNuke;
using DotNetNuke.Common.Utilities;

using ZalneLix.QueryManager.Data;


namespace ZalneLix.AdvancedScheduler
{
	public class ASControl
	{
		public int Add(ASInfo ZalneLix_AS_Schedules)
		{
			// The provider's result is taken as the new entry's id and converted to int.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_AS_SchedulesAdd(ZalneLix_AS_Schedules.StartingParams, ZalneLix_AS_Schedules.NextStart, ZalneLix_AS_Schedules.Enabled, ZalneLix_AS_Schedules.ObjectParams, ZalneLix_AS_Schedules.ObjectClassPath, ZalneLix_AS_Schedules.ObjectAssemblyName, ZalneLix_AS_Schedules.ErrorMessage));
		}

		public void Update(ASInfo zalneLix_AS_Schedules)
		{
			DataProvider.Instance().ZalneLix_AS_SchedulesUpdate(zalneLix_AS_Schedules.ScheduleId, zalneLix_AS_Schedules.StartingParams, zalneLix_AS_Schedules.NextStart, zalneLix_AS_Schedules.Enabled, zalneLix_AS_Schedules.ObjectParams, zalneLix_AS_Schedules.ObjectClassPath, zalneLix_AS_Schedules.ObjectAssemblyName, zalneLix_AS_Schedules.ErrorMessage);
		}

		public void Delete(int ScheduleId)
		{
			DataProvider.Instance().ZalneLix_AS_SchedulesDelete(ScheduleId);
		}

		public ASInfo GetItem(int ScheduleId)
		{
			ASInfo result = null;

			IDataReader reader = null;
			try
			{
				reader = DataProvider.Instance().ZalneLix_AS_SchedulesGet(ScheduleId);
				// CBO builds one ASInfo from the reader; if the call throws, the exception still
				// propagates once the finally block has closed the reader.
				result = (ASInfo) CBO.FillObject(reader, typeof (ASInfo));
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
					reader = null;
				}
			}

			return result;
		}
		public int CountAll()
		{
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_AS_SchedulesCountAll());
		}

		public ArrayList GetAll()
		{
			ArrayList result = null;
			IDataReader reader = null;
			try
			{
				reader = DataProvider.Instance().ZalneLix_AS_SchedulesGetAll();
				result = CBO.FillCollection(reader, typeof (ASInfo));
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
					reader = null;
				}
			}

			return result;
		}

		public void DeleteAll()
		{
			DataProvider.Instance().ZalneLix_AS_SchedulesDeleteAll();
		}

		/// <summary>
		/// Looks up an entry by the object parameters and class path it runs, rather than by id.
		/// </summary>
		public ASInfo GetItemByObject(String ObjectParam, String ObjectClassPath)
		{
			ASInfo result = null;

			IDataReader reader = null;
			try
			{
				reader = DataProvider.Instance().ZalneLix_AS_SchedulesGetByObject(ObjectParam, ObjectClassPath);
				result = (ASInfo)CBO.FillObject(reader, typeof(ASInfo));
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
					reader = null;
				}
			}

			return result;
		}
    }
}
