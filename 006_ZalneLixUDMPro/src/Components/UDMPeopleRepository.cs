/*
 * Reads and writes the module's People table, along with the custom columns that are added to it
 * at run time. Most queries go through DotNetNuke's DataContext with positional @0, @1 parameters,
 * or call stored procedures whose arguments are passed positionally in the listed order. The
 * schema and custom-data methods build SQL text by concatenation and run it directly. The column
 * methods change the table's shape. The custom insert and update write only the columns that the
 * table-management repository lists for the module, plus a fixed set of built-in ones. Paging
 * methods come in pairs: one returns a page of rows and one returns the count for the same
 * filters.
 */
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Data;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;

namespace ZalneLix.UDM_Pro.Components
{
    public class UDMPeopleRepository : EntityRepository<UDMPeople>, IUDMPeopleRepository, IEntityRepository<UDMPeople>
    {
        /// <summary>
        /// A CategoryId above zero limits the result to that category; zero or negative returns
        /// everyone in the module. Left joins add the company name and the category columns, so
        /// people without a company or category still appear.
        /// </summary>
        public List<UDMPeople> GetPeoples(int CategoryId, int ModuleId)
        {
            List<UDMPeople> People = null;
            // Each method opens its own DataContext in a using block, so the connection is
            // released as soon as its query finishes.
            using (IDataContext ctx = DataContext.Instance())
            {
                if (CategoryId > 0)
                {
                    People = ctx.ExecuteQuery<UDMPeople>(CommandType.Text, @"select p.*, c.CompanyName, cat.* from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People p
                left join {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Company c on p.CompanyId = c.CompanyId
                left join {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Category cat on p.CategoryId = cat.CategoryId
                where p.CategoryId = @0 and p.ModuleId = @1", CategoryId, ModuleId).ToList();
                }
                else
                {
                    People = ctx.ExecuteQuery<UDMPeople>(CommandType.Text, @"select p.*, c.CompanyName, cat.* from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People p
                left join {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Company c on p.CompanyId = c.CompanyId
				left join {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Category cat on p.CategoryId = cat.CategoryId where p.ModuleId = @0", ModuleId).ToList();
                }                
            }

            return People;
        }

        /// <summary>
        /// The procedure receives Take, Skip, SortOrder, OrderBy, Search, ModuleId and CategoryId
        /// in that order, so this argument order must match its parameter list. Rows come back
        /// untyped.
        /// </summary>
        public List<object> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take, int ModuleId, int CategoryId)
        {
            var People = new List<object>();

            using (IDataContext ctx = DataContext.Instance())
            {
                People = ctx.ExecuteQuery<object>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_DataTable", Take, Skip, SortOrder, OrderBy, Search, ModuleId, CategoryId).ToList();
            }

            return People;
        }

        /// <summary>
        /// The count procedure gets only the filter arguments, Search, ModuleId and CategoryId,
        /// with no paging values.
        /// </summary>
        public int CountFilteredData(string Search, int ModuleId, int CategoryId)
        {
            int RecordsCount = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                RecordsCount = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_DataTableCount", Search, ModuleId, CategoryId);
            }

            return RecordsCount;
        }

        /// <summary>
        /// Unlike GetPeoples, this query always filters by category, so a CategoryId of 0 counts
        /// only rows whose CategoryId is 0.
        /// </summary>
        public int CountAllData(int ModuleId, int CategoryId)
        {
            int RecordsCount = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                RecordsCount = ctx.ExecuteSingleOrDefault<int>(CommandType.Text, @"select count(peopleId) from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People where moduleId = @0 and categoryId = @1", ModuleId, CategoryId);
            }

            return RecordsCount;
        }

        /// <summary>
        /// Finds the person at a given OrderId within the module.
        /// </summary>
        public UDMPeople GetPeopleByOrderId(int orderId, int moduleId)
        {
            UDMPeople People = new UDMPeople();
            using (IDataContext ctx = DataContext.Instance())
            {
                People = ctx.ExecuteSingleOrDefault<UDMPeople>(CommandType.Text, "select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People where moduleId = @0 and orderId = @1", moduleId, orderId);
            }

            return People;
        }

        /// <summary>
        /// Sends eighteen arguments to the SearchAll procedure by position: paging and sort, a
        /// free-text search, three filters that each carry a field, an operator and an input value,
        /// then the category name, both module ids and the portal.
        /// </summary>
        public List<object> GetAllPeopleView(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter,
            string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, string categoryName, int moduleId, int currentModuleId, int portalId)
        {
            var People = new List<object>();

            using (IDataContext ctx = DataContext.Instance())
            {
                People = ctx.ExecuteQuery<object>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_SearchAll", Take, Skip, SortOrder, OrderBy, Search, firstFilter, secondFilter, thirdFilter, operatorFirstFilter, operatorSecondFilter, operatorThirdFilter, inputFirstFilter, inpuSecondFilter, inputThirdFilter, categoryName, moduleId, currentModuleId, portalId).ToList();
            }

            return People;
        }

        /// <summary>
        /// Passes the same eighteen arguments as GetAllPeopleView, paging included and in the same
        /// order, so a change to either argument list must be mirrored in the other.
        /// </summary>
        public int CountFilteredPeopleView(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter,
            string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, string categoryName, int moduleId, int currentModuleId, int portalId)
        {
            int RecordsCount = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                RecordsCount = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_SearchAllCount", Take, Skip, SortOrder, OrderBy, Search, firstFilter, secondFilter, thirdFilter, operatorFirstFilter, operatorSecondFilter, operatorThirdFilter, inputFirstFilter, inpuSecondFilter, inputThirdFilter, categoryName, moduleId, currentModuleId, portalId);
            }

            return RecordsCount;
        }

        /// <summary>
        /// A blank or whitespace CategoryName counts everyone in the module. Otherwise only people
        /// whose joined category has exactly that name are counted.
        /// </summary>
        public int CountAllPeopleView(int ModuleId, string CategoryName)
        {
            int RecordsCount = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                if (string.IsNullOrWhiteSpace(CategoryName))
                {
                    RecordsCount = ctx.ExecuteSingleOrDefault<int>(CommandType.Text,
                    @"select count(p.peopleId) from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People p  
                    left join {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Category c on p.CategoryId = c.CategoryId
                    where p.ModuleId = @0", ModuleId);
                }
                else
                {
                    RecordsCount = ctx.ExecuteSingleOrDefault<int>(CommandType.Text,
                    @"select count(p.peopleId) from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People p  
                    left join {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Category c on p.CategoryId = c.CategoryId
                    where p.ModuleId = @0 and c.CategoryName = @1", ModuleId, CategoryName);
                }                
            }

            return RecordsCount;
        }

        /// <summary>
        /// peopleId is an int, so concatenating it yields a numeric literal. The reader from
        /// ExecuteSQL is loaded into a new DataTable, which has no rows when the id is unknown.
        /// </summary>
        public DataTable GetPeopleDT(int peopleId)
        {
            DataTable dt = new DataTable();
            string Query = "select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People where PeopleId = " + peopleId;
            var results = DataProvider.Instance().ExecuteSQL(Query);
            dt.Load(results);

            return dt;
        }

        /// <summary>
        /// Adds a custom NVARCHAR column of the given length. Each ] in the name is doubled so the
        /// name stays inside the brackets; for example a]b becomes [a]]b].
        /// </summary>
        public void AddNewColumn(string ColumnName, int ColumnLength)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.Text, "ALTER TABLE {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People ADD [" + ColumnName?.Replace("]", "]]") + "] NVARCHAR(" + ColumnLength + ")");
            }
        }

        /// <summary>
        /// Changes the length of an existing custom column and keeps it NVARCHAR, using the same
        /// bracket escaping as AddNewColumn.
        /// </summary>
        public void EditColumn(string ColumnName, int ColumnLength)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.Text, "ALTER TABLE {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People ALTER COLUMN [" + ColumnName?.Replace("]", "]]") + "] NVARCHAR(" + ColumnLength + ")");
            }
        }

        /// <summary>
        /// Renames the column through sp_rename, with the old name qualified as table.column.
        /// Single quotes are doubled in both names because they sit inside string literals.
        /// </summary>
        public void EditColumnName(string OldColumnName, string NewColumnName)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.Text, "exec sp_rename '{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People." + OldColumnName?.Replace("'", "''") + "', '" + NewColumnName?.Replace("'", "''") + "'");
            }
        }

        /// <summary>
        /// Drops the column together with all of its stored values.
        /// </summary>
        public void DeleteColumn(string ColumnName)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.Text, "ALTER TABLE {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People DROP COLUMN [" + ColumnName?.Replace("]", "]]") + "]");
            }
        }

        /// <summary>
        /// Looks the column up in INFORMATION_SCHEMA by a table name that includes the object
        /// qualifier but not the owner. No matching row gives a null or blank value, which is
        /// reported as false.
        /// </summary>
        public bool CheckIfColumnExist(string ColumnName)
        {
            string ColumnValue = "";
            using (IDataContext ctx = DataContext.Instance())
            {
                ColumnValue = ctx.ExecuteSingleOrDefault<string>(CommandType.Text,
                    @"SELECT COLUMN_NAME
                    FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_NAME = N'{objectQualifier}ZalneLix_UDM_Pro_People'
			        and COLUMN_NAME = @0", ColumnName);
            }

            if (string.IsNullOrWhiteSpace(ColumnValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// data is a key/value list. Only keys that exactly match a known column name are written,
        /// other keys are ignored, and when a key appears twice the first value wins.
        /// </summary>
        public void InsertCustomData(List<DictClass> data, int moduleId)
        {
            UDMTableManagementRepository repo = new UDMTableManagementRepository();

            string Query = @"INSERT INTO {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People (";
            string queryValues = " VALUES (";

            List<string> columnsList = repo.GetItems().Where(q => q.ModuleId == moduleId).Select(q => q.ColumnName).ToList();

            // These built-in columns are not taken from the table-management list, so they are
            // appended here to make them writable too.
            columnsList.Add("Photo");
            columnsList.Add("OrderId");
            columnsList.Add("DnnUserId");
            columnsList.Add("ModuleId");
            columnsList.Add("LAT");
            columnsList.Add("LNG");
            columnsList.Add("CategoryId");

            for (int i = 0; i < columnsList.Count(); i++)
            {
                if (data.Where(q => q.Key == columnsList[i]).Any())
                {
                    Query += "[" + columnsList[i]?.Replace("]", "]]") + "],";

                    string Value = data.Where(q => q.Key == columnsList[i]).Select(q => q.Value).FirstOrDefault();

                    if (columnsList[i] != "OrderId" || columnsList[i] != "DnnUserId" || columnsList[i] != "ModuleId" || columnsList[i] != "LAT" || columnsList[i] != "LNG" || columnsList[i] != "CategoryId")
                    {
                        // Single quotes inside the value are doubled, so O'Neil is written as
                        // 'O''Neil'.
                        queryValues += "'" + Value?.Replace("'", "''") + "',";
                    }
                    else
                    {
                        queryValues += Value + ",";
                    }
                }

            }


            // Each loop step ends with a comma, and Remove drops the last one before the closing
            // parenthesis, so ([Name],[Photo], becomes ([Name],[Photo]).
            Query = Query.Remove(Query.Length - 1) + ")";
            queryValues = queryValues.Remove(queryValues.Length - 1) + ")";
            // The column list and the value list are joined into one INSERT statement and run as a
            // script without parameters.
            DataProvider.Instance().ExecuteScript(Query + queryValues);
        }

        /// <summary>
        /// Uses the same column selection as InsertCustomData, but emits [Column] = value pairs
        /// separated by commas.
        /// </summary>
        public void UpdateCustomData(List<DictClass> data, int moduleId)
        {
            UDMTableManagementRepository repo = new UDMTableManagementRepository();
            string Query = @"UPDATE {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People SET ";

            List<string> columnsList = repo.GetItems().Where(q => q.ModuleId == moduleId).Select(q => q.ColumnName).ToList();

            columnsList.Add("Photo");
            columnsList.Add("OrderId");
            columnsList.Add("DnnUserId");
            columnsList.Add("ModuleId");
            columnsList.Add("LAT");
            columnsList.Add("LNG");
            columnsList.Add("CategoryId");

            for (int i = 0; i < columnsList.Count(); i++)
            {
                if (data.Where(q => q.Key == columnsList[i]).Any())
                {
                    Query += "[" + columnsList[i]?.Replace("]", "]]") + "] = ";

                    string Value = data.Where(q => q.Key == columnsList[i]).Select(q => q.Value).FirstOrDefault();

                    if (columnsList[i] != "OrderId" || columnsList[i] != "DnnUserId" || columnsList[i] != "ModuleId" || columnsList[i] != "LAT" || columnsList[i] != "LNG" || columnsList[i] != "CategoryId")
                    {
                        Query += "'" + Value?.Replace("'", "''") + "',";
                    }
                    else
                    {
                        Query += Value + ",";
                    }
                }

            }

            // The target row is the first EntityId or PeopleId entry in data order, quoted like
            // the other values, so PeopleId 42 gives WHERE PeopleId = '42'.
            Query = Query.Remove(Query.Length - 1) + " WHERE PeopleId = '" + data.Where(q => q.Key == "EntityId" || q.Key == "PeopleId").Select(q => q.Value).FirstOrDefault()?.Replace("'", "''") + "'";
            DataProvider.Instance().ExecuteScript(Query);
        }

        /// <summary>
        /// Reads the full row, custom columns included, as a dynamic object; when no row matches,
        /// the default null is returned.
        /// </summary>
        public dynamic GetPeopleCustomDataByPeopleId(int peopleId)
        {
            ExpandoObject data = new ExpandoObject();
            using (IDataContext ctx = DataContext.Instance())
            {
                data = ctx.ExecuteSingleOrDefault<dynamic>(CommandType.Text, "select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People where PeopleId = @0", peopleId);
            }

            return data;
        }

        /// <summary>
        /// Same row lookup, keyed by the linked DotNetNuke user id instead of PeopleId.
        /// </summary>
        public dynamic GetPeopleCustomDataByUserId(int userId)
        {
            ExpandoObject data = new ExpandoObject();
            using (IDataContext ctx = DataContext.Instance())
            {
                data = ctx.ExecuteSingleOrDefault<dynamic>(CommandType.Text, "select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_People where DnnUserId = @0", userId);
            }

            return data;
        }

        /// <summary>
        /// Sixteen arguments go to the user search procedure by position; portalId and rolesIds
        /// come last, with the role ids passed as a single string.
        /// </summary>
        public List<object> GetAllUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter,
            string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string rolesIds)
        {
            var Users = new List<object>();

            using (IDataContext ctx = DataContext.Instance())
            {
                Users = ctx.ExecuteQuery<object>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_SearchAllUsers", Take, Skip, SortOrder, OrderBy, Search, firstFilter, secondFilter, thirdFilter, operatorFirstFilter, operatorSecondFilter, operatorThirdFilter, inputFirstFilter, inpuSecondFilter, inputThirdFilter, portalId, rolesIds).ToList();
            }

            return Users;
        }

        /// <summary>
        /// Mirrors the sixteen arguments of GetAllUsers in the same order, paging included.
        /// </summary>
        public int CountFilteredUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter,
            string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string rolesIds)
        {
            int RecordsCount = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                RecordsCount = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_SearchAllUsersCount", Take, Skip, SortOrder, OrderBy, Search, firstFilter, secondFilter, thirdFilter, operatorFirstFilter, operatorSecondFilter, operatorThirdFilter, inputFirstFilter, inpuSecondFilter, inputThirdFilter, portalId, rolesIds);
            }

            return RecordsCount;
        }

        /// <summary>
        /// Only portalId is sent, so search, filter and role arguments play no part in this total.
        /// </summary>
        public int CountAllUsers(int portalId)
        {
            int RecordsCount = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                RecordsCount = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_SearchAllCountAllUsers", portalId);
            }

            return RecordsCount;
        }

        /// <summary>
        /// Lists every column name of the People table, the built-in ones included, in the order
        /// INFORMATION_SCHEMA returns them.
        /// </summary>
        public List<string> GetCustomDataColumns()
        {
            List<string> columns = new List<string>();
            using (IDataContext ctx = DataContext.Instance())
            {
                columns = ctx.ExecuteQuery<string>(CommandType.Text, @"SELECT COLUMN_NAME
                    FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_NAME = N'{objectQualifier}ZalneLix_UDM_Pro_People'").ToList();
            }

            return columns;
        }
    }
}
