<%@ Control Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.EditSiteTabPageSettings" %>
<asp:Panel ID="panelSite" runat="server">
	<table class="table">
		<tr>
			<td class="td"><asp:Label ID="labelSiteName" runat="server" AssociatedControlID="textBoxSiteName" /></td>
			<td class="td">
				<asp:TextBox ID="textBoxSiteName" runat="server" MaxLength="255" />
				<asp:RequiredFieldValidator ID="validatorSiteName" runat="server" ControlToValidate="textBoxSiteName" Display="Dynamic" EnableClientScript="false" Text="*" />
			</td>
		</tr>
		<tr>
			<td class="td"><asp:Label ID="labelSiteCulture" runat="server" AssociatedControlID="dropDownListCulture" /></td>
			<td class="td">
				<asp:DropDownList ID="dropDownListCulture" runat="server" />
				<asp:RequiredFieldValidator ID="validatorSiteCulture" runat="server" ControlToValidate="dropDownListCulture" Display="Dynamic" EnableClientScript="false" Text="*" />
			</td>
		</tr>
		<tr>
			<td class="td" valign="top"><asp:Label ID="labelAlias" runat="server" AssociatedControlID="textBoxAddAlias" /></td>
			<td class="td">
				<asp:TextBox ID="textBoxAddAlias" runat="server" MaxLength="255" />
				<asp:Button ID="buttonAddAlias" runat="server" CssClass="button" CausesValidation="false" OnClick="buttonAddAlias_Click" /><br />
				<asp:ListBox ID="listBoxAlias" runat="server" Rows="5" SelectionMode="Single" />
				<asp:LinkButton ID="linkButtonRemoveAlias" runat="server" CausesValidation="false" OnClick="linkButtonRemoveAlias_Click"><img src="../images/general/remove.png" alt="x" /></asp:LinkButton>
			</td>
		</tr>
	</table>
</asp:Panel>
