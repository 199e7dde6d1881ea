<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RegFormPreview.aspx.cs" Inherits="RegForm_RegFormPreview" %>
<%@ Register Assembly="project2016" Namespace="C1.Web.UI.Controls.C1MultiPage" TagPrefix="c1" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>Registration Form</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:HyperLink ID="aMain" runat="server" NavigateUrl="../Default.aspx" Text="Home" />
        <asp:HyperLink ID="aUser" runat="server" NavigateUrl="../users/Default.aspx" Text="Register another account" />
        <p><asp:Label ID="lblNote" runat="server" /></p>
        <c1:C1MultiPage ID="C1MultiPage1" runat="server">
            <c1:C1PageView ID="ReportView" runat="server" />
        </c1:C1MultiPage>
    </form>
</body>
</html>
