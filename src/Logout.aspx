<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.Logout" %>
<!DOCTYPE html>
<html>
<head><title>Sign out</title></head>
<body>
<script type="text/javascript">top.location.replace('Login.aspx');</script>
<a href="Login.aspx" target="_top">Login.aspx</a>
</body>
</html>
