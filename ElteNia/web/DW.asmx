<%@ WebService Language="C#" CodeBehind="DW.asmx.cs" Class="CydeRex.Dw.Services.Dw" %>
