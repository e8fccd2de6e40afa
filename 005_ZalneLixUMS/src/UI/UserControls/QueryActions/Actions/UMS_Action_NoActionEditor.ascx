<%@ Control Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UMS.UI.UserControls.QueryActions.Actions.UMS_Action_NoActionEditor" %>

