<%@ Control Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.EditSiteTabPageAccessRights" %>
<asp:Panel ID="panelSiteAccessRights" runat="server">
	<asp:Panel ID="panelSiteAccessRightsSearch" runat="server">
		<asp:Label ID="labelSearchFor" runat="server" AssociatedControlID="textBoxSearchFor" />
		<asp:TextBox ID="textBoxSearchFor" runat="server" />
		<asp:DropDownList ID="dropDownListSearchBy" runat="server" />
		<asp:Button ID="buttonSearch" runat="server" CssClass="button" CausesValidation="false" OnClick="buttonSearch_Click" />
	</asp:Panel>
	<asp:Panel ID="panelSiteAccessRightsSearchResults" runat="server" Visible="false">
		<asp:Repeater ID="repeaterSearchResults" runat="server">
			<HeaderTemplate><table class="table"></HeaderTemplate>
			<ItemTemplate>
				<tr>
					<td class="td"><img src='<%# Eval("icon") %>' width="16" height="16" alt="" /></td>
					<td class="td"><a href='<%# Eval("link") %>'><%# HttpUtility.HtmlEncode(Eval("name")) %></a></td>
					<td class="td"><asp:Button ID="buttonAdd" runat="server" CssClass="button" CausesValidation="false" CommandName='<%# Eval("add") %>' CommandArgument='<%# Eval("id") %>' /></td>
				</tr>
			</ItemTemplate>
			<FooterTemplate></table></FooterTemplate>
		</asp:Repeater>
	</asp:Panel>
	<asp:Panel ID="panelSiteAccessRightsNotFound" runat="server" Visible="false">
		<asp:Label ID="labelNotFound" runat="server" />
	</asp:Panel>
	<asp:Table ID="tblSiteAccessRights" runat="server" CssClass="table" CellPadding="0" CellSpacing="0" />
</asp:Panel>
