<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.EditUser" %>
<%@ Register TagPrefix="uc" TagName="EditUserTabPageUserSettings" Src="EditUserTabPageUserSettings.ascx" %>
<!DOCTYPE html>
<html>
<head>
	<title>User</title>
</head>
<body>
	<form id="formEditUser" runat="server">
		<h1><asp:Label ID="labelName" runat="server" /></h1>
		<asp:Panel ID="panelEditUserMainProceed" runat="server" Visible="false">
			<p><asp:Label ID="labelProceedMessage" runat="server" /></p>
			<asp:Button ID="buttonAddUser" runat="server" CssClass="button" OnClick="buttonAddUser_Click" CausesValidation="false" />
		</asp:Panel>
		<asp:Panel ID="panelEditUserMenu" runat="server" CssClass="menu">
			<asp:Button ID="buttonSave" runat="server" CssClass="button" />
			<asp:Button ID="buttonRemove" runat="server" CssClass="button" CausesValidation="false" />
		</asp:Panel>
		<asp:Panel ID="panelEditUserError" runat="server" Visible="false">
			<asp:Label ID="labelErrorMessage" runat="server" />
		</asp:Panel>
		<asp:Panel ID="panelEditUserMainTabPage" runat="server">
			<uc:EditUserTabPageUserSettings ID="tabPageUserSettings" runat="server" />
		</asp:Panel>
	</form>
</body>
</html>
