// Stand-in for the ComponentArt-style grid's web-service messages: the page of rows that the grid's client asks a
// web service for (page, size, sort, the page's custom parameter) and the rows and record count it gets back.
using System.Collections;
using System.Collections.Generic;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
    public class GridWebServiceSelectRequest
    {
        public int CurrentPageIndex { get; set; }
        public int PageSize { get; set; }
        public string SortField { get; set; }
        public string SortOrder { get; set; }
        public string CustomParameter { get; set; }
    }

    public class GridWebServiceSelectResponse
    {
        public List<ArrayList> Items { get; set; }
        public int RecordCount { get; set; }
    }
}
