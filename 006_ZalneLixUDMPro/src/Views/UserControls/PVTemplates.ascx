<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UDM_Pro.Views.UserControls.PVTemplates" %>
<asp:Literal ID="_litTokens" runat="server" />
