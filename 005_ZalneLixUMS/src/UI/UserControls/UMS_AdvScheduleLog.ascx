<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_AdvScheduleLog" %>
<%@ Register TagPrefix="dnnwc" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="umsc" TagName="UMS_ASEdit" Src="~/DesktopModules/ZalneLix.UMS/UI/UserControls/UMS_ASEdit.ascx" %>
<asp:GridView ID="_grdScheduleLog" runat="server" AutoGenerateColumns="false" AllowPaging="true" DataKeyNames="ScheduleId"><Columns><asp:BoundField DataField="ScheduleId" /><asp:TemplateField><ItemTemplate><asp:Label ID="lblOperation" runat="server" /></ItemTemplate></asp:TemplateField><asp:BoundField DataField="NextStart" /><asp:BoundField DataField="Enabled" /><asp:TemplateField><ItemTemplate><asp:LinkButton runat="server" CommandName="EditLog" Text="Edit" CommandArgument='<%# Eval("ScheduleId") %>' /> <asp:ImageButton ID="imbDelete" runat="server" CommandName="DeleteLog" CommandArgument='<%# Eval("ScheduleId") %>' /></ItemTemplate></asp:TemplateField></Columns></asp:GridView>
<umsc:UMS_ASEdit ID="ctlASEdit" runat="server" />
<asp:Panel ID="_pnlList" runat="server" />
<asp:Panel ID="_pnlEdit" runat="server" />
<asp:LinkButton ID="_lnkUpdate" runat="server" ValidationGroup="ASEdit" />
<asp:LinkButton ID="_lnkCancel" runat="server" />
<asp:HiddenField ID="_hfScheduleID" runat="server" />
<dnnwc:CommandButton ID="_cmdRefresh" runat="server" />
