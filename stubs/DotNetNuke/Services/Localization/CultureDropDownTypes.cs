// Stand-in for DNN's localization lists: the culture and time-zone drop-downs that DNN 4's Localization fills.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI.WebControls;

namespace DotNetNuke.Services.Localization
{
    public enum CultureDropDownTypes
    {
        DisplayName,
        EnglishName,
        Lcid,
        Name,
        NativeName,
        TwoLetterIsoCode,
        ThreeLetterIsoCode
    }

    public partial class Localization
    {
        /// <summary>The host's locales, shown by the chosen name, valued by code; the given one selected.</summary>
        public static void LoadCultureDropDownList(DropDownList list, CultureDropDownTypes displayType, string selectedValue)
        {
            list.Items.Clear();
            foreach (string code in GetLocales(-1).Keys)
            {
                CultureInfo culture = new CultureInfo(code);
                string text = displayType == CultureDropDownTypes.NativeName ? culture.NativeName : displayType == CultureDropDownTypes.EnglishName ? culture.EnglishName : culture.DisplayName;
                list.Items.Add(new ListItem(text, code));
            }
            Select(list, selectedValue);
        }

        /// <summary>The time zones as minutes from UTC (DNN 4's TimeZone values), from the system's zones; the given one selected.</summary>
        public static void LoadTimeZoneDropDownList(DropDownList list, string language, string selectedValue)
        {
            list.Items.Clear();
            SortedDictionary<int, string> zones = new SortedDictionary<int, string>();
            foreach (TimeZoneInfo zone in TimeZoneInfo.GetSystemTimeZones())
            {
                int minutes = (int)zone.BaseUtcOffset.TotalMinutes;
                if (!zones.ContainsKey(minutes))
                {
                    zones.Add(minutes, string.Format("(UTC{0}{1:hh\\:mm}) {2}", minutes < 0 ? "-" : "+", zone.BaseUtcOffset, zone.Id));
                }
            }
            foreach (KeyValuePair<int, string> zone in zones)
            {
                list.Items.Add(new ListItem(zone.Value, zone.Key.ToString()));
            }
            Select(list, selectedValue);
        }

        private static void Select(DropDownList list, string value)
        {
            ListItem item = list.Items.FindByValue(value);
            if (item != null)
            {
                list.ClearSelection();
                item.Selected = true;
            }
        }
    }
}
