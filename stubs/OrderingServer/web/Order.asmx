<%@ WebService Language="C#" Class="OrderingServer.Order" %>
