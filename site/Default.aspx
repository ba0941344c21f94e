<%@ Page Language="C#" %>
<%-- Mono's FormsAuthentication sends a login without ReturnUrl to the application's index page
     (index.aspx, Default.aspx, ...), not to the forms defaultUrl: this one passes it on. --%>
<% Response.Redirect("~/Torletia/Admin/Default.aspx"); %>
