<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="codebehind/Default.aspx.cs" Inherits="_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Contact us</title>
    <style>#logo { font-size: 3em; } .error { color: red; }</style>
    <asp:Literal ID="ltrDrop" runat="server"><style>#logo { font-size: 1.5em; }</style></asp:Literal>
</head>
<body>
    <div id="logo">Back end</div>
    <form id="form1" runat="server">
        <asp:HiddenField ID="hfCounterStart" runat="server" />
        <asp:HiddenField ID="hVisitID" runat="server" />
        <asp:HiddenField ID="hSessionID" runat="server" />
        <asp:HiddenField ID="hPageID" runat="server" />
        <asp:HiddenField ID="hFname" runat="server" />
        <asp:HiddenField ID="hLname" runat="server" />
        <asp:HiddenField ID="hAddress1" runat="server" />
        <asp:HiddenField ID="hAddress2" runat="server" />
        <asp:HiddenField ID="hCity" runat="server" />
        <asp:HiddenField ID="hCounty" runat="server" />
        <asp:HiddenField ID="hZip" runat="server" />
        <asp:HiddenField ID="hEmail" runat="server" />
        <asp:HiddenField ID="hPhone" runat="server" />
        <asp:HiddenField ID="hVersionID" runat="server" Value="1" />
        <asp:Label ID="errormsg" runat="server" CssClass="error" style="visibility: hidden" />
        <p><label id="Fname1" runat="server" for="Fname">First name</label> <asp:TextBox ID="Fname" runat="server" /></p>
        <p><label id="LName1" runat="server" for="LName">Last name</label> <asp:TextBox ID="LName" runat="server" /></p>
        <p><label id="Address11" runat="server" for="Address1">Address</label> <asp:TextBox ID="Address1" runat="server" /></p>
        <p><label id="Address21" runat="server" for="Address2">Address line 2</label> <asp:TextBox ID="Address2" runat="server" /></p>
        <p><label id="City1" runat="server" for="City">City</label> <asp:TextBox ID="City" runat="server" /></p>
        <p><label id="County1" runat="server" for="county">County</label> <asp:DropDownList ID="county" runat="server" /></p>
        <p><label id="Zip1" runat="server" for="Zip">Zip</label> <asp:TextBox ID="Zip" runat="server" /></p>
        <p><label id="Phone1" runat="server" for="Phone">Phone</label> <asp:TextBox ID="Phone" runat="server" /></p>
        <p><label id="Email1" runat="server" for="Email">Email</label> <asp:TextBox ID="Email" runat="server" /></p>
        <asp:Button ID="btnSubmit" runat="server" Text="Continue" OnClick="btnSubmit_Click" />
        <asp:Label ID="Label1" runat="server" />
        <asp:Literal ID="ltrPixel" runat="server" />
    </form>
</body>
</html>
