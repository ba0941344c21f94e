<%@ WebService Language="C#" Class="GarlaZa.Core.Web.Services.SiteService, GarlaZa.Core.Web.Services" %>
