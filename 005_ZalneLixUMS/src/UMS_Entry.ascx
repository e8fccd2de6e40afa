<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UMS_Entry" %>
<asp:Image ID="Image1" runat="server" />
<asp:HyperLink ID="hlnkHome" runat="server" />
