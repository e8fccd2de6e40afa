<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_ImportAudit" %>
<%@ Register TagPrefix="ui" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="ums" Namespace="ZalneLix.UMS.UI.UserControls" Assembly="ZalneLix.UMS" %>
<asp:DataList ID="_dlTasks" runat="server"><ItemTemplate><%# Eval("TaskName") %></ItemTemplate></asp:DataList>
<ums:PagingControl ID="_ctlPaging" runat="server" />
<asp:UpdatePanel ID="upImportAudit" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server"><ProgressTemplate></ProgressTemplate></asp:UpdateProgress>
<asp:Panel ID="_pnlOptions" runat="server" />
<asp:Label ID="lblAuditInfo" runat="server" />
<ui:UserControl ID="lblTasks" runat="server" />
<asp:DropDownList ID="_ddlTasks" runat="server" />
<ui:UserControl ID="lblPortals" runat="server" />
<asp:DropDownList ID="_ddlPortals" runat="server" />
<ui:UserControl ID="lblUsersFilter" runat="server" />
<asp:DropDownList ID="_ddlUsersFilter" runat="server" />
<asp:LinkButton ID="_lnkSearch" runat="server" />
<asp:GridView ID="_gdvItems" runat="server"></asp:GridView>
<asp:Image ID="imgLoader" runat="server" />
