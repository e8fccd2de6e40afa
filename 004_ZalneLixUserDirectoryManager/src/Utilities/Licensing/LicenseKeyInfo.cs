/*
 * Wraps the license key in a serializable object that RegisteredLicenseMonitorEx saves and loads
 * through Utils.Serialize and Utils.Deserialize.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;
using ZalneLix.UserDirectoryManager.Data;
using ZalneLix.UserDirectoryManager.Utilities;

namespace ZalneLix.UserDirectoryManager.Utilities.Licensing
{
	[Serializable]
	public class LicenseKeyInfo
	{


		public string LicenseKey { get; set; }		
		public LicenseKeyInfo()
		{
			

		}
	}
}
