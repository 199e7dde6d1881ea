<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="UpdateUser.aspx.cs" Inherits="users_UpdateUser" %>
<%@ Register Assembly="project2016" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>Online Alarm Registration</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h2>Online Alarm Registration</h2>
        <ajaxToolkit:TabContainer ID="TabContainer1" runat="server" OnActiveTabChanged="TabContainer1_ActiveTabChanged">
            <ajaxToolkit:TabPanel ID="tabSite" runat="server" HeaderText="Alarm Site">
                <table>
                    <tr><td>Location Type</td><td><asp:DropDownList ID="cbLocation" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cbLocation_SelectedIndexChanged" /> Fee: <asp:Label ID="lblFee" runat="server" /></td></tr>
                    <tr><td><asp:Label ID="lblLastName" runat="server" Text="Last Name" /></td><td><asp:TextBox ID="txtLastName" runat="server" /></td></tr>
                    <tr><td><asp:Label ID="lblFirstName" runat="server" Text="First Name" /></td><td><asp:TextBox ID="txtFirstName" runat="server" /></td></tr>
                    <tr><td>Street Number</td><td><asp:TextBox ID="txtStrNum" runat="server" /></td></tr>
                    <tr><td>Street</td><td><asp:TextBox ID="txtStreet" runat="server" />
                        <ajaxToolkit:AutoCompleteExtender ID="txtStreet_AutoCompleteExtender" runat="server" TargetControlID="txtStreet" ServiceMethod="GetCompletionList" MinimumPrefixLength="2" CompletionSetCount="10" />
                        <asp:DropDownList ID="cbStreetList" runat="server" Visible="false" AutoPostBack="true" OnSelectedIndexChanged="cbStreetList_SelectedIndexChanged" />
                        <asp:Button ID="btnValidate" runat="server" Text="Validate Address" CausesValidation="false" OnClick="btnValidate_Click" /></td></tr>
                    <tr><td>Suite</td><td><asp:TextBox ID="txtSuite" runat="server" /></td></tr>
                    <tr><td>City</td><td><asp:TextBox ID="txtCity" runat="server" /></td></tr>
                    <tr><td>State</td><td><asp:TextBox ID="txtState" runat="server" /></td></tr>
                    <tr><td>Zip</td><td><asp:TextBox ID="txtZip" runat="server" /></td></tr>
                    <tr><td id="tdMainPhone" runat="server">Main Phone</td><td><asp:TextBox ID="txtPhone1" runat="server" /> <asp:RequiredFieldValidator ID="PhoneV1" runat="server" ControlToValidate="txtPhone1" ErrorMessage="Main phone required" /></td></tr>
                    <tr><td>Other Phone</td><td><asp:TextBox ID="txtPhone2" runat="server" /></td></tr>
                    <tr><td id="tdEmail1" runat="server">E-mail</td><td><asp:TextBox ID="txtEmail" runat="server" /> <asp:RequiredFieldValidator ID="EmailV1" runat="server" ControlToValidate="txtEmail" ErrorMessage="E-mail required" /></td></tr>
                    <tr><td><asp:Label ID="lblCustom1" runat="server" /></td><td><asp:TextBox ID="txtCustom1" runat="server" /> <asp:RequiredFieldValidator ID="txtCustomFieldValidator1" runat="server" ControlToValidate="txtCustom1" /></td></tr>
                    <tr><td><asp:Label ID="lblCustom2" runat="server" /></td><td><asp:TextBox ID="txtCustom2" runat="server" /> <asp:RequiredFieldValidator ID="txtCustomFieldValidator2" runat="server" ControlToValidate="txtCustom2" /></td></tr>
                    <tr><td>Comments</td><td><asp:TextBox ID="txtComments" runat="server" TextMode="MultiLine" /></td></tr>
                </table>
                <asp:Panel ID="pnlBadAddress" runat="server" />
            </ajaxToolkit:TabPanel>
            <ajaxToolkit:TabPanel ID="tabRP" runat="server" HeaderText="Responsible Party">
                <asp:Button ID="btnCopySite" runat="server" Text="Copy Alarm Site" CausesValidation="false" OnClick="btnCopySite_Click" />
                <table>
                    <tr><td>Last Name</td><td><asp:TextBox ID="txtRPLastName" runat="server" /></td></tr>
                    <tr><td>First Name</td><td><asp:TextBox ID="txtRPFirstName" runat="server" /></td></tr>
                    <tr><td>Street Number</td><td><asp:TextBox ID="txtRPStrNum" runat="server" /></td></tr>
                    <tr><td>Street</td><td><asp:TextBox ID="txtRPStreet" runat="server" /></td></tr>
                    <tr><td>Suite</td><td><asp:TextBox ID="txtRPSuite" runat="server" /></td></tr>
                    <tr><td>City</td><td><asp:TextBox ID="txtRPCity" runat="server" /></td></tr>
                    <tr><td>State</td><td><asp:TextBox ID="txtRPState" runat="server" /></td></tr>
                    <tr><td>Zip</td><td><asp:TextBox ID="txtRPZip" runat="server" /></td></tr>
                    <tr><td>Phone 1</td><td><asp:TextBox ID="txtRPPhone1" runat="server" /></td></tr>
                    <tr><td>Phone 2</td><td><asp:TextBox ID="txtRPPhone2" runat="server" /></td></tr>
                    <tr><td>Phone 3</td><td><asp:TextBox ID="txtRPPhone3" runat="server" /></td></tr>
                    <tr><td>Phone 4</td><td><asp:TextBox ID="txtRPPhone4" runat="server" /></td></tr>
                    <tr><td id="tdEmail2" runat="server">E-mail</td><td><asp:TextBox ID="txtRPEmail" runat="server" /> <asp:RequiredFieldValidator ID="RPeMailV1" runat="server" ControlToValidate="txtRPEmail" ErrorMessage="Responsible party e-mail required" /></td></tr>
                </table>
            </ajaxToolkit:TabPanel>
            <ajaxToolkit:TabPanel ID="tabContacts" runat="server" HeaderText="Contacts">
                <asp:Label ID="lblC1PersonID" runat="server" Visible="false" />
                <table>
                    <tr><td colspan="2"><b>Contact 1</b></td></tr>
                    <tr><td id="tdC1LastName" runat="server">Last Name</td><td><asp:TextBox ID="txtC1LastName" runat="server" /> <asp:RequiredFieldValidator ID="Contact1NameV1" runat="server" ControlToValidate="txtC1LastName" ErrorMessage="Contact 1 name required" /></td></tr>
                    <tr><td>First Name</td><td><asp:TextBox ID="txtC1FirstName" runat="server" /></td></tr>
                    <tr><td>Street Number</td><td><asp:TextBox ID="txtC1StrNum" runat="server" /></td></tr>
                    <tr><td>Street</td><td><asp:TextBox ID="txtC1Street" runat="server" /></td></tr>
                    <tr><td>Suite</td><td><asp:TextBox ID="txtC1Suite" runat="server" /></td></tr>
                    <tr><td>City</td><td><asp:TextBox ID="txtC1City" runat="server" /></td></tr>
                    <tr><td>State</td><td><asp:TextBox ID="txtC1State" runat="server" /></td></tr>
                    <tr><td>Zip</td><td><asp:TextBox ID="txtC1Zip" runat="server" /></td></tr>
                    <tr><td id="tdC1Phone1" runat="server">Phone 1</td><td><asp:TextBox ID="txtC1Phone1" runat="server" /> <asp:RequiredFieldValidator ID="Contact1PhoneV1" runat="server" ControlToValidate="txtC1Phone1" ErrorMessage="Contact 1 phone required" /></td></tr>
                    <tr><td>Phone 2</td><td><asp:TextBox ID="txtC1Phone2" runat="server" /></td></tr>
                    <tr><td>Phone 3</td><td><asp:TextBox ID="txtC1Phone3" runat="server" /></td></tr>
                    <tr><td>Phone 4</td><td><asp:TextBox ID="txtC1Phone4" runat="server" /></td></tr>
                    <tr><td>E-mail</td><td><asp:TextBox ID="txtC1Email" runat="server" /></td></tr>
                </table>
                <asp:Label ID="lblC2PersonID" runat="server" Visible="false" />
                <table>
                    <tr><td colspan="2"><b>Contact 2</b></td></tr>
                    <tr><td id="tdC2LastName" runat="server">Last Name</td><td><asp:TextBox ID="txtC2LastName" runat="server" /> <asp:RequiredFieldValidator ID="Contact2NameV1" runat="server" ControlToValidate="txtC2LastName" ErrorMessage="Contact 2 name required" /></td></tr>
                    <tr><td>First Name</td><td><asp:TextBox ID="txtC2FirstName" runat="server" /></td></tr>
                    <tr><td>Street Number</td><td><asp:TextBox ID="txtC2StrNum" runat="server" /></td></tr>
                    <tr><td>Street</td><td><asp:TextBox ID="txtC2Street" runat="server" /></td></tr>
                    <tr><td>Suite</td><td><asp:TextBox ID="txtC2Suite" runat="server" /></td></tr>
                    <tr><td>City</td><td><asp:TextBox ID="txtC2City" runat="server" /></td></tr>
                    <tr><td>State</td><td><asp:TextBox ID="txtC2State" runat="server" /></td></tr>
                    <tr><td>Zip</td><td><asp:TextBox ID="txtC2Zip" runat="server" /></td></tr>
                    <tr><td id="tdC2Phone1" runat="server">Phone 1</td><td><asp:TextBox ID="txtC2Phone1" runat="server" /> <asp:RequiredFieldValidator ID="Contact2PhoneV1" runat="server" ControlToValidate="txtC2Phone1" ErrorMessage="Contact 2 phone required" /></td></tr>
                    <tr><td>Phone 2</td><td><asp:TextBox ID="txtC2Phone2" runat="server" /></td></tr>
                    <tr><td>Phone 3</td><td><asp:TextBox ID="txtC2Phone3" runat="server" /></td></tr>
                    <tr><td>Phone 4</td><td><asp:TextBox ID="txtC2Phone4" runat="server" /></td></tr>
                    <tr><td>E-mail</td><td><asp:TextBox ID="txtC2Email" runat="server" /></td></tr>
                </table>
            </ajaxToolkit:TabPanel>
            <ajaxToolkit:TabPanel ID="tabCompanies" runat="server" HeaderText="Alarm Companies">
                <table>
                    <tr id="trMonitoredBy" runat="server"><td>Monitored By</td><td><asp:DropDownList ID="cbMonitoredBy" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cbMonitoredBy_SelectedIndexChanged" /> <asp:TextBox ID="txtMonitoredBy" runat="server" Text="-1" style="display: none" /></td></tr>
                    <tr id="trSoldBy" runat="server"><td>Sold By</td><td><asp:DropDownList ID="cbSoldBy" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cbSoldBy_SelectedIndexChanged" /> <asp:TextBox ID="txtSoldBy" runat="server" Text="-1" style="display: none" /></td></tr>
                    <tr id="trServicedBy" runat="server"><td>Serviced By</td><td><asp:DropDownList ID="cbServicedBy" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cbServicedBy_SelectedIndexChanged" /> <asp:TextBox ID="txtServicedBy" runat="server" Text="-1" style="display: none" /></td></tr>
                    <tr id="trInstalledBy" runat="server"><td>Installed By</td><td><asp:DropDownList ID="cbInstalledBy" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cbInstalledBy_SelectedIndexChanged" /> <asp:TextBox ID="txtInstalledBy" runat="server" Text="-1" style="display: none" /></td></tr>
                </table>
            </ajaxToolkit:TabPanel>
        </ajaxToolkit:TabContainer>
        <asp:Button ID="btnPrevious" runat="server" Text="Previous" CausesValidation="false" OnClick="btnPrevious_Click" />
        <asp:Button ID="btnNext" runat="server" Text="Next" CausesValidation="false" OnClick="btnNext_Click" />
        <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="btnSubmit_Click" />
    </form>
</body>
</html>
