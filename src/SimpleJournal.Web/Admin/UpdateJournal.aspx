<%@ Page Language="C#" Inherits="EvtaRen.SimpleJournal.Web.Admin.UpdateJournal" %>
<!DOCTYPE html>
<html>
<head>
    <title>Update journal</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Update journal</h1>
        <p><a href="Default.aspx?action=list">List journals</a></p>
        <p><label>Source: <input type="text" id="journalSource" runat="server" /></label></p>
        <p><label>File name: <input type="text" id="journalFileName" runat="server" /></label></p>
        <p><input type="submit" name="journalSubmit" value="Update journal" /></p>
        <div id="updateJournalInfo" runat="server"></div>

        <h2 id="entryHead" runat="server">Add entry</h2>
        <p><label>Author: <input type="text" id="entryAuthor" runat="server" /></label></p>
        <p><textarea id="entryText" runat="server" rows="8" cols="60"></textarea></p>
        <p><input type="submit" id="entrySubmit" runat="server" value="Add entry" /></p>

        <h2 id="suppHead" runat="server">Add supplement</h2>
        <p><textarea id="suppText" runat="server" rows="4" cols="60"></textarea></p>
        <p><input type="submit" id="suppSubmit" runat="server" value="Add supplement" /></p>
    </form>
</body>
</html>
