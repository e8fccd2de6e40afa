<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZalneLix.UMS_Pro.Views.UserControls.SqlImportAdvancedView" %>
