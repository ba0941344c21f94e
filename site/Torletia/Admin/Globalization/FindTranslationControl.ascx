<%@ Control Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.FindTranslationControl" %>
<asp:Panel ID="panelSearch" runat="server">
	<asp:Label ID="labelSearch" runat="server" AssociatedControlID="textBoxSearch" />
	<asp:TextBox ID="textBoxSearch" runat="server" />
	<asp:RequiredFieldValidator ID="validatorSearch" runat="server" ControlToValidate="textBoxSearch" Display="Dynamic" EnableClientScript="false" Text="*" />
	<asp:Button ID="buttonSearch" runat="server" CssClass="button" OnClick="buttonSearch_Click" />
</asp:Panel>
<asp:Panel ID="panelResult" runat="server" Visible="false">
	<table class="table">
		<asp:Repeater ID="repeaterSearchResult" runat="server">
			<ItemTemplate>
				<tr>
					<td class="td"><%# HttpUtility.HtmlEncode((string)Container.DataItem) %></td>
					<td class="td"><a href="<%# "../ControlWrapper.aspx?control=Globalization/GlobalizationKeyControl.ascx&amp;key=" + HttpUtility.UrlEncode((string)Container.DataItem) %>" onclick="window.open(this.href, 'GlobalizationKey', 'width=520,height=400,resizable=yes,scrollbars=yes'); return false;">Edit</a></td>
					<td class="td"><asp:LinkButton ID="linkButtonRemoveKey" runat="server" CommandArgument="<%# Container.DataItem %>" OnCommand="LinkButtonRemoveKey_Command"><img src="../images/general/remove.png" alt="Remove" /></asp:LinkButton></td>
				</tr>
			</ItemTemplate>
		</asp:Repeater>
	</table>
</asp:Panel>
