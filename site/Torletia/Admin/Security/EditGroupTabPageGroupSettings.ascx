<%@ Control Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.Security.EditGroupTabPageGroupSettings" %>
<p>
	<asp:Label ID="labelGroupName" runat="server" AssociatedControlID="textBoxGroupName" />
	<asp:TextBox ID="textBoxGroupName" runat="server" />
	<asp:RequiredFieldValidator ID="validatorGroupName" runat="server" ControlToValidate="textBoxGroupName" Display="Dynamic" Text="*" />
</p>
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
