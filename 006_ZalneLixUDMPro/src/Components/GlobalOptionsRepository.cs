/*
 * Reads and writes named option values per module in the GlobalOptions table, on top of the
 * generic entity repository. SaveData always inserts and UpdateData always updates, and neither
 * checks whether a row exists. A caller therefore checks GetOption first, since inserting twice
 * leaves duplicate rows and updating a missing row changes nothing. Both write methods always
 * return 0, whatever happened.
 */
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Data.PetaPoco;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

namespace ZalneLix.UDM_Pro.Components
{
    public class GlobalOptionsRepository : EntityRepository<GlobalOptions>, IGlobalOptionsRepository
    {
        public int SaveData(int ModuleId, string OptionName, string Value)
        {
            int result = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                // Parameters bind in order: @0 is OptionName, @1 is Value and @2 is ModuleId.
                ctx.Execute(CommandType.Text, @"insert into {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_GlobalOptions (Name, Value, ModuleId)
                values (@0, @1, @2)",
                OptionName, Value, ModuleId);
            }
                                    return result;
        }

        public int UpdateData(int ModuleId, string OptionName, string Value)
        {
            int result = 0;
            using (IDataContext ctx = DataContext.Instance())
            {
                // Here @0 is Value, @1 is ModuleId and @2 is OptionName; when no row matches, no
                // row changes and no error is raised.
                ctx.Execute(CommandType.Text, @"update {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_GlobalOptions
                SET Value = @0 where ModuleId = @1 and Name = @2",
                    Value, ModuleId, OptionName);
            }
            
            return result;
        }

        public GlobalOptions GetOption(int ModuleId, string OptionName)
        {
            // This instance is always replaced; FirstOrDefault gives null when no row matches, so
            // callers get null rather than an empty option.
            GlobalOptions result = new GlobalOptions();
            using (IDataContext ctx = DataContext.Instance())
            {
                result = ctx.ExecuteQuery<GlobalOptions>(CommandType.Text, @"select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_GlobalOptions 
                    where ModuleId = @0 and Name = @1",
                    ModuleId, OptionName).FirstOrDefault();
            }
            return result;
        }
    }
}
