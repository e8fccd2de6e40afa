/*
 * Business layer for the module's stored items. Each method forwards to the shared DataProvider
 * instance. DotNetNuke's CBO maps the readers it returns into ExtSrcMembershipImportInfo objects,
 * matching columns to properties by name.
 */
using System.Collections;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Search;

namespace ZalneLix.ExtSrcMembershipImport.Business
{
	public class ExtSrcMembershipImportController : ISearchable, IPortable
	{
		public ArrayList List()
		{
			return CBO.FillCollection(Data.DataProvider.Instance().ListExtSrcMembershipImport(), typeof(ExtSrcMembershipImportInfo));
		}

		public ArrayList GetByModules(int ModuleId)
		{
			return CBO.FillCollection(Data.DataProvider.Instance().GetExtSrcMembershipImportByModules(ModuleId), typeof(ExtSrcMembershipImportInfo));
		}

		public ExtSrcMembershipImportInfo Get(int ItemId, int ModuleId)
		{
			return (ExtSrcMembershipImportInfo) CBO.FillObject(Data.DataProvider.Instance().GetExtSrcMembershipImport(ItemId, ModuleId), typeof(ExtSrcMembershipImportInfo));
		}

		/// <summary>
		/// Only ModuleId and Field1 are passed to the provider, and the int it returns is handed
		/// back unchanged.
		/// </summary>
		public int Add(ExtSrcMembershipImportInfo objExtSrcMembershipImport)
		{
			return Data.DataProvider.Instance().AddExtSrcMembershipImport(objExtSrcMembershipImport.ModuleId, objExtSrcMembershipImport.Field1);
		}

		/// <summary>
		/// Update keys on ItemId and writes only Field1; ModuleId is not sent.
		/// </summary>
		public void Update(ExtSrcMembershipImportInfo objExtSrcMembershipImport)
		{
			Data.DataProvider.Instance().UpdateExtSrcMembershipImport(objExtSrcMembershipImport.ItemId, objExtSrcMembershipImport.Field1);
		}
		
		public void Delete(int ItemId)
		{	
			Data.DataProvider.Instance().DeleteExtSrcMembershipImport(ItemId);
		}

        #region Optional Interfaces

		/// <summary>
		/// ISearchable and IPortable are the DotNetNuke interfaces through which the platform asks
		/// a module for search items and for export or import content.
		/// </summary>
		public SearchItemInfoCollection GetSearchItems(ModuleInfo ModInfo)
		{
			return null;
		}

		public string ExportModule(int ModuleID)
		{
			return null;
		}

		public void ImportModule(int ModuleID, string Content, string Version, int UserId)
		{
		}
        #endregion
	}
}
