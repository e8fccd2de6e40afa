/*
 * Key names for the schedule parameter string that ASConfigController reads and writes, plus the
 * one-letter schedule-kind codes and the short repeat-unit codes that GetNextStart switches on.
 */
namespace ZalneLix.UMS.AdvancedScheduler
{
	public abstract class ASConsts
	{
		public const string C_DATESTART="DateStart";
		public const string C_DATEEND="DateEnd";
		public const string C_SCHEDULEKIND="ScheduleKind";
		public const string C_SCHEDULEKIND_ONCE="O";
		public const string C_SCHEDULEKIND_DAYSOFWEEK="D";
		public const string C_SCHEDULEKIND_REPEAT="R";
		public const string C_DAYSOFWEEK="DaysOfWeek";
		public const string C_REPEATVALUE="RepeatValue";
		public const string C_REPEATUNIT="RepeatUnit";
		public const string C_REPEATMINUTES="mi";
		public const string C_REPEATHOURS="h";
		public const string C_REPEATDAYS="d";
		public const string C_REPEATWEEKS="w";
		public const string C_REPEATMONTHS="m";
		public const string C_REPEATYEARS="y";
	}
}
