<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_Tasks" %>
<%@ Register TagPrefix="ums" Namespace="ZalneLix.UMS.UI.UserControls" Assembly="ZalneLix.UMS" %>
<asp:Panel ID="_pnlOptions" runat="server" />
<asp:DropDownList ID="_ddlPortals" runat="server" />
<asp:DropDownList ID="_ddlPageSize" runat="server" />
<asp:DropDownList ID="_ddlTaskTypes" runat="server" />
<asp:DataList ID="_dlTasks" runat="server"><ItemTemplate><%# Eval("TaskName") %> <%# Eval("TaskCreatedDate") %> <%# Eval("Status") %> <asp:LinkButton ID="btnDownload" runat="server" Text="Download" CommandArgument='<%# Eval("TaskId") %>' OnClick="btnDownload_Click" /> <asp:LinkButton ID="btnShowExceptions" runat="server" Text="Exceptions" CommandArgument='<%# Eval("TaskId") %>' OnClick="btnShowExceptions_Click" /> <asp:LinkButton ID="btnEnableDisable" runat="server" Text="Enable/Disable" CommandArgument='<%# Eval("TaskId") %>' OnClick="btnEnableDisable_Click" /> <asp:LinkButton ID="btnDelete" runat="server" Text="Delete" CommandArgument='<%# Eval("TaskId") %>' OnClick="btnDelete_Click" /></ItemTemplate></asp:DataList>
<asp:LinkButton ID="btnRefresh" runat="server" />
<ums:PagingControl ID="_ctlPaging" runat="server" />
