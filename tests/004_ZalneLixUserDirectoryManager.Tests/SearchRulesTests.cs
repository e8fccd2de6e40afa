using System.Collections;
using System.Data;
using System.Linq;
using DotNetNuke.Entities.Modules;
using Xunit;
using ZalneLix.UserDirectoryManager.Utilities;

namespace ZalneLix.UserDirectoryManager.Tests
{
    /// <summary>
    /// The search the views and services rest on: the criteria read from a request, and the user query (criteria joined
    /// by the module's operator, its role filters, sorting, paging and the record count), through the part's own classes.
    /// </summary>
    [Collection("UserDirectory")]
    public class SearchRulesTests
    {
        private readonly UserDirectoryTests.DirectorySite _site;

        public SearchRulesTests(UserDirectoryTests.DirectorySite site)
        {
            _site = site;
        }

        /// <summary>The user names of one page of the search, as the grid's service asks for it; the count of all found.</summary>
        private string[] Search(ModuleInfo module, string request, string mainOperator, int page, int size, string order, string orderType, string direction, out int count)
        {
            SearchWork work = new SearchWork { TabModuleId = module.TabModuleID, Request = request, MainOperator = mainOperator, Page = page, Size = size,
                Order = order, OrderType = orderType, Direction = direction };
            object[] found = (object[])_site.RunInWebApp(work.Run);
            count = (int)found[1];
            return (string[])found[0];
        }

        /// <summary>The search run in the web application, as the grid's service runs it.</summary>
        [System.Serializable]
        private class SearchWork
        {
            public int TabModuleId;
            public string Request;
            public string MainOperator;
            public int Page;
            public int Size;
            public string Order;
            public string OrderType;
            public string Direction;

            public object Run()
            {
                string[] names = new string[3];
                string[] values = new string[3];
                string[] operators = new string[3];
                int[] kinds = new int[3];
                string[] criteria = Request.Split('|');
                for (int i = 0; i < criteria.Length && i < 3; i++)
                {
                    Utils.SetSearchVariables(criteria[i], ref names[i], ref values[i], ref operators[i], ref kinds[i], "en-US");
                }
                int recordCount = 0;
                DataProvider provider = DataProvider.Instance();
                IDataReader reader = provider.MDPro_GetUsersQuick(1, names[0], values[0], kinds[0], operators[0], names[1], values[1], kinds[1], operators[1],
                    names[2], values[2], kinds[2], operators[2], MainOperator, Page, Size, TabModuleId, Order, "", "", Direction, ref recordCount, OrderType, "", "");
                ArrayList ids = Utils.GetUserIDsFromDataReader(reader);
                reader.Close();
                string[] users = ids.Cast<int>().Select(id => DotNetNuke.Entities.Users.UserController.GetUserById(1, id).Username).ToArray();
                return new object[] { users, (int)provider.Command().Parameters["@recordcount"].Value };
            }
        }

        [Fact]
        public void CriteriaAreReadAsFieldOperatorAndValue()
        {
            string name = null, value = null, op = null;
            int kind = -1;
            Utils.SetSearchVariables("City;is equal;Paris", ref name, ref value, ref op, ref kind, "en-US");
            Assert.Equal(new object[] { "City", "Paris", "=", 1 }, new object[] { name, value, op, kind });

            Utils.SetSearchVariables("User Name;contains;al", ref name, ref value, ref op, ref kind, "en-US");
            Assert.Equal(new object[] { "UserName", "al", "like", 0 }, new object[] { name, value, op, kind });

            // A date is written as the page's culture writes it and searched as yyyy-MM-dd.
            Utils.SetSearchVariables("Create Date;greater than;31/01/2025", ref name, ref value, ref op, ref kind, "fr-FR");
            Assert.Equal(new object[] { "CreateDate", "2025-01-31", ">", 2 }, new object[] { name, value, op, kind });

            // An empty box leaves no criterion.
            Utils.SetSearchVariables("City;is equal;_#CLEAR#_", ref name, ref value, ref op, ref kind, "en-US");
            Assert.Null(name);
            Assert.Null(value);
        }

        [Fact]
        public void CriteriaJoinByTheMainOperator()
        {
            int count;
            Assert.Equal(new[] { "alice", "bob", "carol" }, Search(_site.Search, "City;is equal;Paris|Country;is equal;DE|", "OR", 1, 10, "userid", "", "asc", out count));
            Assert.Equal(new[] { "alice" }, Search(_site.Search, "City;is equal;Paris|Country;is equal;FR|", "AND", 1, 10, "userid", "", "asc", out count));
            // Numbers compare as numbers (9 is less than 30), and an empty criterion is left out of the join.
            Assert.Equal(new[] { "bob", "dave" }, Search(_site.Search, "Age;less than;30|City;is equal;_#CLEAR#_", "AND", 1, 10, "userid", "", "asc", out count));
            // Dates compare by their day.
            Assert.Equal(new[] { "alice", "bob" }, Search(_site.Search, "Create Date;less than;2/1/2025|", "OR", 1, 10, "userid", "", "asc", out count));
            Assert.Equal(new[] { "carol" }, Search(_site.Search, "Create Date;is equal;2/1/2025|", "OR", 1, 10, "userid", "", "asc", out count));
            // No criterion: every user of the portal.
            Assert.Equal(new[] { "admin", "alice", "bob", "carol", "dave" }, Search(_site.Search, "", "OR", 1, 10, "userid", "", "asc", out count));
        }

        [Fact]
        public void RoleFiltersOfTheModuleKeepItsRolesMembers()
        {
            int count;
            // The directory list's module: no screen of the tests changes its role settings.
            ModuleInfo module = _site.Directory;
            try
            {
                _site.Setting(module, "role_Staff", "True");
                Assert.Equal(new[] { "alice", "dave" }, Search(module, "", "OR", 1, 10, "userid", "", "asc", out count));

                // With the module's operator AND, members of every chosen role.
                _site.Setting(module, "role_Administrators", "True", "operator", "AND");
                Assert.Equal(new[] { "alice" }, Search(module, "", "OR", 1, 10, "userid", "", "asc", out count));

                _site.Setting(module, "role_Administrators", "False", "role_Staff", "False", "excluderole_Staff", "True");
                Assert.Equal(new[] { "admin", "bob", "carol" }, Search(module, "", "OR", 1, 10, "userid", "", "asc", out count));
            }
            finally
            {
                _site.Setting(module, "role_Staff", "False", "role_Administrators", "False", "excluderole_Staff", "False", "operator", "OR");
            }
        }

        [Fact]
        public void PagesAreCutFromTheSortedUsersWithTheCountOfAll()
        {
            int count;
            // Ages as numbers: 9, 27, 34, 51 (the admin has none and comes first).
            Assert.Equal(new[] { "dave", "alice" }, Search(_site.Search, "", "OR", 2, 2, "Age", "N", "asc", out count));
            Assert.Equal(5, count);
            Assert.Equal(new[] { "carol", "alice" }, Search(_site.Search, "Age;greater than;20|", "OR", 1, 2, "Age", "N", "desc", out count));
            Assert.Equal(3, count);
            // The last page holds what is left; all rows where the size is below 1.
            Assert.Equal(new[] { "dave" }, Search(_site.Search, "Age;greater than;20|", "OR", 2, 2, "Age", "N", "desc", out count));
            Assert.Equal(new[] { "alice", "carol", "dave" }, Search(_site.Search, "Age;greater than;20|", "OR", 1, -1, "User Name", "", "asc", out count));
        }
    }
}
