<%@ Page Language="C#" Inherits="EvtaRen.SimpleJournal.Web.Admin.CreateJournal" %>
<!DOCTYPE html>
<html>
<head>
    <title>Create journal</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Create journal</h1>
        <p><a href="Default.aspx?action=list">List journals</a></p>
        <p><label>Source: <input type="text" name="journalSource" /></label></p>
        <p><label>File name: journal-<input type="text" name="journalFileName" />.xml</label></p>
        <p><input type="submit" value="Create journal" /></p>
    </form>
</body>
</html>
