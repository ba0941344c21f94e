<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web._Default" %>
<!DOCTYPE html>
<html>
<head>
	<title>Administration</title>
	<style>html, body, form { height: 100%; margin: 0; } iframe { display: block; border: 0; width: 100%; height: 100%; }</style>
</head>
<body>
	<form id="Default" runat="server" style="display: flex; flex-direction: column">
		<div><asp:Button ID="buttonLogout" runat="server" /></div>
		<ca:Splitter ID="frameSplitter" runat="server" style="flex: 1">
			<ca:SplitterPaneContent ID="SSMenu" runat="server" Width="240px"><iframe name="menu" src="Menu.aspx"></iframe></ca:SplitterPaneContent>
			<ca:SplitterPaneContent ID="SSMain" runat="server" style="flex: 1"><iframe name="main" src="Blank.aspx"></iframe></ca:SplitterPaneContent>
		</ca:Splitter>
	</form>
</body>
</html>
