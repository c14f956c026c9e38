/*
 * Edits one journal chosen by the file query parameter and handles up to three form posts in a
 * single Page_Load: the journal source, an entry, and a supplement of that entry. Each post
 * changes the loaded Journal in memory and saves the whole journal back to the directory. After a
 * new entry or supplement is created, the page redirects to that item's edit URL. Otherwise it
 * fills the edit forms from the query parameters and renders a summary of entries and supplements
 * into updateJournalInfo.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Text;

namespace EvtaRen.SimpleJournal.Web.Admin
{
    public class UpdateJournal : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.HtmlControls.HtmlInputText journalSource;
        protected System.Web.UI.HtmlControls.HtmlInputText journalFileName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl updateJournalInfo;
        protected System.Web.UI.HtmlControls.HtmlGenericControl entryHead;
        protected System.Web.UI.HtmlControls.HtmlInputText entryAuthor;
        protected System.Web.UI.HtmlControls.HtmlTextArea entryText;
        protected System.Web.UI.HtmlControls.HtmlInputSubmit entrySubmit;
        protected System.Web.UI.HtmlControls.HtmlGenericControl suppHead;
        protected System.Web.UI.HtmlControls.HtmlTextArea suppText;
        protected System.Web.UI.HtmlControls.HtmlInputSubmit suppSubmit;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["file"] != null)
            {
                string journalDirectory = Server.MapPath("../");
                // The query value is used as the search pattern in the journal directory. The
                // first match is the file to edit; with no match the empty string sends the
                // request to the redirect at the end.
                string filePath = Directory.GetFiles(journalDirectory, Request.QueryString["file"]).FirstOrDefault() ?? "";
                if (filePath.Length > 0)
                {
                    Journal journal = new Journal();
                    journal.Load(filePath);

                    // A journal post replaces the source and saves it at once. Otherwise the form
                    // is filled from the file, and the file name field is disabled so it can only
                    // be shown.
                    if (!string.IsNullOrEmpty(Request.Form["journalSubmit"]))
                    {
                        journal.Source = Request.Form["journalSource"];
                        journal.Save(journalDirectory);
                    }
                    else
                    {
                        journalSource.Value = journal.Source;
                        journalFileName.Value = journal.FileName;
                        journalFileName.Disabled = true;
                    }

                    string redirectTo = "";
                    // Both entry fields only need to be present, not non-empty. Without an entry
                    // parameter a new entry is added; with one, the matching entry is overwritten.
                    if (!string.IsNullOrEmpty(Request.Form["entrySubmit"]) && Request.Form["entryAuthor"] != null && Request.Form["entryText"] != null)
                    {
                        if (string.IsNullOrEmpty(Request.QueryString["entry"]))
                        {
                            var entry = new Entry()
                            {
                                Author = new Author() { Name = Request.Form["entryAuthor"] },
                                Text = Request.Form["entryText"]
                            };
                            journal.SaveEntry(entry);
                            // SaveEntry runs first so that entry.Id is read after the journal has
                            // stored the entry.
                            redirectTo = "UpdateJournal.aspx?file=" + Request.QueryString["file"] + "&entry=" + entry.Id;
                        }
                        else
                        {
                            // new Guid throws on a malformed id, and First throws when no entry
                            // has that id.
                            Entry entry = journal.Entries.Where(attr => attr.Id == new Guid(Request.QueryString["entry"])).First();
                            entry.Author = new Author() { Name = Request.Form["entryAuthor"] };
                            entry.Text = Request.Form["entryText"];
                            journal.SaveEntry(entry);
                        }
                        journal.Save(journalDirectory);
                    }
                    // Runs after any save, so the form shows the values that were just stored.
                    if (!string.IsNullOrEmpty(Request.QueryString["entry"]))
                    {
                        entryHead.InnerHtml = "Update entry";
                        Entry entry = journal.Entries.Where(attr => attr.Id == new Guid(Request.QueryString["entry"])).First();
                        entryAuthor.Value = entry.Author.Name;
                        entryText.Value = entry.Text;
                        entrySubmit.Value = "Update entry";
                    }

                    // The entry is found through the entry query parameter, so a supplement can
                    // only be saved from an entry's edit URL.
                    if (!string.IsNullOrEmpty(Request.Form["suppSubmit"]) && Request.Form["suppText"] != null)
                    {
                        Entry entry = journal.Entries.Where(attr => attr.Id == new Guid(Request.QueryString["entry"])).First();
                        if (string.IsNullOrEmpty(Request.QueryString["supp"]))
                        {
                            var supplement = new Supplement() { Text = Request.Form["suppText"] };
                            entry.SaveSupplement(supplement);
                            redirectTo = "UpdateJournal.aspx?file=" + Request.QueryString["file"] + "&entry=" + Request.QueryString["entry"] + "&supp=" + supplement.Id;
                        }
                        else
                        {
                            // Supplement ids are integers, parsed from the supp parameter.
                            Supplement supplement = entry.Supplements.Where(attr => attr.Id == int.Parse(Request.QueryString["supp"])).First();
                            supplement.Text = Request.Form["suppText"];
                            entry.SaveSupplement(supplement);
                        }
                        // The changed entry is stored back into the journal before the journal is
                        // written to disk.
                        journal.SaveEntry(entry);
                        journal.Save(journalDirectory);
                    }
                    if (!string.IsNullOrEmpty(Request.QueryString["supp"]))
                    {
                        suppHead.InnerHtml = "Update supplement";
                        Supplement supplement = journal.Entries.Where(attr => attr.Id == new Guid(Request.QueryString["entry"])).First().Supplements.Where(attr => attr.Id == int.Parse(Request.QueryString["supp"])).First();
                        suppText.Value = supplement.Text;
                        suppSubmit.Value = "Update supplement";
                    }

                    // The redirect comes after every save. Because endResponse is true, the
                    // summary below is not built for that request. A supplement redirect replaces
                    // an entry redirect set earlier in the same post.
                    if (redirectTo.Length > 0)
                    {
                        Response.Redirect(redirectTo, true);
                    }

                    var sb = new StringBuilder();
                    sb.Append("<h2>Journal information:</h2>");
                    // The Add entry link has no entry parameter, so a post from it creates a new
                    // entry.
                    sb.Append("<p>" + journal.Entries.Count + " entries in this journal. <a href=\"../" + Request.QueryString["file"] + "\" onclick=\"window.open(this.href);return false;\">View journal</a>. [<a href=\"UpdateJournal.aspx?file=" + Request.QueryString["file"] + "\">Add entry</a>]</p>");
                    if (journal.Entries.Count > 0)
                    {
                        sb.Append("<ul>");
                        foreach (Entry entry in journal.Entries)
                        {
                            // The separator is &amp; because the URL is written into an HTML
                            // attribute. Supplement links add &amp;supp=Id to this same URL.
                            string updateLink = "UpdateJournal.aspx?file=" + Request.QueryString["file"] + "&amp;entry=" + entry.Id;
                            sb.Append("<li>");
                            sb.Append("[<a href=\"" + updateLink + "\">Update entry</a>] ");
                            // The creation time is shown in the server's local time zone, using
                            // the default DateTime text form.
                            sb.Append(entry.DateCreated.ToLocalTime());
                            if (entry.Supplements.Count > 0)
                            {
                                sb.Append("<ul>");
                                foreach (Supplement supplement in entry.Supplements)
                                {
                                    sb.Append("<li>");
                                    sb.Append("[<a href=\"" + updateLink + "&amp;supp=" + supplement.Id + "\">Update supplement</a>] ");
                                    sb.Append(supplement.DateAdded.ToLocalTime());
                                    sb.Append("</li>");
                                }
                                sb.Append("</ul>");
                            }
                            sb.Append("</li>");
                        }
                        sb.Append("</ul>");
                    }
                    journal = null;
                    updateJournalInfo.InnerHtml = sb.ToString();
                    sb = null;
                }
                else
                {
                    // No file matched the pattern, so the request goes back to the admin home.
                    Response.Redirect("Default.aspx", true);
                }
            }
            else
            {
                // Without a file parameter there is nothing to edit.
                Response.Redirect("Default.aspx", true);
            }
        }
    }
}
