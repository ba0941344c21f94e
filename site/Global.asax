<%@ Application Language="C#" Inherits="GarlaZa.Core.Web.Global" %>
