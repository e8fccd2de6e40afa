<%@ Page Language="C#" AutoEventWireup="false" Inherits="ZalneLix.UserDirectoryManager.VCardGenerator" %>
