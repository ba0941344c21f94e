<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.ControlWrapper" %>
<!DOCTYPE html>
<html>
<head>
	<title></title>
</head>
<body>
	<form id="formControlWrapper" runat="server">
		<asp:PlaceHolder ID="placeHolderControl" runat="server" />
	</form>
</body>
</html>
