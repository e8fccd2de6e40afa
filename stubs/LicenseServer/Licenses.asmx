<%@ WebService Language="C#" Class="LicenseServer.Licenses, LicenseServer" %>
