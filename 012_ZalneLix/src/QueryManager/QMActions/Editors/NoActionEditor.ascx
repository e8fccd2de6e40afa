<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.QueryManager.QMActions.Editors.NoActionEditor" %>
<asp:Panel ID="pnlMessage" runat="server" />
