<%@ Control Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.EditUserTabPageUserSettings" %>
<table>
	<tr>
		<td><asp:Label ID="labelGivenName" runat="server" AssociatedControlID="textBoxGivenName" /></td>
		<td><asp:TextBox ID="textBoxGivenName" runat="server" />
			<asp:RequiredFieldValidator ID="validatorGivenName1" runat="server" ControlToValidate="textBoxGivenName" Display="Dynamic" Text="*" />
			<asp:RegularExpressionValidator ID="validatorGivenName2" runat="server" ControlToValidate="textBoxGivenName" ValidationExpression=".{1,255}" Display="Dynamic" Text="*" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="labelSurName" runat="server" AssociatedControlID="textBoxSurName" /></td>
		<td><asp:TextBox ID="textBoxSurName" runat="server" />
			<asp:RequiredFieldValidator ID="validatorSurName1" runat="server" ControlToValidate="textBoxSurName" Display="Dynamic" Text="*" />
			<asp:RegularExpressionValidator ID="validatorSurName2" runat="server" ControlToValidate="textBoxSurName" ValidationExpression=".{1,255}" Display="Dynamic" Text="*" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="labelEmail" runat="server" AssociatedControlID="textBoxEmail" /></td>
		<td><asp:TextBox ID="textBoxEmail" runat="server" />
			<asp:RequiredFieldValidator ID="validatorEmail1" runat="server" ControlToValidate="textBoxEmail" Display="Dynamic" Text="*" />
			<asp:RegularExpressionValidator ID="validatorEmail2" runat="server" ControlToValidate="textBoxEmail" ValidationExpression="[^@\s]+@[^@\s]+" Display="Dynamic" Text="*" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="labelDateOfBirth" runat="server" /></td>
		<td><asp:DropDownList ID="dropDownListDateYear" runat="server" AutoPostBack="true" OnSelectedIndexChanged="dropDownListDateYear_SelectedIndexChanged" />
			<asp:CompareValidator ID="validatorDateYear" runat="server" ControlToValidate="dropDownListDateYear" Operator="NotEqual" ValueToCompare="0" Display="Dynamic" Text="*" />
			<asp:DropDownList ID="dropDownListDateMonth" runat="server" AutoPostBack="true" OnSelectedIndexChanged="dropDownListDateMonth_SelectedIndexChanged" />
			<asp:CompareValidator ID="validatorDateMonth" runat="server" ControlToValidate="dropDownListDateMonth" Operator="NotEqual" ValueToCompare="0" Display="Dynamic" Text="*" />
			<asp:DropDownList ID="dropDownListDateDay" runat="server" />
			<asp:CompareValidator ID="validatorDateDay" runat="server" ControlToValidate="dropDownListDateDay" Operator="NotEqual" ValueToCompare="0" Display="Dynamic" Text="*" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="labelLanguage" runat="server" AssociatedControlID="dropDownListLanguage" /></td>
		<td><asp:DropDownList ID="dropDownListLanguage" runat="server" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="labelUserName" runat="server" AssociatedControlID="textBoxUserName" /></td>
		<td><asp:TextBox ID="textBoxUserName" runat="server" />
			<asp:RequiredFieldValidator ID="validatorUserName" runat="server" ControlToValidate="textBoxUserName" Display="Dynamic" Text="*" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="labelAlias" runat="server" AssociatedControlID="textBoxAlias" /></td>
		<td><asp:TextBox ID="textBoxAlias" runat="server" />
			<asp:RequiredFieldValidator ID="validatorAlias" runat="server" ControlToValidate="textBoxAlias" Display="Dynamic" Text="*" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="labelPassword" runat="server" AssociatedControlID="textBoxPassword" /></td>
		<td><asp:TextBox ID="textBoxPassword" runat="server" TextMode="Password" />
			<asp:RequiredFieldValidator ID="validatorPassword" runat="server" ControlToValidate="textBoxPassword" Display="Dynamic" Text="*" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="labelConfirmPassword" runat="server" AssociatedControlID="textBoxConfirmPassword" /></td>
		<td><asp:TextBox ID="textBoxConfirmPassword" runat="server" TextMode="Password" />
			<asp:RequiredFieldValidator ID="validatorConfirmPassword1" runat="server" ControlToValidate="textBoxConfirmPassword" Display="Dynamic" Text="*" />
			<asp:CompareValidator ID="validatorConfirmPassword2" runat="server" ControlToValidate="textBoxConfirmPassword" ControlToCompare="textBoxPassword" Display="Dynamic" Text="*" /></td>
	</tr>
</table>
<table>
	<tr>
		<td><asp:Label ID="labelAvailableGroups" runat="server" AssociatedControlID="listBoxAvailableGroups" /></td>
		<td></td>
		<td><asp:Label ID="labelSelectedGroups" runat="server" AssociatedControlID="listBoxSelectedGroups" /></td>
	</tr>
	<tr>
		<td><asp:ListBox ID="listBoxAvailableGroups" runat="server" SelectionMode="Multiple" Rows="8" /></td>
		<td><asp:Button ID="buttonAddGroupToList" runat="server" CssClass="button" Text=">>" CausesValidation="false" /><br />
			<asp:LinkButton ID="linkButtonRemoveGroupFromList" runat="server" Text="&lt;&lt;" CausesValidation="false" /></td>
		<td><asp:ListBox ID="listBoxSelectedGroups" runat="server" SelectionMode="Multiple" Rows="8" /></td>
	</tr>
</table>
