/*
 * Edits the advanced scheduler's start options: an optional start and end date with hour and
 * minute, and a schedule kind of once, selected weekdays, or a repeat count with a unit. GetConfig
 * turns the checked controls into a config string through ASConfigController, and SetConfig does
 * the reverse, so the two must stay in step with each other and with that controller's string
 * format. Custom server validators check each part only while scheduling is enabled. The update
 * button saves the result only when all of them pass. AllowDisable decides whether the user may
 * switch scheduling off at all.
 */
namespace ZalneLix.UMS.UI.UserControls
{
    using System;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using ZalneLix.UMS.AdvancedScheduler;

    using DotNetNuke.Common;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Modules;

    /// <summary>
    /// Editor for the advanced scheduler configuration. Lets the user choose the start and end date
    /// and whether the schedule runs once, on selected days of the week or repeatedly.
    /// </summary>
    public class UMS_ASEdit : PortalModuleBase
    {
        protected LinkButton _cmdUpdate;
        protected Panel _pnlMessage;
        protected LinkButton _cmdCancel;
        protected TextBox _txtDateStart;
        protected CheckBox _cbxDateStart;
        protected HyperLink _cmdDateStart;
        protected CheckBox _cbxDateEnd;
        protected CheckBox _cbxMonday;
        protected CheckBox _cbxTuesday;
        protected CheckBox _cbxWednesday;
        protected CheckBox _cbxThursday;
        protected CheckBox _cbxFriday;
        protected CheckBox _cbxSaturday;
        protected CheckBox _cbxSunday;
        /// <summary>
        /// Repeat count text; valRepeat limits it to 1..500 and GetConfig parses it as an integer.
        /// </summary>
        protected TextBox _txtRepeat;
        /// <summary>
        /// Its selected value is stored unchanged as the repeat unit.
        /// </summary>
        protected DropDownList _ddlRepeat;
        protected TextBox _txtDateStartHour;
        protected TextBox _txtDateStartMinute;
        protected TextBox _txtDateEndHour;
        protected TextBox _txtDateEnd;
        protected TextBox _txtDateEndMinute;
        protected CustomValidator _valDayOfWeek;
        protected RadioButton _rbtDayOfWeek;
        protected RadioButton _rbtRepeat;
        /// <summary>
        /// Gates everything else: the options panel's visibility, GetConfig's output and every
        /// validator.
        /// </summary>
        protected CheckBox _cbxEnabled;
        protected HyperLink _cmdDateEnd;
        protected CustomValidator _valDateStartCustom;
        protected CustomValidator _valDateEndCustom;
        protected CustomValidator _valRepeat;
        protected RadioButton _rbtOnce;
        protected CustomValidator _valOnce;
        protected Panel _pnlSchedulerConfig;
        /// <summary>
        /// Holds the enable checkbox; hidden when AllowDisable is false.
        /// </summary>
        protected HtmlTable _tblEnable;

        /// <summary>
        /// Handles Page Initialization.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            initializeComponent();
        }

        /// <summary>
        /// Initialises the controls.
        /// </summary>
        private void initializeComponent()
        {
            // Validator handlers must be attached in OnInit so they run when the page validates on
            // postback, before the update click is handled.
            _valDateStartCustom.ServerValidate += valDateStartCustom_ServerValidate;
            _valDateEndCustom.ServerValidate += valDateEndCustom_ServerValidate;
            _valOnce.ServerValidate += valOnce_ServerValidate;
            _valDayOfWeek.ServerValidate += valDayOfWeek_ServerValidate;
            _valRepeat.ServerValidate += valRepeat_ServerValidate;
            _cmdUpdate.Click += cmdUpdate_Click;
            _cmdCancel.Click += cmdCancel_Click;
            Load += Page_Load;
        }

        /// <summary>
        /// Gets or sets a value indicating whether allow disable.
        /// </summary>
        public bool AllowDisable { get; set; }

        /// <summary>
        /// Page_Load runs when the control is loaded.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // Popup calendar links write the chosen date into the date text boxes, whose text
            // GetConfig later parses with DateTime.Parse.
            _cmdDateStart.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txtDateStart);
            _cmdDateEnd.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txtDateEnd);

            // Visibility follows the checkbox on every load, including postbacks, so toggling it
            // shows or hides the options.
            _pnlSchedulerConfig.Visible = _cbxEnabled.Checked;
            
                if (!Page.IsPostBack)
                {
                    _rbtOnce.Checked = true;
                    // Without AllowDisable the enable row is hidden and scheduling is forced on,
                    // so the property must be set before this control's Load to take effect.
                    if (!AllowDisable)
                    {
                        _tblEnable.Visible = false;
                        _cbxEnabled.Checked = true;
                        _pnlSchedulerConfig.Visible = true;
                    }
                }
            
        }

        /// <summary>
        /// Handles the Click event of the cmdCancel control.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            
                // Redirect with endResponse true ends the request, so no code after it runs.
                Response.Redirect(Globals.NavigateURL(), true);
            
        }

        /// <summary>
        /// Handles the Click event of the cmdUpdate control.
        /// </summary>
        private void cmdUpdate_Click(object sender, EventArgs e)
        {

            // The link button validates the page before this handler runs, so IsValid reads the
            // custom validators' results from that pass; on any failure nothing is saved and the
            // messages are shown.
            if (!IsValid())
            {
                return;
            }

            // When scheduling is disabled, GetConfig returns the null string, and that is what
            // gets stored as the starting parameters.
            string scfg = GetConfig();
            var c = new ASControl();
            // Loads the scheduler record with ID 1; the new string replaces its previous starting
            // parameters.
            ASInfo o = c.GetItem(1);
            o.StartingParams = scfg;
            c.Update(o);
        }

        /// <summary>
        /// Determines whether the day of week is any checked.
        /// </summary>
        private bool isDayOfWeekAnyChecked()
        {
            return _cbxMonday.Checked || _cbxTuesday.Checked || _cbxWednesday.Checked || _cbxThursday.Checked || _cbxFriday.Checked || _cbxSaturday.Checked || _cbxSunday.Checked;
        }

        /// <summary>
        /// Gets the config.
        /// </summary>
        /// <returns></returns>
        public string GetConfig()
        {
            
            // Nothing is built when disabled; the method falls through to return the null string.
            if (_cbxEnabled.Checked)
            {
                var cfg = new ASConfigController();

                // Start is the parsed date plus the hour and minute offsets; for a date-only text
                // with hour 14 and minute 30 that is 14:30 on that day. Parse errors throw here,
                // so this relies on validation having passed.
                if (_cbxDateStart.Checked)
                {
                    // DateTime
                    cfg.DateStart = DateTime.Parse(_txtDateStart.Text).AddHours(int.Parse(_txtDateStartHour.Text)).AddMinutes(int.Parse(_txtDateStartMinute.Text));
                }
                // End date is built the same way from its own three text boxes.
                if (_cbxDateEnd.Checked)
                {
                    // DateTime
                    cfg.DateEnd = DateTime.Parse(_txtDateEnd.Text).AddHours(int.Parse(_txtDateEndHour.Text)).AddMinutes(int.Parse(_txtDateEndMinute.Text));
                }

                // Kind is stored as a one-letter code: O for once, D for weekdays, R for repeat;
                // SetConfig maps the same letters back.
                if(_rbtOnce.Checked)
                {
                    // nothing to add
                    cfg.ScheduleKind = "O";
                }
                else if(_rbtDayOfWeek.Checked)
                {
                    // day of week
                    cfg.ScheduleKind = "D";

                    // Each checked weekday is added to the config's day set; with Monday and
                    // Friday checked, DaysOfWeek holds those two.
                    if (_cbxMonday.Checked)
                    {
                        cfg.DaysOfWeek.Add(DayOfWeek.Monday);
                    }
                    if (_cbxTuesday.Checked)
                    {
                        cfg.DaysOfWeek.Add(DayOfWeek.Tuesday);
                    }
                    if (_cbxWednesday.Checked)
                    {
                        cfg.DaysOfWeek.Add(DayOfWeek.Wednesday);
                    }
                    if (_cbxThursday.Checked)
                    {
                        cfg.DaysOfWeek.Add(DayOfWeek.Thursday);
                    }
                    if (_cbxFriday.Checked)
                    {
                        cfg.DaysOfWeek.Add(DayOfWeek.Friday);
                    }
                    if (_cbxSaturday.Checked)
                    {
                        cfg.DaysOfWeek.Add(DayOfWeek.Saturday);
                    }
                    if (_cbxSunday.Checked)
                    {
                        cfg.DaysOfWeek.Add(DayOfWeek.Sunday);
                    }
                }
                else if(_rbtRepeat.Checked)
                {
                    // repetition
                    cfg.ScheduleKind = "R";

                    // The count is parsed again here and would throw on text that valRepeat
                    // rejects; the unit comes from the drop-down's selected value.
                    cfg.RepeatValue = int.Parse(_txtRepeat.Text);
                    cfg.RepeatUnit = _ddlRepeat.SelectedValue;
                }
                else
                    throw new ApplicationException("Schedule Kind must be selected.");

                // Serializing the collected values is left to ASConfigController.
                return cfg.GetConfigString();
            }
            return Null.NullString;
        }

        /// <summary>
        /// Sets the config.
        /// </summary>
        /// <param name="configString">The config string.</param>
        public void SetConfig(string configString)
        {
            // A null-string config means scheduling is off, so only the enable checkbox is cleared
            // and the other controls keep their current values.
            if (configString != Null.NullString)
            {
                var cfg = new ASConfigController();
                cfg.SetFromConfigString(configString);

                // Dates equal to DNN's null date count as not set and leave their checkbox and
                // text boxes unchanged.
                if (cfg.DateStart != Null.NullDate)
                {
                    _cbxDateStart.Checked = true;
                    // Date is written in the current culture's short date pattern, and hour and
                    // minute as plain integers, e.g. 09:05 gives "9" and "5"; the validators and
                    // GetConfig parse these back.
                    _txtDateStart.Text = cfg.DateStart.ToString("d");
                    _txtDateStartHour.Text = cfg.DateStart.Hour.ToString();
                    _txtDateStartMinute.Text = cfg.DateStart.Minute.ToString();
                }
                if (cfg.DateEnd != Null.NullDate)
                {
                    _cbxDateEnd.Checked = true;
                    _txtDateEnd.Text = cfg.DateEnd.ToString("d");
                    _txtDateEndHour.Text = cfg.DateEnd.Hour.ToString();
                    _txtDateEndMinute.Text = cfg.DateEnd.Minute.ToString();
                }

                // schedule kind
                switch (cfg.ScheduleKind)
                {
                    // Radio buttons are only set checked here, never unchecked; an unknown kind
                    // falls back to once.
                    case "O":
                        _rbtOnce.Checked = true;
                        break;
                    case "D":
                        _rbtDayOfWeek.Checked = true;
                        break;
                    case "R":
                        _rbtRepeat.Checked = true;
                        break;
                    default:
                        _rbtOnce.Checked = true;
                        break;
                }

                // day of week
                _cbxMonday.Checked = cfg.DaysOfWeek.Contains(DayOfWeek.Monday);
                // Weekday boxes are set from the day set whatever the kind, so a config with no
                // days clears all seven.
                _cbxTuesday.Checked = cfg.DaysOfWeek.Contains(DayOfWeek.Tuesday);
                _cbxWednesday.Checked = cfg.DaysOfWeek.Contains(DayOfWeek.Wednesday);
                _cbxThursday.Checked = cfg.DaysOfWeek.Contains(DayOfWeek.Thursday);
                _cbxFriday.Checked = cfg.DaysOfWeek.Contains(DayOfWeek.Friday);
                _cbxSaturday.Checked = cfg.DaysOfWeek.Contains(DayOfWeek.Saturday);
                _cbxSunday.Checked = cfg.DaysOfWeek.Contains(DayOfWeek.Sunday);

                // Repeat count and unit are filled only when present; a unit not in the drop-down
                // leaves the current selection unchanged.
                if (cfg.RepeatValue != Null.NullInteger)
                {
                    _txtRepeat.Text = cfg.RepeatValue.ToString();
                }

                if (cfg.RepeatUnit != Null.NullString)
                {
                    var item = _ddlRepeat.Items.FindByValue(cfg.RepeatUnit);
                    if (item != null)
                    {
                        _ddlRepeat.ClearSelection();
                        item.Selected = true;
                    }
                }
            }
            else
            {
                _cbxEnabled.Checked = false;
            }
            // Syncs the panel with the enable checkbox at once, without waiting for the next load.
            _pnlSchedulerConfig.Visible = _cbxEnabled.Checked;
        }

        /// <summary>
        /// Determines whether this instance is enabled.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEnabled()
        {
            return _cbxEnabled.Checked;
        }

        /// <summary>
        /// Dos the enabled.
        /// </summary>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void DoEnabled(bool isEnabled)
        {
            // Only sets the checkbox; the panel follows on the next Page_Load or SetConfig.
            _cbxEnabled.Checked = isEnabled;
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValid()
        {
            // Combines the five custom validators' results; they only mean something after the
            // page has validated, and each reports valid while scheduling is disabled.
            return _valDateStartCustom.IsValid && _valDateEndCustom.IsValid && _valDayOfWeek.IsValid && _valOnce.IsValid && _valRepeat.IsValid;
        }

        /// <summary>
        /// Handles the ServerValidate event of the valDateStartCustom control.
        /// </summary>
        private void valDateStartCustom_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // Each flag starts true and is set false when its part fails, so true here means that
            // part passed.
            bool errorDate = true;
            bool errorHour = true;
            bool errorMin = true;

            // The message is rebuilt on each validation so text from an earlier pass does not pile
            // up.
            _valDateStartCustom.ErrorMessage = "";

            args.IsValid = true;
            // Checks run only when scheduling and a start date are both enabled; otherwise the
            // validator passes.
            if (_cbxEnabled.Checked && _cbxDateStart.Checked)
            {
                // An empty or whitespace-only date fails without trying to parse it.
                if(_txtDateStart.Text.Trim() == string.Empty)
                    errorDate = false;
                else
                {
                    try
                    {
                        DateTime.Parse(_txtDateStart.Text);
                    }
                    catch
                    {
                        errorDate = false;
                    }
                }

                try
                {
                    int val = int.Parse(_txtDateStartHour.Text);
                    // Hour must parse as an integer from 0 to 23; e.g. "24" or "ab" fails.
                    if (val > 23 || val < 0)
                        errorHour = false;
                }
                catch
                {
                    errorHour = false;
                }

                try
                {
                    int val = int.Parse(_txtDateStartMinute.Text);
                    // Minute must parse as an integer from 0 to 59.
                    if (val > 59 || val < 0)
                        errorMin = false;
                }
                catch
                {
                    errorMin = false;
                }

                // Failures are collected rather than stopping at the first, so one pass can report
                // date, hour and minute errors together, joined by <br>.
                if (!errorDate)
                {
                    _valDateStartCustom.ErrorMessage += "Invalid date<br>";
                    args.IsValid = false;
                }
                if (!errorHour)
                {
                    _valDateStartCustom.ErrorMessage += "Invalid hour. Allowed values are integers between 0 and 23.<br>";
                    args.IsValid = false;
                }
                if (!errorMin)
                {
                    _valDateStartCustom.ErrorMessage += "Invalid minute. Allowed values are integers between 0 and 59.<br>";
                    args.IsValid = false;
                }
            }
        }

        /// <summary>
        /// Handles the ServerValidate event of the valDateEndCustom control.
        /// </summary>
        private void valDateEndCustom_ServerValidate(object source, ServerValidateEventArgs args)
        {
            bool errorDate = true;
            bool errorHour = true;
            bool errorMin = true;

            _valDateEndCustom.ErrorMessage = "";

            args.IsValid = true;
            // Same checks, ranges and messages as the start-date validator, applied to the
            // end-date controls.
            if (_cbxEnabled.Checked && _cbxDateEnd.Checked)
            {
                if(_txtDateEnd.Text.Trim() == string.Empty)
                    errorDate = false;
                else
                {
                    try
                    {
                        DateTime.Parse(_txtDateEnd.Text);
                    }
                    catch
                    {
                        errorDate = false;
                    }
                }

                try
                {
                    int val = int.Parse(_txtDateEndHour.Text);
                    if (val > 23 || val < 0)
                        errorHour = false;
                }
                catch
                {
                    errorHour = false;
                }

                try
                {
                    int val = int.Parse(_txtDateEndMinute.Text);
                    if (val > 59 || val < 0)
                        errorMin = false;
                }
                catch
                {
                    errorMin = false;
                }

                if (!errorDate)
                {
                    _valDateEndCustom.ErrorMessage += "Invalid date<br>";
                    args.IsValid = false;
                }
                if (!errorHour)
                {
                    _valDateEndCustom.ErrorMessage += "Invalid hour. Allowed values are integers between 0 and 23.<br>";
                    args.IsValid = false;
                }
                if (!errorMin)
                {
                    _valDateEndCustom.ErrorMessage += "Invalid minute. Allowed values are integers between 0 and 59.<br>";
                    args.IsValid = false;
                }
            }
        }

        /// <summary>
        /// Handles the ServerValidate event of the valDayOfWeek control.
        /// </summary>
        private void valDayOfWeek_ServerValidate(object source, ServerValidateEventArgs args)
        {
            _valDayOfWeek.ErrorMessage = "";

            args.IsValid = true;
            // Weekday scheduling needs at least one day and a start date; both messages can appear
            // together.
            if (_cbxEnabled.Checked && _rbtDayOfWeek.Checked)
            {
                try
                {
                    if(!isDayOfWeekAnyChecked())
                    {
                        args.IsValid = false;
                        _valDayOfWeek.ErrorMessage += "Choose at least one day.<br>";
                    }

                    if(!_cbxDateStart.Checked)
                    {
                        args.IsValid = false;
                        _valDayOfWeek.ErrorMessage += "Starting date has to be specified.<br>";
                    }
                }
                catch
                {
                    args.IsValid = false;
                    _valDayOfWeek.ErrorMessage += "Unknown error occured. Check the data.<br>";
                }
            }
        }

        /// <summary>
        /// Handles the ServerValidate event of the valRepeat control.
        /// </summary>
        private void valRepeat_ServerValidate(object source, ServerValidateEventArgs args)
        {
            _valRepeat.ErrorMessage = "";
            args.IsValid = true;

            if (_cbxEnabled.Checked && _rbtRepeat.Checked)
            {
                try
                {
                    // Count must parse and lie from 1 to 500 inclusive; "0", "501" and non-numeric
                    // text all fail with the same message.
                    int v = int.Parse(_txtRepeat.Text);
                    if (v < 1 || v > 500)
                        args.IsValid = false;
                }
                catch
                {
                    args.IsValid = false;
                }

                if (!args.IsValid)
                {
                    _valRepeat.ErrorMessage += "Value must be between 1 and 500.<br>";
                }
            }
        }

        /// <summary>
        /// Handles the ServerValidate event of the valOnce control.
        /// </summary>
        private void valOnce_ServerValidate(object source, ServerValidateEventArgs args)
        {
            _valOnce.ErrorMessage = "";
            args.IsValid = true;

            // if disabled everything is ok
            if (!_cbxEnabled.Checked)
                return;

            // Once needs a start date; the other kinds check their own requirements in their own
            // validators.
            if (_rbtOnce.Checked && !_cbxDateStart.Checked)
            {
                args.IsValid = false;
                _valOnce.ErrorMessage += "Starting date must be specified.<br>";
            }
        }
    }
}
