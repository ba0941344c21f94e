<%@ Page Language="C#" AutoEventWireup="true" Inherits="GarlaZa.Core.Web.Blank" %>
<!DOCTYPE html>
<html>
<head>
	<title></title>
</head>
<body>
</body>
</html>
