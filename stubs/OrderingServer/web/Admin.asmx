<%@ WebService Language="C#" Class="OrderingServer.Admin" %>
