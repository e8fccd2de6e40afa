using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ZalneLix.UMS.UI.UserControls
{
    /// <summary>
    /// The pager of the task and import-audit lists: a link a page (1 to TotalPages) around the current one;
    /// a link raises PageChanged with its page number as the command argument.
    /// </summary>
    public class PagingControl : CompositeControl
    {
        public event CommandEventHandler PageChanged;

        public int PageSize
        {
            get { return ViewState["PageSize"] == null ? 10 : (int)ViewState["PageSize"]; }
            set { ViewState["PageSize"] = value; }
        }

        public int TotalRecord
        {
            get { return ViewState["TotalRecord"] == null ? 0 : (int)ViewState["TotalRecord"]; }
            set { ViewState["TotalRecord"] = value; }
        }

        public int CurrentPage
        {
            get { return ViewState["CurrentPage"] == null ? 1 : (int)ViewState["CurrentPage"]; }
            set { ViewState["CurrentPage"] = value; }
        }

        public int TotalPages
        {
            get { return PageSize <= 0 ? 1 : (TotalRecord + PageSize - 1) / PageSize; }
        }

        /// <summary>
        /// Builds the links for the current TotalRecord, PageSize and CurrentPage.
        /// </summary>
        public void DataLoad()
        {
            ChildControlsCreated = false;
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            for (int page = 1; page <= TotalPages; page++)
            {
                LinkButton link = new LinkButton();
                link.ID = "Page" + page;
                link.Text = page.ToString();
                link.CommandArgument = page.ToString();
                link.Enabled = page != CurrentPage;
                link.Command += link_Command;
                Controls.Add(link);
                Controls.Add(new LiteralControl(" "));
            }
        }

        private void link_Command(object sender, CommandEventArgs e)
        {
            if (PageChanged != null)
            {
                PageChanged(this, e);
            }
        }
    }
}
