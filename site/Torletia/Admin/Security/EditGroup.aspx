<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.Security.EditGroup" %>
<%@ Register TagPrefix="uc" TagName="EditGroupTabPageGroupSettings" Src="EditGroupTabPageGroupSettings.ascx" %>
<!DOCTYPE html>
<html>
<head>
	<title>Group</title>
</head>
<body>
	<form id="formEditGroup" runat="server">
		<h1><asp:Label ID="labelName" runat="server" /></h1>
		<asp:Panel ID="panelEditGroupMainProceed" runat="server" Visible="false">
			<p><asp:Label ID="labelProceedMessage" runat="server" /></p>
			<asp:Button ID="buttonAddGroup" runat="server" CssClass="button" OnClick="buttonAddGroup_Click" CausesValidation="false" />
		</asp:Panel>
		<asp:Panel ID="panelEditGroupMenu" runat="server" CssClass="menu">
			<asp:Button ID="buttonSave" runat="server" CssClass="button" />
			<asp:Button ID="buttonRemove" runat="server" CssClass="button" CausesValidation="false" />
		</asp:Panel>
		<asp:Panel ID="panelEditGroupError" runat="server" Visible="false">
			<asp:Label ID="labelErrorMessage" runat="server" />
		</asp:Panel>
		<asp:Panel ID="panelEditGroupMainTabPage" runat="server">
			<uc:EditGroupTabPageGroupSettings ID="tabPageGroupSettings" runat="server" />
		</asp:Panel>
	</form>
</body>
</html>
