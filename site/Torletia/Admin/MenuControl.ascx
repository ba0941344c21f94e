<%@ Control Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.MenuControl" %>
<script>function ss_MenuItemSelect(id) { document.cookie = "GarlaZaMenu=" + id + "; path=/"; }</script>
<ca:NavBar ID="navBarMenu" runat="server">
	<ServerTemplates>
		<ca:NavigationCustomTemplate ID="ControlTemplate" runat="server">
			<Template><asp:PlaceHolder ID="placeHolderControl" runat="server" /><%# LoadModuleMenuControl(Container) %></Template>
		</ca:NavigationCustomTemplate>
		<ca:NavigationCustomTemplate ID="SettingsTreeTemplate" runat="server">
			<Template><ca:TreeView ID="treeViewSettings" runat="server" /><%# LoadSettingsMenuTree(Container) %></Template>
		</ca:NavigationCustomTemplate>
	</ServerTemplates>
</ca:NavBar>
