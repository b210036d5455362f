<%-- stubs/OrderingServer: the Item service of the ordering web services stand-in (see OrderingServer.csproj). --%>
<%@ WebService Language="C#" Class="OrderingServer.Item" %>
