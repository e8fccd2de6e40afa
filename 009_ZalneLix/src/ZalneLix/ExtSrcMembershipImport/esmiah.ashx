<%@ WebHandler Language="C#" Class="AsyncTransaction.AsyncTaskHandler" %>
