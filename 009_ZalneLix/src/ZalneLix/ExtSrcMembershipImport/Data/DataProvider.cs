/*
 * Abstract data contract for the module. It declares each storage operation that
 * ExtSrcMembershipImportController uses, a concrete subclass implements them, and callers reach it
 * through the static Instance method.
 */
using System.Data;

namespace ZalneLix.ExtSrcMembershipImport.Data
{
	public abstract class DataProvider
	{
		private static DataProvider objProvider = null; 

		public abstract IDataReader ListExtSrcMembershipImport();
		public abstract IDataReader GetExtSrcMembershipImportByModules(int ModuleId);
		public abstract IDataReader GetExtSrcMembershipImport(int ItemID,int ModuleId);
		public abstract int AddExtSrcMembershipImport(int ModuleId,string Field1);
		public abstract void UpdateExtSrcMembershipImport(int ItemId,string Field1);
		public abstract void DeleteExtSrcMembershipImport(int ItemID);



		private static void CreateProvider()
		{
			objProvider = null; 
		}

		public static DataProvider Instance()
		{
			return objProvider;
		}

	}
}
