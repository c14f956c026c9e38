/*
 * Builds the admin home page. For the query action "list" it searches the parent directory for
 * journal-*.xml files and writes an HTML list into adminContent, with a preview link and an edit
 * link for each file. If no file matches, it shows a short message instead. Any other action, or
 * no action, leaves adminContent as the markup defines it.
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
    public class Default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl adminContent;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["action"] != null)
            {
                switch (Request.QueryString["action"])
                {
                    case "list":
                        string journalDirectory = Server.MapPath("../");
                        string[] fileNames = Directory.GetFiles(journalDirectory, "journal-*.xml");
                        if (fileNames.Count() > 0)
                        {
                            var sb = new StringBuilder();
                            sb.Append("<ul>");
                            foreach (string filePath in fileNames)
                            {
                                // Strips the mapped directory text from each full path. If the
                                // directory were "D:\site\", then "D:\site\journal-a.xml" would
                                // become "journal-a.xml".
                                string fileName = filePath.Replace(journalDirectory, "");
                                // The preview link points at the raw file one level up and opens
                                // it in a new window; returning false keeps the current page in
                                // place. The edit link passes the same name as the file parameter
                                // that UpdateJournal reads.
                                sb.Append("<li>[<a href=\"../" + Server.UrlEncode(fileName) + "\" onclick=\"window.open(this.href);return false;\">Preview</a>] <a href=\"UpdateJournal.aspx?file=" + Server.UrlEncode(fileName) + "\">" + Server.HtmlEncode(fileName) + "</a></li>");
                            }
                            sb.Append("</ul>");
                            adminContent.InnerHtml = sb.ToString();
                            sb = null;
                        }
                        else
                        {
                            adminContent.InnerHtml = "<p>There are currently no journals.</p>";
                        }
                        break;
                }
            }
        }
    }
}
