using System;
using ZalneLix.QueryManager;
using ZalneLix.QueryManager.Data;

namespace ZalneLix.QM.Tools
{
	/// <summary>
	/// The module's global settings (ZalneLix_QM_GlobalOptions), by name; a setting never saved
	/// reads as its default from Consts.
	/// </summary>
	public abstract class GlobalSettingsController
	{
		public static string GetSettingValue(string settingName)
		{
			GlobalOptionsInfo setting = new GlobalOptionsController().GetItem(settingName);
			if (setting != null)
			{
				return setting.SettingValue;
			}
			string defaultValue = null;
			Consts._c_Sett_Default_Values.TryGetValue(settingName, out defaultValue);
			return defaultValue;
		}

		public static void SetSettingValue(string settingName, string settingValue)
		{
			GlobalOptionsController ctl = new GlobalOptionsController();
			GlobalOptionsInfo setting = new GlobalOptionsInfo();
			setting.SettingName = settingName;
			setting.SettingValue = settingValue;
			if (ctl.GetItem(settingName) == null)
			{
				ctl.Add(setting);
			}
			else
			{
				ctl.Update(setting);
			}
		}
	}
}
