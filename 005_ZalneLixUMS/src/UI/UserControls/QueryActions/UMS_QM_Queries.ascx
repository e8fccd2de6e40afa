<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.QueryActions.UMS_Queries" %>
<%@ Register TagPrefix="dnnwc" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<asp:ListBox ID="_lbxQueries" runat="server" DataTextField="Name" DataValueField="QueryId" />
<dnnwc:CommandButton ID="_cmdAddQuery" runat="server" />
<dnnwc:CommandButton ID="_cmdEditQuery" runat="server" />
<dnnwc:CommandButton ID="_cmdDeleteQuery" runat="server" />
<dnnwc:CommandButton ID="_cmdExecuteQuery" runat="server" />
<asp:Panel ID="_pnlQueryView" runat="server" />
<asp:Panel ID="_pnlQueryEdit" runat="server" />
<asp:TextBox ID="_txbQueryName" runat="server" />
<asp:TextBox ID="_txbQueryText" runat="server" />
<asp:TextBox ID="_txbQueryDescription" runat="server" />
<asp:LinkButton ID="_lnkUpdate" runat="server" />
<asp:LinkButton ID="_lnkCancel" runat="server" />
<asp:HiddenField ID="_hfQueryID" runat="server" />
<asp:Panel ID="_pnlMessage" runat="server" />
<asp:DataGrid ID="_dgResults" runat="server"></asp:DataGrid>
