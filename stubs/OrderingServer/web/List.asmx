<%@ WebService Language="C#" Class="OrderingServer.List" %>
