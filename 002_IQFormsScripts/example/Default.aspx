<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="IQFormsScripts.Example.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>IQForms example</title>
</head>
<body>
    <form id="form1" runat="server" class="container">
        <asp:Literal ID="litQuestionnaire" runat="server" EnableViewState="false" />
        <asp:Button ID="btnSubmit" runat="server" Text="Submit" CssClass="btn btn-primary" />
        <asp:GridView ID="gvResponses" runat="server" CssClass="table" EnableViewState="false" />
    </form>
</body>
</html>
