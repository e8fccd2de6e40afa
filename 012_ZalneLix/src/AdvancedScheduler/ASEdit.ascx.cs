/*
 * Edits the starting parameters of the single scheduled item. GetConfig turns the form's
 * checkboxes, date boxes and radio buttons into a config string, and SetConfig reads one back;
 * both work through ASConfigController. When Update is clicked, the five custom validators run
 * first, and GetConfig parses the fields only if all of them pass, so its int.Parse and
 * DateTime.Parse calls rely on the validators having accepted the same text. The result goes into
 * StartingParams of schedule 1. GetConfig and every validator skip their work while cbxEnabled is
 * unchecked, and in that case the stored string is Null.NullString.
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using ZalneLix.QueryManager.Business;
using System.Globalization;

namespace ZalneLix.AdvancedScheduler
{
	/// <summary>
	/// The Edit class is used to manage content
	/// 这个类被用来管理编辑
	/// </summary>
	public class ASEdit : PortalModuleBase
	{
		protected System.Web.UI.WebControls.LinkButton cmdUpdate;
		protected System.Web.UI.WebControls.Panel pnlMessage;
		protected System.Web.UI.WebControls.LinkButton cmdCancel;
		protected System.Web.UI.WebControls.TextBox txtDateStart;
		protected System.Web.UI.WebControls.CheckBox cbxDateStart;
		protected System.Web.UI.WebControls.HyperLink cmdDateStart;
		protected System.Web.UI.WebControls.CheckBox cbxDateEnd;
		protected System.Web.UI.WebControls.CheckBox cbxMonday;
		protected System.Web.UI.WebControls.Label lblMonday;
		protected System.Web.UI.WebControls.CheckBox cbxTuesday;
		protected System.Web.UI.WebControls.Label lblTuesday;
		protected System.Web.UI.WebControls.CheckBox cbxWednesday;
		protected System.Web.UI.WebControls.Label lblWednesday;
		protected System.Web.UI.WebControls.CheckBox cbxThursday;
		protected System.Web.UI.WebControls.Label lblThursday;
		protected System.Web.UI.WebControls.CheckBox cbxFriday;
		protected System.Web.UI.WebControls.Label lblFriday;
		protected System.Web.UI.WebControls.CheckBox cbxSaturday;
		protected System.Web.UI.WebControls.Label lblSaturday;
		protected System.Web.UI.WebControls.CheckBox cbxSunday;
		protected System.Web.UI.WebControls.Label lblSunday;
		protected System.Web.UI.WebControls.TextBox txtRepeat;
		protected System.Web.UI.WebControls.DropDownList ddlRepeat;
		protected System.Web.UI.WebControls.TextBox txtDateStartHour;
		protected System.Web.UI.WebControls.TextBox txtDateStartMinute;
		protected System.Web.UI.WebControls.TextBox txtDateEndHour;
		protected System.Web.UI.WebControls.TextBox txtDateEnd;
		protected System.Web.UI.WebControls.TextBox txtDateEndMinute;
		protected System.Web.UI.WebControls.CustomValidator valDayOfWeek;
		protected System.Web.UI.WebControls.RadioButton rbtDayOfWeek;
		protected System.Web.UI.WebControls.RadioButton rbtRepeat;
		protected System.Web.UI.WebControls.CheckBox cbxEnabled;
		protected System.Web.UI.WebControls.HyperLink cmdDateEnd;
		protected System.Web.UI.WebControls.CustomValidator valDateStartCustom;
		protected System.Web.UI.WebControls.CustomValidator valDateEndCustom;
		protected System.Web.UI.WebControls.CustomValidator valRepeat;
		protected System.Web.UI.WebControls.RadioButton rbtOnce;
		protected System.Web.UI.WebControls.CustomValidator valOnce;
		/// <summary>
		/// Holds the schedule options; Page_Load shows it only while cbxEnabled is checked.
		/// </summary>
		protected System.Web.UI.WebControls.Panel pnlSchedulerConfig;

		#region Event Handlers

		/// <summary>
		/// Page_Load runs when the control is loaded
		/// </summary>
		private void Page_Load(System.Object sender, System.EventArgs e)
		{
			// Each hyperlink opens the DotNetNuke popup calendar, which writes the picked date
			// into its text box for GetConfig to parse later.
			cmdDateStart.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtDateStart);
			cmdDateEnd.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtDateEnd);
			// Re-evaluated on every load, postbacks included, so the options panel follows the
			// posted state of cbxEnabled.
			pnlSchedulerConfig.Visible = cbxEnabled.Checked;
			if (!Page.IsPostBack)
			{
				// Once is the default kind on first display, and SetConfig may replace it
				// afterwards. GetConfig throws when no kind is checked.
				rbtOnce.Checked = true;
			}
		}

		/// <summary>
		/// cmdCancel_Click runs when the cancel button is clicked
		/// </summary>
		private void cmdCancel_Click(System.Object sender, System.EventArgs e)
		{
			// Leaves without saving; the true argument ends the response at once.
			Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), true);
		}

		/// <sumary>
		/// cmdUpdate_Click runs when the update buttun is clicked
		/// </summary>
		private void cmdUpdate_Click(System.Object sender, System.EventArgs e)
		{
			// The LinkButton has already run page validation before this handler, so returning
			// here keeps GetConfig from parsing text the validators rejected.
			if (!Page.IsValid)
			{
				return;
			}
			string configString = GetConfig();
			ASControl objASControl = new ASControl();
			ASInfo objASInfo = objASControl.GetItem(1);		// only one shedule item

			// Only StartingParams is overwritten; every other field of the loaded record is
			// written back by Update as it was read.
			objASInfo.StartingParams = configString;
			objASControl.Update(objASInfo);
		}

		#endregion

		#region Web Form Designer generated code

		/// <summary>
		/// OnInit runs when the control is initialized and sets up the event handler code
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//这个控件通过'ASP.net Web窗体设计器'控件被设计   
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// InitializeComponent inializes all the event handlers and inits the element states
		/// </summary>
		private void InitializeComponent()
		{    
			valDateStartCustom.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(valDateStartCustom_ServerValidate);
			valDateEndCustom.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(valDateEndCustom_ServerValidate);
			valOnce.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(valOnce_ServerValidate);
			valDayOfWeek.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(valDayOfWeek_ServerValidate);
			valRepeat.ServerValidate += new System.Web.UI.WebControls.ServerValidateEventHandler(valRepeat_ServerValidate);
			cmdUpdate.Click += new System.EventHandler(this.cmdUpdate_Click);
			cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		#endregion

		#region My Code

		/// <summary>
		/// True when at least one of the seven day checkboxes is ticked; valDayOfWeek relies on it.
		/// </summary>
		private bool IsDayOfWeekAnyChecked()
		{
			return cbxMonday.Checked || cbxTuesday.Checked || cbxWednesday.Checked || cbxThursday.Checked || cbxFriday.Checked || cbxSaturday.Checked || cbxSunday.Checked;
		}

		/// <summary>
		/// Builds the config string from the form. Start and end are each the parsed date text with
		/// the hour and minute boxes added, so hour 14 and minute 30 give that day at 14:30. The
		/// kind is stored as a one-letter code (O, D or R), with only the fields of that kind
		/// filled in. Returns Null.NullString when scheduling is disabled, and SetConfig reads that
		/// back as disabled.
		/// </summary>
		public string GetConfig()
		{
			if (cbxEnabled.Checked)
			{
				ASConfigController objASConfigController = new ASConfigController();
				DateTime date;

				if (cbxDateStart.Checked)
				{
					// DateTime.Parse follows the current culture, the same one SetConfig uses when
					// it writes the short-date format with ToString("d").
					date = DateTime.Parse(txtDateStart.Text);
					date = date.AddHours(int.Parse(txtDateStartHour.Text));
					objASConfigController.DateStart = date.AddMinutes(int.Parse(txtDateStartMinute.Text));
				}

				if (cbxDateEnd.Checked)
				{
					date = DateTime.Parse(txtDateEnd.Text);
					date = date.AddHours(int.Parse(txtDateEndHour.Text));
					objASConfigController.DateEnd = date.AddMinutes(int.Parse(txtDateEndMinute.Text));
				}

				// The radio buttons are tested in order, and the first checked one decides the
				// kind.
				if (rbtOnce.Checked)
				{
					objASConfigController.ScheduleKind = "O";
				}
				else if (rbtDayOfWeek.Checked)
				{
					objASConfigController.ScheduleKind = "D";
					// Days are added in Monday-to-Sunday order, one entry per ticked box.
					if (cbxMonday.Checked) objASConfigController.DaysOfWeek.Add(System.DayOfWeek.Monday);
					if (cbxTuesday.Checked) objASConfigController.DaysOfWeek.Add(System.DayOfWeek.Tuesday);
					if (cbxWednesday.Checked) objASConfigController.DaysOfWeek.Add(System.DayOfWeek.Wednesday);
					if (cbxThursday.Checked) objASConfigController.DaysOfWeek.Add(System.DayOfWeek.Thursday);
					if (cbxFriday.Checked) objASConfigController.DaysOfWeek.Add(System.DayOfWeek.Friday);
					if (cbxSaturday.Checked) objASConfigController.DaysOfWeek.Add(System.DayOfWeek.Saturday);
					if (cbxSunday.Checked) objASConfigController.DaysOfWeek.Add(System.DayOfWeek.Sunday);
				}
				else if (rbtRepeat.Checked)
				{
					objASConfigController.ScheduleKind = "R";
					// valRepeat has already limited this value to 1 through 500; the unit is the
					// raw value of the selected list item.
					objASConfigController.RepeatValue = int.Parse(txtRepeat.Text);
					objASConfigController.RepeatUnit = ddlRepeat.SelectedValue;
				}
				else
				{
					// Reached only when none of the three kinds is checked.
					throw new ApplicationException("Schedule Kind must be selected.");
				}
				return objASConfigController.GetConfigString();
			}
			else
			{
				return DotNetNuke.Common.Utilities.Null.NullString;
			}
		}

		/// <summary>
		/// Fills the form from a stored config string, the reverse of GetConfig. Null.NullString
		/// unchecks cbxEnabled and leaves every other control as it is. Any other string has its
		/// dates split back into date, hour and minute boxes, the radio button of its kind checked,
		/// and its days, repeat value and unit restored where present.
		/// </summary>
		public void SetConfig(string configString)
		{
			if (configString != DotNetNuke.Common.Utilities.Null.NullString)
			{
				ASConfigController objASConfigController = new ASConfigController();
				objASConfigController.SetFromConfigString(configString);

				// A Null.NullDate start means none was stored, so the checkbox and boxes keep
				// their current values.
				if (objASConfigController.DateStart != DotNetNuke.Common.Utilities.Null.NullDate)
				{
					cbxDateStart.Checked = true;
					// Short date in the current culture, matching what DateTime.Parse reads in
					// GetConfig; hour and minute are written unpadded, so minute 5 shows as 5.
					txtDateStart.Text = objASConfigController.DateStart.ToString("d");
					txtDateStartHour.Text = objASConfigController.DateStart.Hour.ToString();
					txtDateStartMinute.Text = objASConfigController.DateStart.Minute.ToString();
				}
				if (objASConfigController.DateEnd != DotNetNuke.Common.Utilities.Null.NullDate)
				{
					cbxDateEnd.Checked = true;
					txtDateEnd.Text = objASConfigController.DateEnd.ToString("d");
					txtDateEndHour.Text = objASConfigController.DateEnd.Hour.ToString();
					txtDateEndMinute.Text = objASConfigController.DateEnd.Minute.ToString();
				}
				// Any code other than D or R, O included, falls back to Once.
				switch (objASConfigController.ScheduleKind)
				{
					case "D":
						rbtDayOfWeek.Checked = true;
						break;

					case "R":
						rbtRepeat.Checked = true;
						break;

					default:
						rbtOnce.Checked = true;
						break;
				}
				// Set for every kind, so a box is cleared whenever its day is absent from the
				// list.
				cbxMonday.Checked = objASConfigController.DaysOfWeek.Contains(System.DayOfWeek.Monday);
				cbxTuesday.Checked = objASConfigController.DaysOfWeek.Contains(System.DayOfWeek.Tuesday);
				cbxWednesday.Checked = objASConfigController.DaysOfWeek.Contains(System.DayOfWeek.Wednesday);
				cbxThursday.Checked = objASConfigController.DaysOfWeek.Contains(System.DayOfWeek.Thursday);
				cbxFriday.Checked = objASConfigController.DaysOfWeek.Contains(System.DayOfWeek.Friday);
				cbxSaturday.Checked = objASConfigController.DaysOfWeek.Contains(System.DayOfWeek.Saturday);
				cbxSunday.Checked = objASConfigController.DaysOfWeek.Contains(System.DayOfWeek.Sunday);
				if (objASConfigController.RepeatValue != DotNetNuke.Common.Utilities.Null.NullInteger)
				{
					txtRepeat.Text = objASConfigController.RepeatValue.ToString();
				}
				if (objASConfigController.RepeatUnit != DotNetNuke.Common.Utilities.Null.NullString)
				{
					// A unit missing from the list leaves the current selection as it is.
					// ClearSelection comes first because a DropDownList allows only one selected
					// item.
					ListItem lix = ddlRepeat.Items.FindByValue(objASConfigController.RepeatUnit);
					if (lix != null)
					{
						ddlRepeat.ClearSelection();
						lix.Selected = true;
					}
				}
			}
			else
			{
				cbxEnabled.Checked = false;
			}
		}

		/// <summary>
		/// Public accessors for cbxEnabled, the checkbox that GetConfig and every validator consult
		/// first.
		/// </summary>
		public bool IsEnabled()
		{
			return cbxEnabled.Checked;
		}

		public void DoEnabled(bool isEnabled)
		{
			cbxEnabled.Checked = isEnabled;
		}
		#endregion

		/// <summary>
		/// validates the date start field
		/// </summary>
		private void valDateStartCustom_ServerValidate(object source, ServerValidateEventArgs args)
		{
			// The three flags are gathered separately so that every fault in the start fields is
			// reported together; an empty date and hour 24, for example, yield two messages in one
			// ErrorMessage.
			bool isDateValid = true;
			bool isHourValid = true;
			bool isMinuteValid = true;
			// Cleared first so that messages from an earlier validation of this control are not
			// appended to.
			valDateStartCustom.ErrorMessage = "";
			args.IsValid = true;

			// Nothing is checked while scheduling is disabled or no start date is requested, so
			// the fields may hold any text then.
			if (cbxEnabled.Checked && cbxDateStart.Checked)
			{
				// first validate the date
				if (txtDateStart.Text.Trim() == string.Empty)
				{
					isDateValid = false;
				}
				else
				{
					try
					{
						DateTime date = DateTime.Parse(txtDateStart.Text);
					}
					catch
					{
						isDateValid = false;
					}
				}

				// now validate the hour
				try
				{
					// int.Parse throws on empty or non-numeric text such as "ab", which lands in
					// the catch and is reported the same way as an out-of-range value such as 24.
					int hour = int.Parse(txtDateStartHour.Text);
					if (hour > 23 || hour < 0)
					{
						isHourValid = false;
					}
				}
				catch
				{
					isHourValid = false;
				}

				// now validate minute
				try
				{
					int minute = int.Parse(txtDateStartMinute.Text);
					if (minute > 59 || minute < 0)
					{
						isMinuteValid = false;
					}
				}
				catch
				{
					isMinuteValid = false;
				}

				if (!isDateValid)
				{
					valDateStartCustom.ErrorMessage += "Invalid date<br>";
					args.IsValid = false;
				}
				if (!isHourValid)
				{
					valDateStartCustom.ErrorMessage += "Invalid hour. Allowed values are integers between 0 and 23.<br>";
					args.IsValid = false;
				}
				if (!isMinuteValid)
				{
					valDateStartCustom.ErrorMessage += "Invalid minute. Allowed values are integers between 0 and 59.<br>";
					args.IsValid = false;
				}
			}
		}

		/// <summary>
		/// validates the date end field
		/// </summary>
		private void valDateEndCustom_ServerValidate(object source, ServerValidateEventArgs args)
		{
			bool isDateValid = true;
			bool isHourValid = true;
			bool isMinuteValid = true;
			valDateEndCustom.ErrorMessage = "";
			args.IsValid = true;

			// Same three checks as the start validator, applied to the end fields and gated on
			// cbxDateEnd.
			if (cbxEnabled.Checked && cbxDateEnd.Checked)
			{
				// first validate the date
				if (txtDateEnd.Text.Trim() == string.Empty)
				{
					isDateValid = false;
				}
				else
				{
					try
					{
						DateTime date = DateTime.Parse(txtDateEnd.Text);
					}
					catch
					{
						isDateValid = false;
					}
				}

				// now validate the hour
				try
				{
					int hour = int.Parse(txtDateEndHour.Text);
					if (hour > 23 || hour < 0)
					{
						isHourValid = false;
					}
				}
				catch
				{
					isHourValid = false;
				}

				// now validate minute
				try
				{
					int minute = int.Parse(txtDateEndMinute.Text);
					if (minute > 59 || minute < 0)
					{
						isMinuteValid = false;
					}
				}
				catch
				{
					isMinuteValid = false;
				}

				if (!isDateValid)
				{
					valDateEndCustom.ErrorMessage += "Invalid date<br>";
					args.IsValid = false;
				}
				if (!isHourValid)
				{
					valDateEndCustom.ErrorMessage += "Invalid hour. Allowed values are integers between 0 and 23.<br>";
					args.IsValid = false;
				}
				if (!isMinuteValid)
				{
					valDateEndCustom.ErrorMessage += "Invalid minute. Allowed values are integers between 0 and 59.<br>";
					args.IsValid = false;
				}
			}
		}

		/// <summary>
		/// validates DayOfWeek scheduler
		/// </summary>
		private void valDayOfWeek_ServerValidate(object source, ServerValidateEventArgs args)
		{
			valDayOfWeek.ErrorMessage = "";
			args.IsValid = true;

			if (cbxEnabled.Checked && rbtDayOfWeek.Checked)
			{
				try
				{
					// Both rules are checked independently, so with no day ticked and no start
					// date the message lists both.
					if (!IsDayOfWeekAnyChecked())
					{
						args.IsValid = false;
						valDayOfWeek.ErrorMessage += "Choose at least one day.<br>";
					}
					// A weekly schedule needs a start date as well as at least one day.
					if (!cbxDateStart.Checked)
					{
						args.IsValid = false;
						valDayOfWeek.ErrorMessage += "Starting date has to be specified.<br>";
					}
				}
				catch
				{
					args.IsValid = false;
					valDayOfWeek.ErrorMessage += "Unknown error occured. Check the data.<br>";
				}
			}
		}

		/// <summary>
		/// validates Repeat scheduler
		/// </summary>
		private void valRepeat_ServerValidate(object source, ServerValidateEventArgs args)
		{
			valRepeat.ErrorMessage = "";
			args.IsValid = true;

			if (cbxEnabled.Checked && rbtRepeat.Checked)
			{
				try
				{
					int repeat = int.Parse(txtRepeat.Text);
					// Accepts 1 through 500 inclusive; 0, 501 and non-numeric text all fail with
					// the same single message.
					if (repeat < 1 || repeat > 500)
					{
						args.IsValid = false;
					}
				}
				catch
				{
					args.IsValid = false;
				}
				if (!args.IsValid)
				{
					valRepeat.ErrorMessage += "Value must be between 1 and 500.<br>";
				}
			}
		}

		/// <summary>
		/// validates Once scheduler
		/// </summary>
		private void valOnce_ServerValidate(object source, ServerValidateEventArgs args)
		{
			valOnce.ErrorMessage = "";
			args.IsValid = true;

			if (cbxEnabled.Checked && rbtOnce.Checked)
			{
				// Once requires the start date to be ticked; the end date stays optional.
				if (!cbxDateStart.Checked)
				{
					args.IsValid = false;
					valOnce.ErrorMessage += "Starting date must be specified.<br>";
				}
			}
		}
	}
}
