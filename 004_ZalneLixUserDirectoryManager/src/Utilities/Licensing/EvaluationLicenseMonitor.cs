/*
 * Tracks an evaluation period by keeping first-use and last-use UTC dates in a TripleDES-encrypted
 * XML file in machine-level isolated storage. The constructor reads the file, checks the clock
 * against the last recorded use, and writes the dates back. ReadData must run first, because it
 * creates the store and cipher that WriteData and DeleteData use. Read and write failures are
 * swallowed, which leaves both dates at the current time when nothing could be read.
 */
using System;
using System.IO;
using System.Xml;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Globalization;

namespace ZalneLix.UserDirectoryManager.Utilities.Licensing
{
	public class EvaluationLicenseMonitor: IDisposable
	{
		#region Constants
		private static byte[] _desKey = new byte[] {1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24};
		private static byte[] _desIV = new byte[] {1, 2, 3, 4, 5, 6, 7, 8};
		#endregion

		#region Private Variables
		private TripleDESCryptoServiceProvider _tripleDes;
		private IsolatedStorageFile _isoStore;	

		private DateTime _firstUseDate;
		private DateTime _lastUseDate;


		private bool _invalid = false;
		#endregion

		#region Construction
		public EvaluationLicenseMonitor()
		{
			_firstUseDate = DateTime.UtcNow;
			_lastUseDate = _firstUseDate;


			try 
			{
				ReadData("SEOSM.evl", ref _firstUseDate, ref _lastUseDate);
			}
			catch  
			{}

			// Hours since the last recorded use: below -6 means the clock now reads well before
			// that use, and the instance is marked invalid. Above 24, e.g. 30, the saved last-use
			// date moves to now. Anything in between keeps the stored date, and _lastUseDate
			// itself is not advanced in memory.
			double hours = DateTime.UtcNow.Subtract(_lastUseDate).TotalHours;

			DateTime date2Save = _lastUseDate;

			if(hours < -6) 
			{
				_invalid = true;  
			}
			else if(hours > 24) 
			{
				date2Save = DateTime.UtcNow; 
			}


			try 
			{
				WriteData("SEOSM.evl", _firstUseDate, date2Save);
			}
			catch  
			{}
		}
		#endregion

		#region Public Properties
		public bool Invalid 
		{
			get 
			{
				return _invalid;  
			}
		}

		public DateTime FirstUseDate 
		{
			get 
			{
				return _firstUseDate; 
			}
		}

		public DateTime LastUseDate 
		{
			get 
			{
				return _lastUseDate; 
			}
		}

		public int DaysInUse
		{
			get
			{
				// Whole elapsed days plus one, so the first day counts as 1; 36 hours after first
				// use gives 1 + 1 = 2.
				return DateTime.UtcNow.Subtract(_firstUseDate).Days + 1;
			}
		}
		#endregion


		#region Protected Methods
		protected void ReadData(string productId, ref DateTime firstUseDate, ref DateTime lastUseDate)
		{

			_isoStore = IsolatedStorageFile.GetMachineStoreForDomain();
			_tripleDes = new TripleDESCryptoServiceProvider(); 

			_tripleDes.Key = _desKey;
			_tripleDes.IV = _desIV;

			if(_isoStore.GetFileNames(productId).Length != 0)
			{ 
				using(IsolatedStorageFileStream fs = new IsolatedStorageFileStream(productId, FileMode.Open, _isoStore)) 
				{
					using(CryptoStream cs = new CryptoStream(fs, _tripleDes.CreateDecryptor(), CryptoStreamMode.Read))
					{
						using(XmlTextReader xtr = new XmlTextReader(cs, XmlNodeType.Element, null)) 
						{

							xtr.ReadStartElement("EvaluationData");

							// Dates are parsed with the invariant culture, matching how WriteData
							// formats them, so the file reads the same under any server culture.
							firstUseDate = DateTime.Parse(xtr.ReadElementString("FirstUseDate"), CultureInfo.InvariantCulture);
							lastUseDate = DateTime.Parse(xtr.ReadElementString("LastUseDate"), CultureInfo.InvariantCulture);

							xtr.ReadEndElement();
						}
					}
				}
			}
		}

		protected void WriteData(string productId, DateTime firstUseDate, DateTime lastUseDate)
		{
			using(IsolatedStorageFileStream fs = new IsolatedStorageFileStream(productId, FileMode.OpenOrCreate, _isoStore))
			{
				using(CryptoStream cs = new CryptoStream(fs, _tripleDes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					using(XmlTextWriter xtw = new XmlTextWriter(cs, System.Text.Encoding.UTF8))
					{
						xtw.WriteStartElement("EvaluationData");
						
						xtw.WriteElementString("FirstUseDate", firstUseDate.ToString(CultureInfo.InvariantCulture));
						xtw.WriteElementString("LastUseDate", lastUseDate.ToString(CultureInfo.InvariantCulture));						

						xtw.WriteEndElement();
					}
				}
			}
		}

		protected void DeleteData(string productId) 
		{
			_isoStore.DeleteFile(productId);
		}


		#endregion



		#region IDisposable Members

		public void Dispose()
		{
			_isoStore.Close();
		}

		#endregion
	}
}
