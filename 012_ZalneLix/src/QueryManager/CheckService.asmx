<%@ WebService Language="C#" Class="ZalneLix.QueryManager.CheckService, ZalneLix.QueryManager" %>
