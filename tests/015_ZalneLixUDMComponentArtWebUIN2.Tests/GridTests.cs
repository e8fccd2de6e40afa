/*
 * Checks the Grid's binding in two ways: in memory, by setting a data source and sort, filter,
 * search, paging or grouping properties before DataBind and then reading RecordCount, PageCount,
 * Items and the inferred column types; and through GridPage.aspx, served by the shared HostSite,
 * whose postback and callback output is matched as text.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;
using ZalneLix.Tests;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2.Tests
{
    public class GridTests : IClassFixture<HostSite>
    {
        private readonly HostSite _site;

        public GridTests(HostSite site)
        {
            _site = site;
        }

        /// <summary>
        /// Row i gets PersonID i, Name "Person i" and Age 20 + i % 7, so ages cycle from 20 to 26.
        /// Thirty rows give four people aged 20, five each aged 21 and 22, and four each aged 23 to
        /// 26.
        /// </summary>
        private static DataTable People(int count)
        {
            DataTable table = new DataTable("People");
            table.Columns.Add("PersonID", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Age", typeof(int));
            for (int i = 1; i <= count; i++)
            {
                table.Rows.Add(i, "Person " + i, 20 + i % 7);
            }
            return table;
        }

        /// <summary>
        /// Copies GridPage.aspx into the web root over any earlier copy, and gives every request
        /// from the client a desktop browser user agent.
        /// </summary>
        private HttpClient ServeGridPage()
        {
            HttpClient client = _site.Serve();
            File.Copy("GridPage.aspx", Path.Combine(_site.WebRoot, "GridPage.aspx"), true);
            client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64; rv:120.0) Gecko/20100101 Firefox/120.0");
            return client;
        }

        [Fact]
        public void DataViewIsSortedFilteredAndPaged()
        {
            // No level is defined here, so the grid is expected to build level 0 from the table's
            // columns, in table order.
            Grid grid = new Grid();
            grid.DataSource = People(30);
            grid.Sort = "Age DESC";
            grid.Filter = "Age > 22";
            grid.PageSize = 4;
            // Zero-based index 1 is the second page. The 16 rows over age 22, sorted descending,
            // run four 26s and then the 25s, so this page starts at 25, and 16 / 4 gives 4 pages.
            grid.CurrentPageIndex = 1;
            grid.DataBind();

            Assert.Equal(new[] { "PersonID", "Name", "Age" }, new[] { grid.Levels[0].Columns[0].DataField, grid.Levels[0].Columns[1].DataField, grid.Levels[0].Columns[2].DataField });
            Assert.Equal(16, grid.RecordCount); // ages 23 to 26
            Assert.Equal(4, grid.PageCount);
            Assert.Equal(4, grid.Items.Count);
            Assert.Equal(25, grid.Items[0]["Age"]);
            Assert.Equal(typeof(string), grid.Levels[0].Columns["Name"].DataType);

            // The search is expected to match "Person 1" inside Person 10 to Person 19 as well;
            // the index goes back to 0 before rebinding.
            grid.Search = "Person 1";
            grid.CurrentPageIndex = 0;
            grid.DataBind();
            Assert.Equal(11, grid.RecordCount); // Person 1, 10 to 19; the filter is not applied while searching
        }

        private class Person
        {
            public int PersonID { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void ObjectListNeedsALevelAndIsPaged()
        {
            ArrayList people = new ArrayList();
            for (int i = 1; i <= 5; i++)
            {
                people.Add(new Person { PersonID = i, Name = "Person " + i });
            }
            Grid grid = new Grid();
            grid.DataSource = people;
            // Assert.Throws requires exactly Exception, not a subtype. Binding plain objects while
            // no level, and so no column, exists is expected to fail.
            Assert.Throws<Exception>(() => grid.DataBind());

            GridLevel level = new GridLevel();
            level.Columns.Add(new GridColumn { DataField = "Name" });
            level.Columns.Add(new GridColumn { DataField = "PersonID" });
            grid.Levels.Add(level);
            grid.PageSize = 2;
            // Index 2 at two rows a page is the third page, which holds only the fifth object. The
            // DataType int checked below comes from the PersonID property.
            grid.CurrentPageIndex = 2;
            grid.DataBind();

            Assert.Equal(5, grid.RecordCount);
            Assert.Equal(1, grid.Items.Count);
            Assert.Equal("Person 5", grid.Items[0]["Name"]);
            Assert.Equal(typeof(int), level.Columns[1].DataType);
        }

        /// <summary>
        /// A lazy iterator has no Count, so the grid must enumerate the whole sequence to report
        /// RecordCount 5.
        /// </summary>
        private static IEnumerable PeopleOneByOne(int count)
        {
            for (int i = 1; i <= count; i++)
            {
                yield return new Person { PersonID = i, Name = "Person " + i };
            }
        }

        [Fact]
        public void ObjectsFromAnIteratorAreBoundAndPaged()
        {
            Grid grid = new Grid();
            GridLevel level = new GridLevel();
            level.Columns.Add(new GridColumn { DataField = "Name" });
            grid.Levels.Add(level);
            grid.DataSource = PeopleOneByOne(5);
            grid.PageSize = 2;
            grid.CurrentPageIndex = 1;
            grid.DataBind();

            Assert.Equal(5, grid.RecordCount);
            Assert.Equal(2, grid.Items.Count);
            Assert.Equal("Person 3", grid.Items[0]["Name"]);
            Assert.Equal("Person 4", grid.Items[1]["Name"]);
        }

        [Fact]
        public void GroupedDataViewWithConstantRowsPagesByRows()
        {
            Grid grid = new Grid();
            grid.DataSource = People(30); // ages 20 (4 people), 21 (5), 22 (5), 23 to 26 (4 each)
            grid.GroupBy = "Age";
            // ConstantRows pages by rows, not by groups. In age order the rows run four 20s and
            // then five 21s, so page 1 of five rows gets four 21s and the first 22.
            grid.GroupingMode = GridGroupingMode.ConstantRows;
            grid.GroupingPageSize = 5;
            grid.CurrentPageIndex = 1;
            grid.DataBind();

            Assert.Equal(5, grid.Items.Count);
            Assert.Equal(new object[] { 21, 21, 21, 21, 22 }, new object[] { grid.Items[0]["Age"], grid.Items[1]["Age"], grid.Items[2]["Age"], grid.Items[3]["Age"], grid.Items[4]["Age"] });
        }

        [Fact]
        public void PagerPostsThePageCommandAndTheGridRaisesItsEvents()
        {
            HttpClient client = ServeGridPage();
            string page = client.GetStringAsync("GridPage.aspx").Result;
            Assert.Contains("<td>Person 10</td>", page);
            Assert.DoesNotContain("<td>Person 11</td>", page);
            Assert.Contains("PAGE 2;", page);

            // Sends the pager's command as the People1 event. The expected trace has
            // PageIndexChanged before NeedDataSource and NeedRebind, and the ten-row page 2 starts
            // at Person 21.
            page = WebForm.PostBack(client, "GridPage.aspx", page, "People1", "People1_EventList", "PAGE 2;");

            Assert.Contains("PageIndexChanged 2;NeedDataSource;NeedRebind;", page);
            Assert.Contains("<td>Person 21</td>", page);
            Assert.DoesNotContain("<td>Person 20</td>", page);
            Assert.Contains("<b>3</b>", page);
            Assert.DoesNotContain("<td>1</td>", page); // the PersonID column is not visible
        }

        [Fact]
        public void CallbackIsAnsweredWithTheGridsXml()
        {
            HttpClient client = ServeGridPage();
            FormUrlEncodedContent form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("Cart_People1_Callback_Script", "SORT 2 1;") });
            HttpResponseMessage response = client.PostAsync("GridPage.aspx?Cart_People1_Callback=yes", form).Result;
            string xml = response.Content.ReadAsStringAsync().Result;

            Assert.Equal("text/xml", response.Content.Headers.ContentType.MediaType);
            // 25 records at ten a page give 3 pages, and the rows are expected in descending order
            // starting from Person 25.
            Assert.StartsWith("<GridResponse><Params><CurrentPageIndex>0</CurrentPageIndex><PageCount>3</PageCount><RecordCount>25</RecordCount>", xml);
            Assert.Contains("<Data><![CDATA[[[25,'Person 25',45],[24,'Person 24',44],", xml);
            Assert.EndsWith("</GridResponse>", xml);
        }
    }
}
