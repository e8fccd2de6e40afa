<%@ Page Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.GV.HtmlExport" %>
<html>
<body>
<asp:Literal ID="_litResult" runat="server" />
</body>
</html>
