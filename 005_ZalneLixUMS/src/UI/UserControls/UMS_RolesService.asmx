<%@ WebService Language="C#" Class="ZalneLix.UMS.UI.UserControls.UMS_RolesService" %>
