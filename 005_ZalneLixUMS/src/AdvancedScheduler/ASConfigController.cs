/*
 * Holds one schedule's timing settings, computes the time of its next run from them, and converts
 * them to and from a parameter string. SetFromConfigString resets every field through clearValues
 * and then fills whatever the string supplies. GetConfigString writes the same keys back, and
 * GetNextStart reads the fields to compute a run time. The day-of-week set is exposed only through
 * DaysOfWeek, so callers add days to it rather than replace it. The schedule kind decides which
 * fields GetNextStart uses: DateStart alone for once, the days plus DateStart's time of day for
 * days-of-week, and the repeat value and unit for repeat.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Prinorex.MooTools;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.AdvancedScheduler
{
	public class ASConfigController
	{
		/// <summary>
		/// Backing dictionary for _daysOfWeek; clearValues empties the day selection by clearing
		/// this dictionary, because the readonly set field is never replaced.
		/// </summary>
		private readonly IDictionary _dictWeekDays;
		private readonly IMooSet _daysOfWeek;
		private DateTime _dateStart=Null.NullDate;
		private DateTime _dateEnd=Null.NullDate;
		/// <summary>
		/// Defaults to the once code, the same value clearValues restores.
		/// </summary>
		private string _scheduleKind="O";
		/// <summary>
		/// Null.NullInteger marks a missing repeat value, and GetNextStart refuses a repeat
		/// schedule while it stays unset.
		/// </summary>
		private int _repeatValue=Null.NullInteger;
		private string _repeatUnit=Null.NullString;

		public ASConfigController()
		{
			this._dictWeekDays=new ListDictionary();
			this._daysOfWeek=new MooKeySet(_dictWeekDays);
		}

		public DateTime DateStart
		{
			get {return this._dateStart;}
			set {this._dateStart=value;}
		}

		public DateTime DateEnd
		{
			get {return this._dateEnd;}
			set {this._dateEnd=value;}
		}

		public string ScheduleKind
		{
			get {return this._scheduleKind;}
			set {this._scheduleKind=value;}
		}

		public IMooSet DaysOfWeek
		{
			get {return this._daysOfWeek;}
		}

		public int RepeatValue
		{
			get {return this._repeatValue;}
			set {this._repeatValue=value;}
		}

        public string RepeatUnit
        {
            get { return this._repeatUnit; }
            set { this._repeatUnit = value; }
        }

		/// <summary>
		/// Restores the constructor defaults so that keys absent from a newly loaded string do not
		/// keep values from an earlier load.
		/// </summary>
		private void clearValues()
		{
			this._dictWeekDays.Clear();
			this._dateStart=Null.NullDate;
			this._dateEnd=Null.NullDate;
			this._scheduleKind="O";
			this._repeatValue=Null.NullInteger;
			this._repeatUnit=Null.NullString;
		}

		/// <summary>
		/// Counts from the configured start date; the overload moves a past or unset start to now.
		/// </summary>
		public DateTime GetNextStart()
		{
			return GetNextStart(this._dateStart);
		}

		/// <summary>
		/// Returns the next run at or after lastStart, or Null.NullDate when it falls after
		/// DateEnd. Example for days-of-week with Monday and Friday selected, a start time of 08:00
		/// and now a Wednesday at 10:00: the candidate becomes Wednesday 08:00, steps to Thursday
		/// and then Friday, and Friday 08:00 is returned. A candidate exactly equal to lastStart is
		/// skipped whenever lastStart is not DateStart, so a run that just happened is not
		/// scheduled again.
		/// </summary>
		public DateTime GetNextStart(DateTime lastStart)
		{
			// If dateStart is in the past or lastStart not defined get next occurance from now
			if (lastStart==Null.NullDate || lastStart<DateTime.Now) lastStart=DateTime.Now;

			// Used later to check if initial start was in the past (on first call) to prevent repeating it in such case
			bool bDateStartInitial=(lastStart!=this._dateStart);

			DateTime objNextStart=lastStart;
			switch (this._scheduleKind)
			{
				case ASConsts.C_SCHEDULEKIND_ONCE:
					// A once schedule ignores lastStart and returns DateStart even when that is
					// already past.
					objNextStart=this._dateStart;
					break;

				case ASConsts.C_SCHEDULEKIND_DAYSOFWEEK:
					if (this._daysOfWeek.IsEmpty() == true)
					{
						throw new ApplicationException("Error in Advanced Scheduler configuration.");
					}
					// Keeps lastStart's date but takes the clock time from DateStart, so every run
					// happens at the configured time of day.
					objNextStart=objNextStart.Date+this._dateStart.TimeOfDay;

					// Check for start of schedule (initial start and first start calculation could be in past because of delay) and prevent repeating
					while (this._daysOfWeek.Contains(objNextStart.DayOfWeek)==false || objNextStart<lastStart || (bDateStartInitial==true && objNextStart==lastStart))
					{
						// Steps one whole day at a time; the empty-set check above ensures a
						// selected weekday turns up within about a week.
						objNextStart=objNextStart.AddDays(1);
					}
					break;

				case ASConsts.C_SCHEDULEKIND_REPEAT:
					if (this._repeatValue==Null.NullInteger)
					{
						throw new ApplicationException("Error in Advanced Scheduler configuration.");
					}
					switch (this._repeatUnit)
					{
						case ASConsts.C_REPEATMINUTES:
							// Adds the interval to lastStart, which is already clamped to now; for
							// example, value 2 with unit h after a past last start gives now plus
							// two hours.
							objNextStart=objNextStart.AddMinutes(_repeatValue);
							break;

						case ASConsts.C_REPEATHOURS:
							objNextStart=objNextStart.AddHours(_repeatValue);
							break;

						case ASConsts.C_REPEATDAYS:
							objNextStart=objNextStart.AddDays(_repeatValue);
							break;

						case ASConsts.C_REPEATWEEKS:
							// Weeks become days, so a value of 3 adds 21 days.
							objNextStart=objNextStart.AddDays(_repeatValue*7);
							break;

						case ASConsts.C_REPEATMONTHS:
							// AddMonths and AddYears clamp to the last valid day, so a run on the
							// 31st moves earlier in shorter months.
							objNextStart=objNextStart.AddMonths(_repeatValue);
							break;

						case ASConsts.C_REPEATYEARS:
							objNextStart=objNextStart.AddYears(_repeatValue);
							break;

						default:
							throw new ApplicationException("Invalid Repeat Unit");
					}

					break;

				default:
					throw new ApplicationException("Error in Advanced Scheduler configuration.");
			}
			// An unset DateEnd means no end; otherwise a result past it becomes Null.NullDate,
			// meaning no further run.
			if (this.DateEnd!=Null.NullDate && objNextStart>this.DateEnd)
			{
				objNextStart=Null.NullDate;
			}
			return objNextStart;
		}

		/// <summary>
		/// Dates use the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss), which DateTime.Parse reads
		/// back. Selected days are written as English enum names, each preceded by a comma, in
		/// Monday-to-Sunday order, so Monday and Friday give ",Monday,Friday".
		/// </summary>
		public String GetConfigString()
		{
			MooXmlStringList xsl=new MooXmlStringList();
			xsl.AddParam(ASConsts.C_DATESTART,this.DateStart.ToString("s"));
			xsl.AddParam(ASConsts.C_DATEEND,this.DateEnd.ToString("s"));
			xsl.AddParam(ASConsts.C_SCHEDULEKIND,this.ScheduleKind);

			string sDaysOfWeek="";
			if (this._daysOfWeek.Contains(DayOfWeek.Monday)==true) 
			{
				sDaysOfWeek=sDaysOfWeek+","+DayOfWeek.Monday.ToString();
			}
			if (this._daysOfWeek.Contains(DayOfWeek.Tuesday)==true) 
			{
				sDaysOfWeek=sDaysOfWeek+","+DayOfWeek.Tuesday.ToString();
			}
			if (this._daysOfWeek.Contains(DayOfWeek.Wednesday)==true) 
			{
				sDaysOfWeek=sDaysOfWeek+","+DayOfWeek.Wednesday.ToString();
			}
			if (this._daysOfWeek.Contains(DayOfWeek.Thursday)==true) 
			{
				sDaysOfWeek=sDaysOfWeek+","+DayOfWeek.Thursday.ToString();
			}
			if (this._daysOfWeek.Contains(DayOfWeek.Friday)==true) 
			{
				sDaysOfWeek=sDaysOfWeek+","+DayOfWeek.Friday.ToString();
			}
			if (this._daysOfWeek.Contains(DayOfWeek.Saturday)==true) 
			{
				sDaysOfWeek=sDaysOfWeek+","+DayOfWeek.Saturday.ToString();
			}
			if (this._daysOfWeek.Contains(DayOfWeek.Sunday)==true) 
			{
				sDaysOfWeek=sDaysOfWeek+","+DayOfWeek.Sunday.ToString();
			}
			xsl.AddParam(ASConsts.C_DAYSOFWEEK,sDaysOfWeek);

			xsl.AddParam(ASConsts.C_REPEATVALUE,this.RepeatValue.ToString());
			xsl.AddParam(ASConsts.C_REPEATUNIT,this.RepeatUnit);

			return xsl.GetText();
		}

		public void SetFromConfigString(String configString)
		{
			this.clearValues();
			if (configString==Null.NullString) return;
			MooXmlStringList xsl=new MooXmlStringList();
			xsl.SetText(configString);

			string sValue;
			sValue=xsl.GetParamValue(ASConsts.C_DATESTART);
			// An empty value leaves the default; any other text must parse as a date or
			// DateTime.Parse throws.
			if (sValue!="") {this._dateStart=DateTime.Parse(sValue);}

			sValue=xsl.GetParamValue(ASConsts.C_DATEEND);
			if (sValue!="") {this._dateEnd=DateTime.Parse(sValue);}

			bool bAlterScheduleKind=false;
			sValue=xsl.GetParamValue(ASConsts.C_SCHEDULEKIND);
			// Only the three known kind codes are taken as given; any other value, including a
			// missing one, is inferred below from which keys carry values.
			if (sValue==ASConsts.C_SCHEDULEKIND_ONCE || sValue==ASConsts.C_SCHEDULEKIND_DAYSOFWEEK || sValue==ASConsts.C_SCHEDULEKIND_REPEAT)
			{
				this._scheduleKind=sValue;
			}
			else {bAlterScheduleKind=true;}

			sValue=xsl.GetParamValue(ASConsts.C_DAYSOFWEEK);
			if (sValue!="")
			{
				// Days are found by substring search on the English names, so separators and order
				// do not matter.
				if (sValue.IndexOf(DayOfWeek.Monday.ToString())!=-1) {this._daysOfWeek.Add(DayOfWeek.Monday);}
				if (sValue.IndexOf(DayOfWeek.Tuesday.ToString())!=-1) {this._daysOfWeek.Add(DayOfWeek.Tuesday);}
				if (sValue.IndexOf(DayOfWeek.Wednesday.ToString())!=-1) {this._daysOfWeek.Add(DayOfWeek.Wednesday);}
				if (sValue.IndexOf(DayOfWeek.Thursday.ToString())!=-1) {this._daysOfWeek.Add(DayOfWeek.Thursday);}
				if (sValue.IndexOf(DayOfWeek.Friday.ToString())!=-1) {this._daysOfWeek.Add(DayOfWeek.Friday);}
				if (sValue.IndexOf(DayOfWeek.Saturday.ToString())!=-1) {this._daysOfWeek.Add(DayOfWeek.Saturday);}
				if (sValue.IndexOf(DayOfWeek.Sunday.ToString())!=-1) {this._daysOfWeek.Add(DayOfWeek.Sunday);}
				// With no valid kind, a non-empty day set implies a days-of-week schedule;
				// clearing the flag stops a repeat value from overriding that choice.
				if (bAlterScheduleKind==true && this._daysOfWeek.IsEmpty()==false)
				{
					this._scheduleKind=ASConsts.C_SCHEDULEKIND_DAYSOFWEEK;
					bAlterScheduleKind=false;
				}
			}

			sValue=xsl.GetParamValue(ASConsts.C_REPEATVALUE);
			if (sValue!="") 
			{
				// Int32.Parse throws on non-numeric text. An unresolved kind becomes repeat here;
				// with neither days nor a repeat value, the kind stays at the once default.
				this._repeatValue=Int32.Parse(sValue);
				if (bAlterScheduleKind==true)
				{
					this._scheduleKind=ASConsts.C_SCHEDULEKIND_REPEAT;
				}
			}

			sValue=xsl.GetParamValue(ASConsts.C_REPEATUNIT);
			// The unit is stored unchecked; GetNextStart rejects an unknown unit only when it runs
			// a repeat schedule.
			if (sValue!="") {this._repeatUnit=sValue;}
		}
	}
}
