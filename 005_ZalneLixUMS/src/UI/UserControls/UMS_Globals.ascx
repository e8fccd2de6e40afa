<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_Globals" %>
<asp:TextBox ID="_txtWidth" runat="server" />
<asp:TextBox ID="_txtPageSize" runat="server" />
<asp:TextBox ID="_txtHeight" runat="server" />
<asp:RadioButtonList ID="_rblOperator" runat="server"><asp:ListItem Value="AND" /><asp:ListItem Value="OR" /></asp:RadioButtonList>
<asp:LinkButton ID="_lnkSave" runat="server" />
<asp:Label ID="_lblGlobalsSaved" runat="server" />
<asp:CheckBox ID="_chkEditProfileVisibility" runat="server" />
