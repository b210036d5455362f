<%-- stubs/OrderingServer: the List service of the ordering web services stand-in (see OrderingServer.csproj). --%>
<%@ WebService Language="C#" Class="OrderingServer.List" %>
