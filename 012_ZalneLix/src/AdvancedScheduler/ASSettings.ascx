<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.AdvancedScheduler.ASSettings" %>
E-mail for error notices <asp:TextBox ID="txtEmail" runat="server" Columns="40" />
<asp:LinkButton ID="cmdUpdate" runat="server" Text="Update" />
<asp:LinkButton ID="cmdCancel" runat="server" Text="Cancel" />
