<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.UDM.ComponentArt.Web.UI.N2" %>
<script runat="server">
    // A page as the Grid's callers use it: 25 people, bound on the first request and again when the Grid asks.
    private DataTable People()
    {
        DataTable table = new DataTable("People");
        table.Columns.Add("PersonID", typeof(int));
        table.Columns.Add("Name", typeof(string));
        table.Columns.Add("Age", typeof(int));
        for (int i = 1; i <= 25; i++)
        {
            table.Rows.Add(i, "Person " + i, 20 + i);
        }
        return table;
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        People1.NeedDataSource += delegate { People1.DataSource = People(); Events.Text += "NeedDataSource;"; };
        People1.NeedRebind += delegate { People1.DataBind(); Events.Text += "NeedRebind;"; };
        People1.PageIndexChanged += delegate(object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.GridPageIndexChangedEventArgs args) { People1.CurrentPageIndex = args.NewIndex; Events.Text += "PageIndexChanged " + args.NewIndex + ";"; };
        People1.SortCommand += delegate(object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.GridSortCommandEventArgs args) { People1.Sort = args.SortExpression; Events.Text += "SortCommand " + args.SortExpression + ";"; };
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (!IsPostBack)
        {
            People1.DataSource = People();
            People1.DataBind();
        }
    }
</script>
<html>
<body>
<form id="Form" runat="server">
<ca:Grid ID="People1" runat="server" RunningMode="Callback" PageSize="10">
    <Levels>
        <ca:GridLevel DataKeyField="PersonID">
            <Columns>
                <ca:GridColumn DataField="PersonID" Visible="false" />
                <ca:GridColumn DataField="Name" HeadingText="Name" />
                <ca:GridColumn DataField="Age" HeadingText="Age" />
            </Columns>
        </ca:GridLevel>
    </Levels>
</ca:Grid>
<asp:Label ID="Events" runat="server" EnableViewState="false" />
</form>
</body>
</html>
