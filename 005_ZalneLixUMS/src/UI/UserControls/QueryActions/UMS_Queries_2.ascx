<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.QueryActions.UMS_Actions" %>
<%@ Register TagPrefix="dnnwc" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="umsc" TagName="UMS_ASEdit" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/UMS_ASEdit.ascx" %>
<%@ Register TagPrefix="umsc" TagName="UMS_QMAEditors" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/QueryActions/UMS_Actions_Editor.ascx" %>
<asp:Panel ID="_pnlMessage" runat="server" />
<asp:Panel ID="_pnlFront" runat="server" />
<asp:Panel ID="_pnlEdit" runat="server" />
<asp:ListBox ID="_lbxActionsQueries" runat="server" DataTextField="Name" DataValueField="ActionQueryId" />
<dnnwc:CommandButton ID="_cmdAddActionQuery" runat="server" />
<dnnwc:CommandButton ID="_cmdEditActionQuery" runat="server" />
<dnnwc:CommandButton ID="_cmdCopyActionQuery" runat="server" />
<dnnwc:CommandButton ID="_cmdDeleteActionQuery" runat="server" />
<dnnwc:CommandButton ID="_cmdExecuteActionQuery" runat="server" />
<asp:DataGrid ID="_dgResults" runat="server"></asp:DataGrid>
<asp:TextBox ID="_txbActionQueryName" runat="server" />
<asp:DropDownList ID="_ddlChooseQuery" runat="server" DataTextField="Name" DataValueField="QueryId" />
<asp:DropDownList ID="_ddlChooseAction" runat="server" AutoPostBack="true" />
<asp:LinkButton ID="_lnkUpdate" runat="server" ValidationGroup="ASEdit" />
<asp:LinkButton ID="_lnkCancel" runat="server" />
<asp:HiddenField ID="_hfQAID" runat="server" />
<asp:Label ID="_lblActionHelp" runat="server" />
<umsc:UMS_QMAEditors ID="_ctlActionEditors" runat="server" />
<umsc:UMS_ASEdit ID="ctlASEdit" runat="server" />
