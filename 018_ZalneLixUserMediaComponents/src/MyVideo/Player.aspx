<%@ Page Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserMediaComponents.MyVideo.Player" %>
<html>
<head><title>Video</title></head>
<body>
    <asp:Literal ID="_litPlayer" runat="server" />
</body>
</html>
