<%@ WebService Language="C#" Class="ZalneLix.UDM.DirectoryView.UDM_DirService, ZalneLix.UserDirectoryManager" %>
