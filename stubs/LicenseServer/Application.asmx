<%@ WebService Language="C#" Class="LicenseServer.Application, LicenseServer" %>
