<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.Torletia.Admin.ActiveLicense" %>
<!DOCTYPE html>
<html>
<head>
	<title>Active licence</title>
	<style>.licenseWarning { color: #c00; }</style>
</head>
<body>
	<form id="formActiveLicense" runat="server">
		<table class="table">
			<tr><td class="td">Issued to</td><td class="td"><asp:Label ID="labelIssuedTo" runat="server" /></td></tr>
			<tr><td class="td">Issued</td><td class="td"><asp:Label ID="labelIssued" runat="server" /></td></tr>
			<tr><td class="td">Expires</td><td id="tdExpires" runat="server" class="td"><asp:Label ID="labelExpires" runat="server" /></td></tr>
			<tr><td class="td">Sites</td><td id="tdMaxSites" runat="server" class="td"><asp:Label ID="labelMaxNumSites" runat="server" /></td></tr>
			<tr><td class="td">Users</td><td id="tdMaxUsers" runat="server" class="td"><asp:Label ID="labelMaxNumUsers" runat="server" /></td></tr>
			<tr><td class="td">IP addresses</td><td class="td"><asp:Label ID="labelIPs" runat="server" /></td></tr>
		</table>
		<asp:DataList ID="dataListLicensedProducts" runat="server" RepeatColumns="2" RepeatDirection="Horizontal" Width="100%">
			<ItemTemplate>
				<table id="tblProduct" runat="server" class="table">
					<tr>
						<td class="td"><asp:Image ID="imageProductLogo" runat="server" /></td>
						<td class="td"><asp:Label ID="labelProductName" runat="server" /></td>
					</tr>
					<tr>
						<td class="td" colspan="2"><asp:ListBox ID="listBoxAssemblies" runat="server" Rows="4" Width="100%" /></td>
					</tr>
				</table>
			</ItemTemplate>
		</asp:DataList>
	</form>
</body>
</html>
