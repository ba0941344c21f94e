<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.EditGlobalization" %>
<%@ Register TagPrefix="uc" TagName="FindTranslationControl" Src="FindTranslationControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="AddTranslationControl" Src="AddTranslationControl.ascx" %>
<!DOCTYPE html>
<html>
<head>
	<title>Globalization</title>
</head>
<body>
	<form id="Globalization" runat="server">
		<ca:TabStrip ID="tabStripTabs" runat="server" MultiPageId="multiPageTabs">
			<ca:TabStripTab ID="tabstripTabFindTranslation" runat="server" PageViewId="pageViewFindTranslation" />
			<ca:TabStripTab ID="tabstripTabAddKey" runat="server" PageViewId="pageViewAddKey" />
		</ca:TabStrip>
		<ca:MultiPage ID="multiPageTabs" runat="server">
			<ca:PageView ID="pageViewFindTranslation" runat="server">
				<uc:FindTranslationControl ID="findTranslation" runat="server" />
			</ca:PageView>
			<ca:PageView ID="pageViewAddKey" runat="server">
				<uc:AddTranslationControl ID="addTranslation" runat="server" />
			</ca:PageView>
		</ca:MultiPage>
	</form>
</body>
</html>
