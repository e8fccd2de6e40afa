<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UDM_Pro.Views.UserControls.SVTemplates" %>
