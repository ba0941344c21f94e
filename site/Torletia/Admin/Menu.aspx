<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.Menu" %>
<%@ Register TagPrefix="uc" TagName="MenuControl" Src="MenuControl.ascx" %>
<!DOCTYPE html>
<html>
<head>
	<title>Menu</title>
</head>
<body>
	<form id="formMenu" runat="server">
		<uc:MenuControl ID="menuControl" runat="server" Target="main" />
	</form>
</body>
</html>
