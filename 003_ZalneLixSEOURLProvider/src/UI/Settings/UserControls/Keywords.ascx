<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.SEO.URLProvider.UI.Settings.UserControls.SEOKeywords" %>
<div>
    <p>Portal <asp:DropDownList ID="_ddlPortals" runat="server" AutoPostBack="true" /></p>
    <asp:Image ID="imgAjax" runat="server" AlternateText="Loading" />
    <asp:Label ID="lblResponse" runat="server" />
    <asp:Panel ID="pnl" runat="server">
        <table id="jqgrid" runat="server"></table>
        <div id="jqpager" runat="server"></div>
    </asp:Panel>
</div>
