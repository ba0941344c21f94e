<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.Login" %>
<!DOCTYPE html>
<html>
<head>
	<title>Login</title>
</head>
<body>
	<form id="formLogin" runat="server">
		<asp:Panel ID="panelError" runat="server" Visible="false">
			<asp:Label ID="labelErrorMessage" runat="server" />
		</asp:Panel>
		<table>
			<tr><td><asp:Label runat="server" AssociatedControlID="textBoxUserName" Text="User name" /></td><td><asp:TextBox ID="textBoxUserName" runat="server" /></td></tr>
			<tr><td><asp:Label runat="server" AssociatedControlID="textBoxPassword" Text="Password" /></td><td><asp:TextBox ID="textBoxPassword" runat="server" TextMode="Password" /></td></tr>
			<tr><td></td><td><asp:CheckBox ID="checkBoxPersistentCookie" runat="server" /></td></tr>
			<tr><td></td><td><asp:Button ID="buttonLogin" runat="server" OnClick="ButtonLogin_Click" /></td></tr>
		</table>
	</form>
</body>
</html>
