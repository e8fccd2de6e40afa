<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.AdvancedScheduler.ASView" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<dnn:DnnGrid ID="dgSchedules" runat="server" AllowPaging="true" PageSize="10" />
