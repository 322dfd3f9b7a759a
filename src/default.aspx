<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Mail</title></head>
<frameset rows="40,*">
	<frame name="toolbar" src="ToolBarFrame.aspx" scrolling="no" />
	<frameset cols="240,*">
		<frame name="folderlist" src="FolderList.aspx" />
		<frame name="rightframe" src="Home.aspx" />
	</frameset>
</frameset>
</html>
