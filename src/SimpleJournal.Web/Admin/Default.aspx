<%@ Page Language="C#" Inherits="EvtaRen.SimpleJournal.Web.Admin.Default" %>
<!DOCTYPE html>
<html>
<head>
    <title>SimpleJournal admin</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>SimpleJournal admin</h1>
        <p><a href="Default.aspx?action=list">List journals</a> | <a href="CreateJournal.aspx">Create journal</a></p>
        <div id="adminContent" runat="server"></div>
    </form>
</body>
</html>
