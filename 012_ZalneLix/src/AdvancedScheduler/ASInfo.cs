/*
 * Carries one stored schedule entry: its timing setting in StartingParams, the next due time,
 * whether it is enabled, which class to run with which parameters, and the last error text.
 * ASControl fills it from database rows through CBO and passes its properties to the data provider
 * when saving.
 */
using System;
using System.Xml.Serialization;

using DotNetNuke.Common.Utilities;


namespace ZalneLix.AdvancedScheduler
{
	public class ASInfo
	{
		/// <summary>
		/// Starts as the null-integer sentinel until an id is assigned.
		/// </summary>
		private int mScheduleId = Null.NullInteger;
		private string mStartingParams;
		private DateTime mNextStart;
		private bool mEnabled;
		private string mObjectParams;
		private string mObjectClassPath;
		private string mObjectAssemblyName;
		private string mErrorMessage;
        private string _ActionName;
        private string _QueryName;


		public int ScheduleId
		{
			get { return mScheduleId;}
			set { mScheduleId=value;}
		}
 
		public string StartingParams 
		{
			get { return mStartingParams;}
			set { mStartingParams=value;}
		}
 
		public DateTime NextStart 
		{
			get { return mNextStart;}
			set { mNextStart=value;}
		}
 
		public bool Enabled 
		{
			get { return mEnabled;}
			set { mEnabled=value;}
		}
 
		public string ObjectParams 
		{
			get { return mObjectParams;}
			set { mObjectParams=value;}
		}
 
		public string ObjectClassPath 
		{
			get { return mObjectClassPath;}
			set { mObjectClassPath=value;}
		}
 
		public string ObjectAssemblyName 
		{
			get { return mObjectAssemblyName;}
			set { mObjectAssemblyName=value;}
		}
 
		public string ErrorMessage 
		{
			get { return mErrorMessage;}
			set { mErrorMessage=value;}
		}

		/// <summary>
		/// Two entries are equal when their ScheduleId matches, whatever their other fields hold;
		/// GetHashCode uses the same id, so hashed collections agree with Equals.
		/// </summary>
		public override bool Equals(Object obj)
		{
			//Check for null and compare run-time types.
			if (obj == null || GetType() != obj.GetType()) 
				return false;

			ASInfo comp = (ASInfo) obj;
			return mScheduleId.Equals(comp.ScheduleId);
		}
		public override int GetHashCode() 
		{ 
			return mScheduleId.GetHashCode(); 
		}

        /// <summary>
        /// ASControl's Add and Update send neither ActionName nor QueryName to the provider.
        /// </summary>
        public string ActionName
        {
            get => _ActionName;
            set => _ActionName = value;
        }

        public string QueryName
        {
            get => _QueryName;
            set => _QueryName = value;
        }
    }
}
