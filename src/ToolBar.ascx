<%@ Control Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.Toolbar" %>
<%@ Register TagPrefix="pw" Namespace="Priveren.Web.Common" Assembly="Priveren.Web" %>
<asp:Label id="lblLoggedIn" runat="server" /> <asp:Label id="lblUserInfo" runat="server" />
| <asp:LinkButton id="lnkLogOut" runat="server" OnClick="OnLogOut_Click" />
| <pw:ImageLinkButton id="lnkHelp" runat="server" OnClick="OnHelpClick" />
