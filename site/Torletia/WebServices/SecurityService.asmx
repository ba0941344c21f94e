<%@ WebService Language="C#" Class="GarlaZa.Core.Web.Services.Security.SecurityService, GarlaZa.Core.Web.Services" %>
