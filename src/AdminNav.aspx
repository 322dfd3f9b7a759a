<%@ Page Language="C#" AutoEventWireup="true" Inherits="Priveren.Web.Client.AdminNav" %>
<script type="text/javascript">
// The code writes the form forumLogin (user name and password for the administration pages) above: send it.
if (document.forms['forumLogin']) document.forms['forumLogin'].submit();
</script>
