/*
 * Creates a new journal from a form post: when both journalSource and journalFileName are
 * non-empty, it builds a Journal, saves it into the parent directory unless that file already
 * exists, then redirects to the admin list.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvtaRen.SimpleJournal.Web.Admin
{
    public class CreateJournal : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Request.Form["journalSource"]) && !string.IsNullOrEmpty(Request.Form["journalFileName"]))
            {
                Journal journal = new Journal();
                journal.Source = Request.Form["journalSource"];
                string fileName = Request.Form["journalFileName"];
                // A posted name of "diary" becomes "journal-diary.xml", which fits the
                // journal-*.xml pattern the list page searches for.
                journal.FileName = "journal-" + fileName + ".xml";
                if (System.IO.File.Exists(System.IO.Path.Combine(Server.MapPath("../"), journal.FileName)))
                {
                    // Throwing here stops the request before Save, so an existing journal file is
                    // never overwritten.
                    throw new Exception("Journal " + journal.FileName + " already exists.");
                }
                journal.Save(Server.MapPath("../"));
                Response.Redirect("Default.aspx?action=list", true);
            }
        }
    }
}
