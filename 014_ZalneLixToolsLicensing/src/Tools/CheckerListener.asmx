<%@ WebService Language="C#" Class="ZalneLix.Tools.Licensing.Tools.CheckerListener, ZalneLix.Tools.Licensing" %>
