<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_Main" %>
<div class="UMS_Tabs"><asp:PlaceHolder ID="_phTabLinks" runat="server" /></div>
<asp:Panel ID="_pnlTab" runat="server"><asp:PlaceHolder ID="_phTab" runat="server" /></asp:Panel>
