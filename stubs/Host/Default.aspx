<%@ Page Language="C#" AutoEventWireup="false" Inherits="DotNetNuke.Framework.DefaultPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>ZalneLix</title></head>
<body>
<form id="Form" runat="server">
<asp:ScriptManager ID="ScriptManager" runat="server" />
<ul><asp:PlaceHolder ID="ModuleList" runat="server" /></ul>
<div id="ContentPane"><asp:PlaceHolder ID="ContentPane" runat="server" /></div>
</form>
</body>
</html>
