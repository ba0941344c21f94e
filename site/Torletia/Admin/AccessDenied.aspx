<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.AccessDenied" %>
<!DOCTYPE html>
<html>
<head>
	<title>Access denied</title>
</head>
<body>
	<asp:Panel ID="panelAccessDenied" runat="server">
		<asp:Label ID="labelErrorMessage" runat="server" />
	</asp:Panel>
</body>
</html>
