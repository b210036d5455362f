<%-- stubs/OrderingServer: the Admin service of the ordering web services stand-in (see OrderingServer.csproj). --%>
<%@ WebService Language="C#" Class="OrderingServer.Admin" %>
