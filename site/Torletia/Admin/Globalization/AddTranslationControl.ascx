<%@ Control Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.AddTranslationControl" %>
<asp:Panel ID="panelAdd" runat="server">
	<table class="table">
		<tr>
			<td class="td"><asp:Label ID="labelAdd" runat="server" AssociatedControlID="textBoxNewKey" /></td>
			<td class="td">
				<asp:TextBox ID="textBoxNewKey" runat="server" MaxLength="255" CssClass="input" />
				<asp:RequiredFieldValidator ID="validatorAddRequired" runat="server" ControlToValidate="textBoxNewKey" Display="Dynamic" EnableClientScript="false" Text="*" />
			</td>
		</tr>
		<tr>
			<td class="td"><asp:Label ID="labelText" runat="server" AssociatedControlID="textBoxText" /></td>
			<td class="td">
				<asp:TextBox ID="textBoxText" runat="server" Columns="60" CssClass="input" />
				<asp:RequiredFieldValidator ID="validatorAddTextRequired" runat="server" ControlToValidate="textBoxText" Display="Dynamic" EnableClientScript="false" Text="*" />
			</td>
		</tr>
		<tr>
			<td class="td"><asp:Label ID="labelCulture" runat="server" AssociatedControlID="dropDownListCulture" /></td>
			<td class="td"><asp:DropDownList ID="dropDownListCulture" runat="server" /></td>
		</tr>
		<tr>
			<td class="td"></td>
			<td class="td"><asp:Button ID="buttonAddTranslation" runat="server" CssClass="button" /></td>
		</tr>
	</table>
</asp:Panel>
