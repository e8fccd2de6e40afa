/*
 * Provides data access for import-user records. Add and Update pass an info object's fields to the
 * shared DataProvider singleton in the order its methods expect, and GetItem maps one returned row
 * back into an info object.
 */
using System;
using DotNetNuke.Common.Utilities;

using ZalneLix.UMS.DAL;

namespace ZalneLix.UMS.BLL
{
	public class ZalneLix_UMS_ImportUsersController
	{

		public int Add(ZalneLix_UMS_ImportUsersInfo zalneLix_UMS_ImportUsers)
		{
                return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_ImportUsersAdd(zalneLix_UMS_ImportUsers.UserId, zalneLix_UMS_ImportUsers.UserName, zalneLix_UMS_ImportUsers.UserData, zalneLix_UMS_ImportUsers.IsImported, zalneLix_UMS_ImportUsers.CreateStatusLog, zalneLix_UMS_ImportUsers.ImportId, zalneLix_UMS_ImportUsers.IsUserExists, zalneLix_UMS_ImportUsers.UserImportInfo));
		}


        /// <summary>
        /// Only ImportUserId and the four status fields reach the provider. Changes to UserId,
        /// UserName, UserData or ImportId on the passed object are not saved by this call.
        /// </summary>
        public void Update(ZalneLix_UMS_ImportUsersInfo zalneLix_UMS_ImportUsers)
		{
                DataProvider.Instance().ZalneLix_UMS_ImportUsersUpdate(zalneLix_UMS_ImportUsers.ImportUserId, zalneLix_UMS_ImportUsers.IsImported, zalneLix_UMS_ImportUsers.CreateStatusLog, zalneLix_UMS_ImportUsers.IsUserExists, zalneLix_UMS_ImportUsers.UserImportInfo);
		}

        public ZalneLix_UMS_ImportUsersInfo GetItem(int ImportUserId)
		{
            ZalneLix_UMS_ImportUsersInfo item = null;
            System.Data.IDataReader dr = null;
			try
			{
                    dr = DataProvider.Instance().ZalneLix_UMS_ImportUsersGet(ImportUserId);
                    item = CBO.FillObject<ZalneLix_UMS_ImportUsersInfo>(dr);
			}
			finally
			{
				// Runs even when FillObject throws, so the reader is closed before the exception
				// propagates.
				if (dr != null) 
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
			}
			return item;
		}


	}

}
