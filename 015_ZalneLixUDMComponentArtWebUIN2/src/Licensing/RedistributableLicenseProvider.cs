using System;
using System.ComponentModel;

namespace ZalneLix.UDM.ComponentArt.Licensing.Providers
{
	/// <summary>
	/// The licence provider that the Grid names. No licence ships with the project, so it grants none: a
	/// LicenseManager.Validate on a Grid fails.
	/// </summary>
	public class RedistributableLicenseProvider : LicenseProvider
	{
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return null;
		}
	}
}
