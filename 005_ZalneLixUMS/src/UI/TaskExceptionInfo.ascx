<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UMS_TaskExceptionInfo" %>
<asp:LinkButton ID="_btnReturn" runat="server" />
<asp:DataList ID="_dlExceptions" runat="server"><ItemTemplate><%# Eval("FileName") %> <asp:LinkButton ID="btnDownload" runat="server" Text="Download" CommandArgument='<%# Eval("ExceptionId") %>' OnClick="btnDownload_Click" /></ItemTemplate></asp:DataList>
<asp:Label ID="_lblTaskException" runat="server" />
<asp:Panel ID="_pnlException" runat="server" />
