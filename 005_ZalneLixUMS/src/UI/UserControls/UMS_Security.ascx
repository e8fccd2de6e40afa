<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_Security" %>
<%@ Register TagPrefix="cas" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<cas:TreeView ID="_treActions" runat="server" />
<cas:TreeView ID="_treSecurityRoles" runat="server" />
<cas:TreeView ID="_treDenyRoles" runat="server" />
