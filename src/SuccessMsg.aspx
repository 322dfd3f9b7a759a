<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.SuccessMsg" %>
<!DOCTYPE html>
<html>
<head><title>Message sent</title></head>
<body onload="setTimeout(function () { viewMessageList(' '); }, 3000);">
<%-- lblNoClickMsg says the window closes, or the message list comes back, shortly: viewMessageList
     (SuccessMsg.aspx.cs) does that. --%>
<form id="Form1" runat="server">
<input type="hidden" id="hdnCloseWindow" runat="server" />
<h3><asp:Label id="lblSentMessage" runat="server" /></h3>
<p><asp:HyperLink id="hypReturn" runat="server" NavigateUrl="javascript:void(0)" /></p>
<p><asp:HyperLink id="hypViewSent" runat="server" NavigateUrl="javascript:void(0)" /></p>
<p><asp:Label id="lblNoClickMsg" runat="server" /></p>
</form>
</body>
</html>
