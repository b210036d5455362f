<%@ WebService Language="C#" Class="OrderingServer.Item" %>
