<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.EditSite" %>
<%@ Register TagPrefix="uc" TagName="EditSiteTabPageSettings" Src="EditSiteTabPageSettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="EditSiteTabPageAccessRights" Src="EditSiteTabPageAccessRights.ascx" %>
<!DOCTYPE html>
<html>
<head>
	<title>Site</title>
</head>
<body>
	<form id="formEditSite" runat="server">
	<h1><asp:Label ID="labelName" runat="server" /></h1>
	<asp:Panel ID="panelSiteMenu" runat="server" CssClass="menu">
		<asp:Button ID="buttonSave" runat="server" CssClass="button" />
		<asp:Button ID="buttonRemove" runat="server" CssClass="button" CausesValidation="false" />
	</asp:Panel>
	<asp:Panel ID="panelNotFound" runat="server" Visible="false">
		<asp:Label ID="labelErrorMessage" runat="server" />
	</asp:Panel>
	<asp:Panel ID="panelSite" runat="server">
		<ca:TabStrip ID="tabStripTabs" runat="server" MultiPageId="multiPageTabs">
			<ca:TabStripTab ID="tabStripTabSettings" runat="server" PageViewId="pageViewSettings" />
			<ca:TabStripTab ID="tabStripTabAccessRights" runat="server" PageViewId="pageViewAccessRights" />
		</ca:TabStrip>
		<ca:MultiPage ID="multiPageTabs" runat="server">
			<ca:PageView ID="pageViewSettings" runat="server">
				<uc:EditSiteTabPageSettings ID="tabPageSettings" runat="server" />
			</ca:PageView>
			<ca:PageView ID="pageViewAccessRights" runat="server">
				<uc:EditSiteTabPageAccessRights ID="tabPageAccessRights" runat="server" />
			</ca:PageView>
		</ca:MultiPage>
	</asp:Panel>
	</form>
</body>
</html>
