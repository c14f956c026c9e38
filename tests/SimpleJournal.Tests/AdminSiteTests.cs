/*
 * Runs end-to-end tests against the journal admin web site as a live process spoken to over HTTP.
 * The AdminSite fixture finds the repository root, launches the run script on two free ports, and
 * polls the admin page until it answers; xUnit shares that one running site with every test in
 * AdminSiteTests. Tests post forms through Post, then check the HTTP response and the journal file
 * on disk through Load, which reads it back with the Journal model. Each journal name carries a
 * per-fixture prefix plus a counter, so tests don't collide, and DisposeAsync deletes only the
 * files this run wrote.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace EvtaRen.SimpleJournal.Tests;

/// <summary>Starts the admin site with ./run on free ports and stops it by its process id.</summary>
public sealed class AdminSite : IAsyncLifetime
{
    /// <summary>
    /// A 32-digit hex GUID keeps this run's journal files apart from any others in the site folder,
    /// and is the pattern DisposeAsync deletes by.
    /// </summary>
    readonly string prefix = "test" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// Counter behind NewJournalName, bumped with Interlocked so concurrent callers still get
    /// distinct names.
    /// </summary>
    int journals;
    Process host = null!;

    public string SiteDirectory { get; private set; } = null!;
    public HttpClient Client { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // Walks up from the test output folder to the first folder holding SimpleJournal.slnx,
        // taken as the root holding both run and src; if no parent has it, root ends up null and
        // Path.Combine throws.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "SimpleJournal.slnx")))
        {
            root = Path.GetDirectoryName(root)!;
        }
        SiteDirectory = Path.Combine(root, "src", "SimpleJournal.Web");

        var port = FreePort();
        // The script runs through bash with both PORT and FASTCGI_PORT taken from FreePort, so the
        // site binds ports that were free a moment ago.
        var start = new ProcessStartInfo("bash", Path.Combine(root, "run"));
        start.Environment["PORT"] = port.ToString();
        start.Environment["FASTCGI_PORT"] = FreePort().ToString();
        host = Process.Start(start)!;
        // Redirects are not followed, so tests can read 302 Found and its Location header
        // themselves; relative URLs such as Admin/Default.aspx resolve against the chosen port.
        Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };

        // Polls every half second for up to two minutes, and fails at once if the script has
        // already exited instead of waiting out the deadline.
        var deadline = DateTime.UtcNow.AddMinutes(2);
        while (!await Responds())
        {
            if (host.HasExited || DateTime.UtcNow > deadline)
            {
                throw new Exception("The admin site did not start.");
            }
            await Task.Delay(500);
        }
    }

    public async Task DisposeAsync()
    {
        // kill sends the default TERM signal to the host's process id; the code waits for kill
        // itself, then for the host, before disposing the client and removing this run's journal
        // files.
        Process.Start("kill", host.Id.ToString())!.WaitForExit();
        await host.WaitForExitAsync();
        Client.Dispose();
        foreach (var file in Directory.GetFiles(SiteDirectory, "journal-" + prefix + "-*.xml"))
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Yields prefix-1, prefix-2 and so on; JournalPath turns a name into journal-&lt;name&gt;.xml
    /// in the site folder.
    /// </summary>
    public string NewJournalName() => prefix + "-" + Interlocked.Increment(ref journals);

    public string JournalPath(string name) => Path.Combine(SiteDirectory, "journal-" + name + ".xml");

    public Journal Load(string name)
    {
        var journal = new Journal();
        journal.Load(JournalPath(name));
        return journal;
    }

    public Task<HttpResponseMessage> Post(string url, params string[] fields)
    {
        // Fields alternate name and value, so Post(url, "a", "1", "b", "2") sends a=1&b=2; the
        // count must be even, since a lone last item has no f[1].
        var form = fields.Chunk(2).Select(f => KeyValuePair.Create(f[0], f[1]));
        return Client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    /// <summary>
    /// The response is not checked; tests that create through this helper learn of a failure only
    /// when a later step finds no file.
    /// </summary>
    public async Task<string> CreateJournal(string source)
    {
        var name = NewJournalName();
        await Post("Admin/CreateJournal.aspx", "journalSource", source, "journalFileName", name);
        return name;
    }

    async Task<bool> Responds()
    {
        try
        {
            // Only a success status ends the wait; a refused connection while the site is still
            // starting surfaces as HttpRequestException and counts as not up yet.
            return (await Client.GetAsync("Admin/Default.aspx")).IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            return false;
        }
    }

    static int FreePort()
    {
        // Binding port 0 makes the OS choose an unused loopback port, and stopping the listener
        // right away frees it for the site.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// One running site serves every test here; each test makes its own journal name, so their files
/// never overlap.
/// </summary>
public class AdminSiteTests : IClassFixture<AdminSite>
{
    readonly AdminSite site;

    public AdminSiteTests(AdminSite site)
    {
        this.site = site;
    }

    /// <summary>
    /// The update page addresses a journal by its file name in the query string.
    /// </summary>
    static string Update(string name) => "Admin/UpdateJournal.aspx?file=journal-" + name + ".xml";

    [Fact]
    public async Task CreateJournal_WritesTheJournalAndRedirectsToTheList_ButNothingWithAnEmptyFieldOrATakenName()
    {
        var name = site.NewJournalName();
        var response = await site.Post("Admin/CreateJournal.aspx", "journalSource", "My travels", "journalFileName", name);

        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.EndsWith("Default.aspx?action=list", response.Headers.Location!.OriginalString);
        Assert.Equal("My travels", site.Load(name).Source);

        // An entry is added first so the checks below show the second create left the existing
        // file, entry included, as it was.
        await site.Post(Update(name), "entryAuthor", "Ann", "entryText", "Day one", "entrySubmit", "Add entry");
        var again = await site.Post("Admin/CreateJournal.aspx", "journalSource", "Other travels", "journalFileName", name);
        // A taken name makes the create page fail with 500 rather than overwrite the journal.
        Assert.Equal(HttpStatusCode.InternalServerError, again.StatusCode);
        var kept = site.Load(name);
        Assert.Equal("My travels", kept.Source);
        Assert.Single(kept.Entries);

        var empty = site.NewJournalName();
        // An empty source must write no file at all.
        await site.Post("Admin/CreateJournal.aspx", "journalSource", "", "journalFileName", empty);
        Assert.False(File.Exists(site.JournalPath(empty)));
    }

    [Fact]
    public async Task List_ShowsEachJournalWithItsPreviewAndUpdateLinks()
    {
        var name = await site.CreateJournal("My travels");

        var list = await site.Client.GetStringAsync("Admin/Default.aspx?action=list");

        // The preview link is relative to Admin, so it climbs one folder to the site folder where
        // JournalPath puts the files.
        Assert.Contains("<a href=\"../journal-" + name + ".xml\"", list);
        Assert.Contains("<a href=\"UpdateJournal.aspx?file=journal-" + name + ".xml\">", list);
    }

    [Fact]
    public async Task UpdateJournal_SavesANewSource()
    {
        var name = await site.CreateJournal("My travels");

        var response = await site.Post(Update(name), "journalSource", "Our travels", "journalSubmit", "Update journal");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("Our travels", site.Load(name).Source);
    }

    [Fact]
    public async Task Entries_AreAddedThenUpdatedAtTheirOwnAddress()
    {
        var name = await site.CreateJournal("My travels");

        var added = await site.Post(Update(name), "entryAuthor", "Ann", "entryText", "Day one", "entrySubmit", "Add entry");
        var entry = Assert.Single(site.Load(name).Entries);
        // Adding an entry redirects to that entry's own update address, its id appended as
        // &entry=.
        var entryUrl = added.Headers.Location!.OriginalString;
        Assert.EndsWith("&entry=" + entry.Id, entryUrl);

        await site.Post(entryUrl, "entryAuthor", "Ann B", "entryText", "Day one, revised", "entrySubmit", "Update entry");
        entry = Assert.Single(site.Load(name).Entries);
        Assert.Equal("Ann B", entry.Author.Name);
        Assert.Equal("Day one, revised", entry.Text);
    }

    [Fact]
    public async Task Supplements_AreAddedThenUpdatedAndListedUnderTheirEntry()
    {
        var name = await site.CreateJournal("My travels");
        var entryUrl = (await site.Post(Update(name), "entryAuthor", "Ann", "entryText", "Day one", "entrySubmit", "Add entry")).Headers.Location!.OriginalString;

        var added = await site.Post(entryUrl, "suppText", "A note", "suppSubmit", "Add supplement");
        var supplementUrl = added.Headers.Location!.OriginalString;
        // Supplements are numbered from 1 within their entry, so the first one's address is the
        // entry address plus &supp=1.
        Assert.Equal(entryUrl + "&supp=1", supplementUrl);

        var page = await (await site.Post(supplementUrl, "suppText", "A note, revised", "suppSubmit", "Update supplement")).Content.ReadAsStringAsync();
        Assert.Equal("A note, revised", Assert.Single(Assert.Single(site.Load(name).Entries).Supplements).Text);
        // The page after a supplement update links back to its entry and to the supplement, whose
        // & is written &amp; in the HTML.
        Assert.Contains(">Update entry</a>", page);
        Assert.Contains("&amp;supp=1\">Update supplement</a>", page);
    }

    [Fact]
    public async Task Preview_ServesTheJournalAndItsStylesheetAsXml()
    {
        var name = await site.CreateJournal("My travels");

        var journal = await site.Client.GetAsync("journal-" + name + ".xml");
        var stylesheet = await site.Client.GetAsync("SimpleJournal.xsl");

        // Both files come back as text/xml, and the journal refers to the stylesheet by the
        // relative href SimpleJournal.xsl.
        Assert.Equal("text/xml", journal.Content.Headers.ContentType!.MediaType);
        Assert.Contains("href=\"SimpleJournal.xsl\"", await journal.Content.ReadAsStringAsync());
        Assert.Equal("text/xml", stylesheet.Content.Headers.ContentType!.MediaType);
        Assert.Contains("<xsl:stylesheet", await stylesheet.Content.ReadAsStringAsync());
    }
}
