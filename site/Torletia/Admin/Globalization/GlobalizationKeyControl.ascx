<%@ Control Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.GlobalizationKeyControl" %>
<%-- Opened in a window of its own through ControlWrapper.aspx?control=Globalization/GlobalizationKeyControl.ascx&key=K.
     panelKeyRow stays empty: Save takes every child of it for a table row. --%>
<h1><asp:Label ID="labelKey" runat="server" /></h1>
<table class="table">
	<asp:Panel ID="panelKeyRow" runat="server" />
	<tr>
		<td class="td" width="100"><asp:Label ID="labelNewCulture" runat="server" AssociatedControlID="dropDownListNewCulture" /></td>
		<td class="td" colspan="3"><asp:DropDownList ID="dropDownListNewCulture" runat="server" AutoPostBack="true" OnSelectedIndexChanged="dropDownListNewCulture_SelectedIndexChanged" /></td>
	</tr>
</table>
<asp:Button ID="buttonSave" runat="server" CssClass="button" OnClick="ButtonSave_Click" />
<asp:Button ID="buttonRemove" runat="server" CssClass="button" OnClick="ButtonRemove_Click" />
<asp:PlaceHolder ID="placeHolderCloseWindow" runat="server" Visible="false">
	<script>if (window.opener && window.opener.__doPostBack) window.opener.__doPostBack('', ''); window.close();</script>
</asp:PlaceHolder>
