<%@ Control Language="C#" AutoEventWireup="false" Inherits="DotNetNuke.Entities.Modules.UserModuleBase" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<%-- Stand-in for DNN's user profile page (Admin/Security): the profile editor of the user it edits. --%>
<dnn:ProfileEditorControl ID="ProfileProperties" runat="server" />
