<%@ WebService Language="C#" Class="LicenseServer.Installation, LicenseServer" %>
