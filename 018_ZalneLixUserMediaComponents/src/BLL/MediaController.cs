/*
 * Calls the media stored procedures through SqlHelper and maps each result set onto MediaInfo with
 * CBO. Reads take keys, and writes take a MediaInfo or an ID.
 */
namespace ZalneLix.UserMediaComponents.BLL
{
    using System;
    using System.Collections;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Data;
    using Microsoft.ApplicationBlocks.Data;

    /// <summary>
    /// Reads and writes the users' media items (table ZalneLix_UMC_Media) through its stored procedures.
    /// </summary>
    public class MediaController
    {
        /// <summary>
        /// Prefixes the procedure name with the provider's database owner and object qualifier;
        /// "dbo." and "dnn_" give "dbo.dnn_ZalneLix_UMC_GetMedia".
        /// </summary>
        private static string procedure(string name)
        {
            return DataProvider.Instance().DatabaseOwner + DataProvider.Instance().ObjectQualifier + name;
        }

        public ArrayList GetMedias(int userID, int type)
        {
            // SqlHelper assigns these values to the procedure's parameters by position, so their
            // order must follow the procedure's parameter list.
            return CBO.FillCollection(SqlHelper.ExecuteReader(DataProvider.Instance().ConnectionString, procedure("ZalneLix_UMC_GetMedias"), userID, type), typeof(MediaInfo));
        }

        public MediaInfo GetMedia(int mediaID)
        {
            return (MediaInfo)CBO.FillObject(SqlHelper.ExecuteReader(DataProvider.Instance().ConnectionString, procedure("ZalneLix_UMC_GetMedia"), mediaID), typeof(MediaInfo));
        }

        public MediaInfo GetMediaByItem(int userID, int type, string item)
        {
            return (MediaInfo)CBO.FillObject(SqlHelper.ExecuteReader(DataProvider.Instance().ConnectionString, procedure("ZalneLix_UMC_GetMediaByItem"), userID, type, item), typeof(MediaInfo));
        }

        public int AddMedia(MediaInfo media)
        {
            // The scalar the procedure returns becomes the result; Convert.ToInt32 turns a null
            // scalar into 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DataProvider.Instance().ConnectionString, procedure("ZalneLix_UMC_AddMedia"), media.UserID, media.Source, media.Type, media.Title, media.Item));
        }

        public void DeleteMedia(int mediaID)
        {
            SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, procedure("ZalneLix_UMC_DeleteMedia"), mediaID);
        }
    }
}
