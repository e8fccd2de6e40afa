<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_Users" %>
<%@ Register TagPrefix="ca" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.UDM.ComponentArt.Web.UI.N2" %>
<asp:DropDownList ID="_ddlPortals" runat="server" DataTextField="PortalName" DataValueField="PortalID" AutoPostBack="true" />
<asp:DropDownList ID="_ddlTemplates" runat="server" AutoPostBack="true" />
<asp:DropDownList ID="ddSearch1" runat="server" />
<asp:DropDownList ID="ddOperator1" runat="server" />
<asp:DropDownList ID="ddPropValue1" runat="server" />
<asp:TextBox ID="txtSearch1" runat="server" />
<asp:DropDownList ID="ddSearch2" runat="server" />
<asp:DropDownList ID="ddOperator2" runat="server" />
<asp:DropDownList ID="ddPropValue2" runat="server" />
<asp:TextBox ID="txtSearch2" runat="server" />
<asp:DropDownList ID="ddSearch3" runat="server" />
<asp:DropDownList ID="ddOperator3" runat="server" />
<asp:DropDownList ID="ddPropValue3" runat="server" />
<asp:TextBox ID="txtSearch3" runat="server" />
<asp:HyperLink ID="cmdCalendar1" runat="server" />
<asp:HyperLink ID="cmdCalendar2" runat="server" />
<asp:HyperLink ID="cmdCalendar3" runat="server" />
<asp:HyperLink ID="_hypSelectAll" runat="server" />
<table><tr><td id="tdPortal" runat="server"></td></tr></table>
<ca:Grid ID="_grdUsers" runat="server" RunningMode="WebService"><Levels><ca:GridLevel DataKeyField="id" /></Levels></ca:Grid>
<asp:HyperLink ID="_lnkSelectAll" runat="server" />
<asp:HyperLink ID="_hypUnselectAll" runat="server" />
<asp:HiddenField ID="_hfCurrPortalID" runat="server" />
<asp:UpdatePanel ID="_upUsers" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<table id="_tblTrial" runat="server"><tr><td></td></tr></table>
