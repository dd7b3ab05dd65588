<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="popuppage.aspx.cs" Inherits="PopUpPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>lookup</title>
    <link rel="stylesheet" href="node_modules/jquery-easyui/css/easyui.css" />
    <script src="node_modules/jquery-easyui/js/jquery.min.js"></script>
    <script src="node_modules/jquery-easyui/js/jquery.easyui.min.js"></script>
</head>
<body>
    <form runat="server">
        <table id="grid"></table>
        <script>
            if (typeof showColumns != "undefined")
            {
                $("#grid").datagrid({ columns: [showColumns] });
            }
        </script>
    </form>
</body>
</html>
