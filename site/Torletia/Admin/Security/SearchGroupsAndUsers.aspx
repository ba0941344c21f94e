<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.Security.SearchGroupsAndUsers" %>
<!DOCTYPE html>
<html>
<head>
	<title>Search groups and users</title>
</head>
<body>
	<form id="formSearchGroupsAndUsers" runat="server">
		<h1><asp:Label ID="labelName" runat="server" /></h1>
		<asp:Panel ID="panelSearchGroupsAndUsers" runat="server">
			<asp:Label ID="labelSearchFor" runat="server" AssociatedControlID="textBoxSearchFor" />
			<asp:TextBox ID="textBoxSearchFor" runat="server" />
			<asp:DropDownList ID="dropDownListSearchBy" runat="server" />
			<asp:Button ID="buttonSearch" runat="server" CssClass="button" OnClick="buttonSearch_Click" />
		</asp:Panel>
		<asp:Panel ID="panelSearchResults" runat="server" Visible="false">
			<asp:Table ID="tblSearchResults" runat="server" CssClass="table" CellPadding="2" CellSpacing="0" Width="100%">
				<asp:TableHeaderRow>
					<asp:TableHeaderCell ColumnSpan="4" />
				</asp:TableHeaderRow>
			</asp:Table>
		</asp:Panel>
	</form>
</body>
</html>
