<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.UMS_Roles" %>
<%@ Register TagPrefix="cas" Namespace="ZalneLix.UDM.ComponentArt.Web.UI.N2" Assembly="ZalneLix.ComponentArt.Web.UI" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<cas:Menu ID="_treMenu" runat="server" />
<cas:TreeView ID="_treRoles" runat="server" />
<table><tr><td id="_tdEdit" runat="server"></td></tr></table>
<asp:Panel ID="_pnlRoleEdit" runat="server" />
<asp:HiddenField ID="_hfItemPortalID" runat="server" />
<asp:HiddenField ID="_hfItemID" runat="server" />
<asp:TextBox ID="_txbRoleName" runat="server" />
<asp:TextBox ID="_txbRoleDesc" runat="server" />
<asp:CheckBox ID="_chkPublicRole" runat="server" />
<asp:CheckBox ID="_chkAutoAssign" runat="server" />
<asp:Label ID="_lblProcessorWarning" runat="server" />
<asp:TextBox ID="_txtServiceFee" runat="server" />
<asp:TextBox ID="_txtBillingPeriod" runat="server" />
<asp:DropDownList ID="_cboBillingFrequency" runat="server" DataTextField="Text" DataValueField="Value" />
<asp:TextBox ID="_txtTrialFee" runat="server" />
<asp:TextBox ID="_txtTrialPeriod" runat="server" />
<asp:DropDownList ID="_cboTrialFrequency" runat="server" DataTextField="Text" DataValueField="Value" />
<asp:TextBox ID="_txtRSVPCode" runat="server" />
<asp:TextBox ID="_txtRSVPLink" runat="server" />
<dnn:UrlControl ID="_ctlIcon" runat="server" />
<table><tr id="_trServiceFee" runat="server"><td></td></tr></table>
<table><tr id="_trBillingPeriod" runat="server"><td></td></tr></table>
<table><tr id="_trTrialFee" runat="server"><td></td></tr></table>
<table><tr id="_trTrialPeriod" runat="server"><td></td></tr></table>
<asp:Panel ID="_pnlGroupEdit" runat="server" />
<asp:TextBox ID="_txbGroupName" runat="server" />
<asp:TextBox ID="_txbGroupDesc" runat="server" />
<asp:LinkButton ID="_lnkSave" runat="server" />
<asp:LinkButton ID="_lnkCancelEdit" runat="server" />
<asp:DropDownList ID="_ddlSecurityMode" runat="server" />
