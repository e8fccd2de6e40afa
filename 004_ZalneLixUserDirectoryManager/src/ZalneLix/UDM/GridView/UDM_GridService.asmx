<%@ WebService Language="C#" Class="ZalneLix.UDM.GridView.UDM_GridService, ZalneLix.UserDirectoryManager" %>
