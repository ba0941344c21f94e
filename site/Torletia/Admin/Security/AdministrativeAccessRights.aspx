<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.AdministrativeAccessRights" %>
<!DOCTYPE html>
<html>
<head>
	<title>Administrative access rights</title>
</head>
<body>
	<form id="formAdministrativeAccessRights" runat="server">
	<asp:Panel ID="panelAdministrativeAccessRights" runat="server">
		<h1><asp:Label ID="labelName" runat="server" /></h1>
		<asp:Panel ID="panelAdministrativeAccessRightsMenu" runat="server" CssClass="menu">
			<asp:Button ID="buttonSave" runat="server" CssClass="button" />
		</asp:Panel>
		<asp:Panel ID="panelAdministrativeAccessRightsMain" runat="server">
			<asp:Panel ID="panelAdministrativeAccessRightsSearch" runat="server">
				<asp:Label ID="labelSearchFor" runat="server" AssociatedControlID="textBoxSearchFor" />
				<asp:TextBox ID="textBoxSearchFor" runat="server" />
				<asp:DropDownList ID="dropDownListSearchBy" runat="server" />
				<asp:Button ID="buttonSearch" runat="server" CssClass="button" OnClick="buttonSearch_Click" />
			</asp:Panel>
			<asp:Panel ID="panelAdministrativeAccessRightsSearchResults" runat="server" Visible="false">
				<asp:Repeater ID="repeaterSearchResults" runat="server">
					<HeaderTemplate><table class="table"></HeaderTemplate>
					<ItemTemplate>
						<tr>
							<td class="td"><img src='<%# Eval("icon") %>' width="16" height="16" alt="" /></td>
							<td class="td"><a href='<%# Eval("link") %>'><%# HttpUtility.HtmlEncode(Eval("name")) %></a></td>
							<td class="td"><asp:Button ID="buttonAdd" runat="server" CssClass="button" CommandName='<%# Eval("add") %>' CommandArgument='<%# Eval("id") %>' /></td>
						</tr>
					</ItemTemplate>
					<FooterTemplate></table></FooterTemplate>
				</asp:Repeater>
			</asp:Panel>
			<asp:Panel ID="panelAdministrativeAccessRightsNotFound" runat="server" Visible="false">
				<asp:Label ID="labelNotFound" runat="server" />
			</asp:Panel>
			<asp:Table ID="tblAdministrativeAccessRights" runat="server" CssClass="table" CellPadding="0" CellSpacing="0" />
		</asp:Panel>
	</asp:Panel>
	</form>
</body>
</html>
