/*
 * Tracks the first and last use times of an evaluation in an encrypted "SEOSM.evl" file, kept in
 * machine-scoped isolated storage for the app domain. The constructor starts both dates at the
 * current UTC time and replaces them from the file when it can be read. It marks the instance
 * Invalid when the stored last use lies more than six hours ahead of the clock, then writes the
 * dates back. ReadData creates the store and the TripleDES provider that WriteData, DeleteData and
 * Dispose rely on, so it must run first. The file holds XML with an EvaluationData root containing
 * FirstUseDate and LastUseDate in invariant culture.
 */
namespace ZalneLix.SEO.SiteMap.Utils.Licensing {
	
	using System;
	using System.Security.Cryptography;
	using System.IO.IsolatedStorage;
	using System.Xml;
	using System.Text;
	using System.Globalization;
	
	
	public class EvaluationLicenseMonitor : System.IDisposable {
		
		private static System.Byte[] _desKey = new byte[] {1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24};// 24 bytes
		
		private static System.Byte[] _desIV = new byte[] {1, 2, 3, 4, 5, 6, 7, 8};// 8 bytes
		
		private TripleDESCryptoServiceProvider _tripleDes;
		
		private IsolatedStorageFile _isoStore;
		
		private DateTime _firstUseDate;
		
		private DateTime _lastUseDate;
		
		private bool _invalid;
		
		public EvaluationLicenseMonitor() {
			_firstUseDate = System.DateTime.UtcNow;
			_lastUseDate = _firstUseDate;
			//try to read data from isolated storage
			try {
				// A missing or unreadable file is ignored, which leaves both dates at the current
				// time.
				ReadData("SEOSM.evl", ref _firstUseDate, ref _lastUseDate);
			}
			catch (System.Exception) {
			}
			// Examples: a stored last use 8 hours in the future gives -8 and sets Invalid. One 30
			// hours ago gives 30 and is replaced by now. Anything in between is written back
			// unchanged, so the stored last use advances only after a gap of more than 24 hours.
			double hours = System.DateTime.UtcNow.Subtract(_lastUseDate).TotalHours;
			DateTime lastUseDate = _lastUseDate;
			if ((hours < -6.0)) {
				_invalid = true;
			}
			else {
				if ((hours > 24.0)) {
					//somebody moved the computer's clock ahead more than 24 hours, assume this is an honest mistake
					lastUseDate = System.DateTime.UtcNow;
				}
			}
			// The write runs even when the instance is Invalid, and write errors are ignored.
			try {
				WriteData("SEOSM.evl", _firstUseDate, lastUseDate);
			}
			catch (System.Exception) {
			}
		}
		
		public bool Invalid {
			get {
				return _invalid;
			}
		}
		
		public DateTime FirstUseDate {
			get {
				return _firstUseDate;
			}
		}
		
		public DateTime LastUseDate {
			get {
				return _lastUseDate;
			}
		}
		
		public int DaysInUse {
			get {
				// This is whole days since first use plus one. The first day gives 1, and 36 hours
				// after first use gives 2.
				return checked((System.DateTime.UtcNow.Subtract(_firstUseDate).Days + 1));
			}
		}
		
		protected void ReadData(string productId, ref System.DateTime firstUseDate, ref System.DateTime lastUseDate) {
			// The store and provider are kept in fields so the later writes and Dispose use the
			// same objects.
			_isoStore = IsolatedStorageFile.GetMachineStoreForDomain();
			_tripleDes = new TripleDESCryptoServiceProvider();
			_tripleDes.Key = _desKey;
			_tripleDes.IV = _desIV;
			// When the file is absent, the ref dates are left as the caller set them.
			if ((_isoStore.GetFileNames(productId).Length > 0)) {
				using (System.IO.IsolatedStorage.IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(productId, System.IO.FileMode.Open, _isoStore)) {
					using (System.Security.Cryptography.CryptoStream cryptoStream = new CryptoStream(fileStream, _tripleDes.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read)) {
						using (System.Xml.XmlTextReader xmlTextReader = new System.Xml.XmlTextReader(cryptoStream, XmlNodeType.Element, null)) {
							xmlTextReader.ReadStartElement("EvaluationData");
							// Elements are read in the same order WriteData writes them;
							// ReadElementString requires that order.
							firstUseDate = System.DateTime.Parse(xmlTextReader.ReadElementString("FirstUseDate"), CultureInfo.InvariantCulture);
							lastUseDate = System.DateTime.Parse(xmlTextReader.ReadElementString("LastUseDate"), CultureInfo.InvariantCulture);
							xmlTextReader.ReadEndElement();
						}
					}
				}
			}
		}
		
		protected void WriteData(string productId, System.DateTime firstUseDate, System.DateTime lastUseDate) {
			// FileMode.Create replaces any earlier file, so it always holds just the latest pair
			// of dates.
			using (System.IO.IsolatedStorage.IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(productId, System.IO.FileMode.Create, _isoStore)) {
				using (System.Security.Cryptography.CryptoStream cryptoStream = new CryptoStream(fileStream, _tripleDes.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write)) {
					using (System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(cryptoStream, Encoding.UTF8)) {
						xmlTextWriter.WriteStartElement("EvaluationData");
						xmlTextWriter.WriteElementString("FirstUseDate", firstUseDate.ToString(CultureInfo.InvariantCulture));
						xmlTextWriter.WriteElementString("LastUseDate", lastUseDate.ToString(CultureInfo.InvariantCulture));
						xmlTextWriter.WriteEndElement();
					}
				}
			}
		}
		
		protected void DeleteData(string productId) {
			_isoStore.DeleteFile(productId);
		}
		
		public void Dispose() {
			_isoStore.Close();
		}
	}
}
