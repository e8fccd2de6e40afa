<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QMActions.Editors.QMAEditors" %>
<%@ Register TagPrefix="qm" TagName="Roles" Src="RolesEditor.ascx" %>
<%@ Register TagPrefix="qm" TagName="Email" Src="EmailEditor.ascx" %>
<%@ Register TagPrefix="qm" TagName="NoAction" Src="NoActionEditor.ascx" %>
<%@ Register TagPrefix="qm" TagName="DeleteUser" Src="DeleteUserEditor.ascx" %>
<asp:Panel ID="pnlMessage" runat="server" />
<qm:Roles ID="QMARolesEditor" runat="server" Visible="false" />
<qm:Email ID="QMAEmailEditor" runat="server" Visible="false" />
<qm:NoAction ID="QMANoActionEditor" runat="server" Visible="false" />
<qm:DeleteUser ID="QMADeleteUserEditor" runat="server" Visible="false" />
