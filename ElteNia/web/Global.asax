<%@ Application Codebehind="Global.asax.cs" Inherits="ElteNia.Global" Language="C#" %>
