/*
 * Holds one schedule setting: start and end dates, a kind of "O", "D" or "R", a set of weekdays,
 * and a repeat count with its unit. It converts that setting to and from a parameter text through
 * MooXmlStringList, and works out the next run time from it. SetFromConfigString resets every
 * field through ClearValues before reading, so one instance can be reused for many settings in
 * turn. GetNextStart reads the fields that SetFromConfigString or the setters filled.
 * GetConfigString writes the same fields in the format SetFromConfigString reads back.
 */
using System;
using System.Collections;

using DotNetNuke.Common.Utilities;
using Prinorex.MooTools;

namespace ZalneLix.AdvancedScheduler
{
	public class ASConfigController
	{
		/// <summary>
		/// The dictionary passed to the DaysOfWeek set; ClearValues empties the weekdays by
		/// clearing this dictionary, not the set.
		/// </summary>
		private System.Collections.IDictionary _dictWeekDays;
		private IMooSet _daysOfWeek;

		private DateTime _dateStart = Null.NullDate;
		private DateTime _dateEnd = Null.NullDate;
		/// <summary>
		/// In GetNextStart, "O" returns DateStart, "D" finds the next listed weekday and "R" adds
		/// RepeatValue units; any other kind makes it throw.
		/// </summary>
		private string _scheduleKind = "O";

		private int _repeatValue = Null.NullInteger;
		private string _repeatUnit = Null.NullString;

		public ASConfigController()
		{
			_dictWeekDays = new System.Collections.Specialized.ListDictionary();
			_daysOfWeek = new MooKeySet(_dictWeekDays);
		}

		public DateTime DateStart
		{
			get { return _dateStart;}
			set { _dateStart=value;}
		}

		public DateTime DateEnd
		{
			get { return _dateEnd;}
			set { _dateEnd=value;}
		}

		public string ScheduleKind
		{
			get { return _scheduleKind;}
			set { _scheduleKind=value;}
		}
 
		public IMooSet DaysOfWeek 
		{
			get { return _daysOfWeek;}
		}

		public int RepeatValue
		{
			get { return _repeatValue;}
			set { _repeatValue=value;}
		}
 
		public string RepeatUnit 
		{
			get { return _repeatUnit;}
			set { _repeatUnit=value;}

		}
		private void ClearValues()
		{
			_dictWeekDays.Clear();

			_dateStart = Null.NullDate;
			_dateEnd = Null.NullDate;
			_scheduleKind = "O";

			_repeatValue = Null.NullInteger;
			_repeatUnit = Null.NullString;
		}

		public DateTime GetNextStart()
		{
			return GetNextStart(_dateStart);
		}
		/// <summary>
		/// A null or past lastStart is replaced by the current time, so "D" and "R" results count
		/// from now rather than from an earlier moment; "O" ignores it and returns DateStart as is.
		/// </summary>
		public DateTime GetNextStart(DateTime lastStart)
		{
			if (lastStart == Null.NullDate || lastStart < DateTime.Now)
				lastStart = DateTime.Now;
			// True whenever the time counted from differs from DateStart; the weekday search then
			// skips a slot exactly equal to that time.
			bool isFirstRun = (lastStart != _dateStart);

			DateTime nextStart = lastStart;

			if (_scheduleKind == "O")
				nextStart = _dateStart;
			else if (_scheduleKind == "D")
			{
				if (!_daysOfWeek.IsEmpty())
				{
					// Example: lastStart is Wednesday 10:00, DateStart's time is 09:00 and the
					// days are Monday and Wednesday; the search begins at Wednesday 09:00, which
					// is before lastStart, steps through Thursday to Sunday and stops at Monday
					// 09:00.
					nextStart = nextStart.Date.Add(_dateStart.TimeOfDay);
					// Each step adds one day and keeps DateStart's time of day; the loop ends on
					// the first listed weekday that is not before lastStart.
					while (!(_daysOfWeek.Contains(nextStart.DayOfWeek) && !(nextStart < lastStart))
						|| (isFirstRun && nextStart == lastStart))
						nextStart = nextStart.AddDays(1);
				}
				else
					throw new ApplicationException("Error in Advanced Scheduler configuration.");
			}
			else if (_scheduleKind == "R")
			{
				if (RepeatValue != Null.NullInteger)
				{
					// The interval is added to lastStart or to now; for example, RepeatValue 2
					// with unit "h" and a past lastStart gives now plus two hours, and "w" adds
					// seven days per unit.
					switch (RepeatUnit)
					{
						case "mi":
							nextStart = nextStart.AddMinutes(RepeatValue);
							break;
						case "h":
							nextStart = nextStart.AddHours(RepeatValue);
							break;
						case "d":
							nextStart = nextStart.AddDays(RepeatValue);
							break;
						case "w":
							nextStart = nextStart.AddDays(7 * RepeatValue);
							break;
						case "m":
							nextStart = nextStart.AddMonths(RepeatValue);
							break;
						case "y":
							nextStart = nextStart.AddYears(RepeatValue);
							break;
						default: throw new ApplicationException("Invalid Repeat Unit");
					}
				}
				else
					throw new ApplicationException("Error in Advanced Scheduler configuration.");
			}
			else
				throw new ApplicationException("Error in Advanced Scheduler configuration.");

			// A result past DateEnd becomes the null date, which the scheduler client's DoInternal
			// treats as not due, so the entry stops running.
			if (DateEnd != Null.NullDate)
				if (nextStart > DateEnd)
					nextStart = Null.NullDate;

			return nextStart;
		}

		public string GetConfigString()
		{
			MooXmlStringList list = new MooXmlStringList();
			// Dates use the sortable "s" pattern, which DateTime.Parse reads back in
			// SetFromConfigString; unset dates are written the same way as set ones.
			list.AddParam("DateStart", DateStart.ToString("s"));
			list.AddParam("DateEnd", DateEnd.ToString("s"));
			list.AddParam("ScheduleKind", ScheduleKind);
			
			// Built in a fixed Monday-to-Sunday order, each day with a leading comma, e.g.
			// ",Monday,Friday"; an empty set gives an empty value.
			string weekDays = "";
			if (DaysOfWeek.Contains(DayOfWeek.Monday))
				weekDays += "," + DayOfWeek.Monday;
			if (DaysOfWeek.Contains(DayOfWeek.Tuesday))
				weekDays += "," + DayOfWeek.Tuesday;
			if (DaysOfWeek.Contains(DayOfWeek.Wednesday))
				weekDays += "," + DayOfWeek.Wednesday;
			if (DaysOfWeek.Contains(DayOfWeek.Thursday))
				weekDays += "," + DayOfWeek.Thursday;
			if (DaysOfWeek.Contains(DayOfWeek.Friday))
				weekDays += "," + DayOfWeek.Friday;
			if (DaysOfWeek.Contains(DayOfWeek.Saturday))
				weekDays += "," + DayOfWeek.Saturday;
			if (DaysOfWeek.Contains(DayOfWeek.Sunday))
				weekDays += "," + DayOfWeek.Sunday;
			list.AddParam("DaysOfWeek", weekDays);

			// An unset RepeatValue is written as the number of its sentinel, which Int32.Parse
			// reads back unchanged.
			list.AddParam("RepeatValue", RepeatValue.ToString());
			list.AddParam("RepeatUnit", RepeatUnit);

			return list.GetText();
		}

		public void SetFromConfigString(string configString)
		{
			// Clearing first means a parameter missing from the text keeps its default instead of
			// a value from an earlier call.
			this.ClearValues();

			if (configString!=Null.NullString)
			{
				MooXmlStringList list = new MooXmlStringList();
				list.SetText(configString);

				bool isEmptyConfigInfo = false;

				string timeStamp = list.GetParamValue("DateStart");
				if (timeStamp != "")
					_dateStart = DateTime.Parse(timeStamp);
				timeStamp = list.GetParamValue("DateEnd");
				if (timeStamp != "")
					_dateEnd = DateTime.Parse(timeStamp);

				string scheduleKind = list.GetParamValue("ScheduleKind");
				// An unknown or missing kind is inferred below: listed weekdays give "D",
				// otherwise a RepeatValue gives "R", otherwise the "O" set by ClearValues stays.
				if (scheduleKind == "O" || scheduleKind == "D" || scheduleKind == "R")
				{
					_scheduleKind = scheduleKind;
				}
				else
					isEmptyConfigInfo = true;

				string weekDays = list.GetParamValue("DaysOfWeek");
				if (weekDays != "")
				{
					// Matching is by substring, so a text containing a day name adds that day
					// whatever its order or separators.
					if (weekDays.IndexOf(DayOfWeek.Monday.ToString())	!=	-1)
						_daysOfWeek.Add(DayOfWeek.Monday);
					if (weekDays.IndexOf(DayOfWeek.Tuesday.ToString())	!=	-1)
						_daysOfWeek.Add(DayOfWeek.Tuesday);
					if (weekDays.IndexOf(DayOfWeek.Wednesday.ToString())!=	-1)
						_daysOfWeek.Add(DayOfWeek.Wednesday);
					if (weekDays.IndexOf(DayOfWeek.Thursday.ToString())	!=	-1)
						_daysOfWeek.Add(DayOfWeek.Thursday);
					if (weekDays.IndexOf(DayOfWeek.Friday.ToString())	!=	-1)
						_daysOfWeek.Add(DayOfWeek.Friday);
					if (weekDays.IndexOf(DayOfWeek.Saturday.ToString())	!=	-1)
						_daysOfWeek.Add(DayOfWeek.Saturday);
					if (weekDays.IndexOf(DayOfWeek.Sunday.ToString())	!=	-1)
						_daysOfWeek.Add(DayOfWeek.Sunday);
					// Clearing the flag here keeps a RepeatValue further down from replacing the
					// inferred "D".
					if (isEmptyConfigInfo)
						if (!_daysOfWeek.IsEmpty())
						{
							_scheduleKind = "D";
							isEmptyConfigInfo = false;
						}
				}

				weekDays = list.GetParamValue("RepeatValue");
				if (weekDays != "")
				{
					// Non-numeric text makes Int32.Parse throw; fields read so far stay set and
					// the rest keep their defaults.
					_repeatValue = Int32.Parse(weekDays);
					if (isEmptyConfigInfo)
					{
						_scheduleKind = "R";
					}
				}

				weekDays = list.GetParamValue("RepeatUnit");
				if (weekDays != "")
				{
					_repeatUnit = weekDays;
				}
			}
		}
	}
}
