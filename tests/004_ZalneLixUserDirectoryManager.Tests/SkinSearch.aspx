<%@ Page Language="C#" %>
<%@ Register TagPrefix="zl" TagName="UDMSearch" Src="~/DesktopModules/ZalneLix.UDM.SearchSkinObject/UDM_Search_SO.ascx" %>
<script runat="server">
    // A skin's page with the directory's search skin object, as a skin registers it; its results go to the page the
    // query names (the skin's ResultTabID attribute).
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        UDMSearch.ResultTabID = int.Parse(Request.QueryString["resulttab"]);
    }
</script>
<html>
<body>
<form id="Form" runat="server">
<asp:ScriptManager ID="ScriptManager" runat="server" />
<zl:UDMSearch ID="UDMSearch" runat="server" NumberOfSearch="2" />
</form>
</body>
</html>
