<%@ WebService Language="C#" Class="ZalneLix.Norderel.SEOUP.Plugin.CacheRebuild, ZalneLix.Norderel.SEOUP.Plugin" %>
