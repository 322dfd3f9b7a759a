<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.DateChooser" %>
<!DOCTYPE html>
<html>
<head><title>Date</title></head>
<body>
<form id="Form1" runat="server">
<asp:Calendar id="calDate" runat="server" OnDayRender="calDate_DayRender" OnSelectionChanged="calDate_SelectionChanged" />
<asp:Literal id="litJScript" runat="server" />
</form>
</body>
</html>
