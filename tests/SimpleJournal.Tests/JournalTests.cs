/*
 * Tests the Journal model without the web site: saving entries and supplements in memory, writing
 * a journal to a folder and reading it back, and the cases where Save or Xml throws. Each test
 * builds its own objects, and only two of them touch the file system.
 */
using Xunit;

namespace EvtaRen.SimpleJournal.Tests;

public class JournalTests
{
    /// <summary>
    /// Every entry built here has an author, since Xml throws for an entry without one, as the last
    /// test shows.
    /// </summary>
    static Entry NewEntry(string text) => new Entry { Author = new Author { Name = "Ann" }, Text = text };

    [Fact]
    public void SaveEntry_AddsANewEntryWithItsDates_AndUpdatesTheSameEntryWhenSavedAgain()
    {
        var journal = new Journal();
        var entry = NewEntry("Day one");

        journal.SaveEntry(entry);
        Assert.Same(entry, Assert.Single(journal.Entries));
        // A new entry gets both dates stamped with the same value; saving it again keeps a single
        // entry and changes its text in place rather than adding a second.
        Assert.NotEqual(default, entry.DateCreated);
        Assert.Equal(entry.DateCreated, entry.DateUpdated);

        entry.Text = "Day one, revised";
        journal.SaveEntry(entry);
        Assert.Equal("Day one, revised", Assert.Single(journal.Entries).Text);
    }

    [Fact]
    public void SaveSupplement_NumbersNewSupplements_AndUpdatesTheOneWithThatId()
    {
        var entry = NewEntry("Day one");
        var first = new Supplement { Text = "first" };
        var second = new Supplement { Text = "second" };

        entry.SaveSupplement(first);
        entry.SaveSupplement(second);
        // New supplements get ids 1 and 2 in save order; saving one that already has an id
        // replaces it in place and keeps the order.
        Assert.Equal(new[] { 1, 2 }, entry.Supplements.Select(s => s.Id));
        Assert.NotEqual(default, second.DateAdded);

        second.Text = "second, revised";
        entry.SaveSupplement(second);
        Assert.Equal(new[] { "first", "second, revised" }, entry.Supplements.Select(s => s.Text));
    }

    [Fact]
    public void Save_WritesFileNameIntoTheFolder_AndLoadReadsItAllBack()
    {
        // A fresh temp folder, deleted with its contents in finally even when an assertion fails.
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var journal = new Journal { Source = "My travels", FileName = "journal-travels.xml" };
            var entry = NewEntry("Day one");
            journal.SaveEntry(entry);
            entry.SaveSupplement(new Supplement { Text = "A note" });
            journal.Save(folder);

            var loaded = new Journal();
            loaded.Load(Path.Combine(folder, "journal-travels.xml"));

            Assert.Equal("My travels", loaded.Source);
            Assert.Equal("journal-travels.xml", loaded.FileName);
            var read = Assert.Single(loaded.Entries);
            Assert.Equal(entry.Id, read.Id);
            Assert.Equal("Ann", read.Author.Name);
            // Dates are compared in the sortable s format, to the whole second, so any sub-second
            // part is not asserted.
            Assert.Equal(entry.DateCreated.ToString("s"), read.DateCreated.ToString("s"));
            Assert.Equal(entry.DateUpdated.ToString("s"), read.DateUpdated.ToString("s"));
            Assert.Equal("Day one", read.Text);
            var supplement = Assert.Single(read.Supplements);
            Assert.Equal(1, supplement.Id);
            Assert.Equal(entry.Supplements[0].DateAdded.ToString("s"), supplement.DateAdded.ToString("s"));
            Assert.Equal("A note", supplement.Text);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void SaveAndXml_RefuseWhatIsNotValid()
    {
        // The file name points one folder above the target; the GUID keeps it from matching any
        // existing file, so the File.Exists check shows Save wrote nothing outside.
        var escaped = "journal-" + Guid.NewGuid() + ".xml";
        var outside = new Journal { Source = "a", FileName = "../" + escaped };
        Assert.Throws<Exception>(() => outside.Save(Path.Combine(Path.GetTempPath(), "site")));
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), escaped)));

        // Xml throws when either Source or FileName is missing.
        Assert.Throws<Exception>(() => new Journal { FileName = "journal-a.xml" }.Xml());
        Assert.Throws<Exception>(() => new Journal { Source = "a" }.Xml());

        var journal = new Journal { Source = "a", FileName = "journal-a.xml" };
        var entry = new Entry { Text = "no author" };
        journal.SaveEntry(entry);
        Assert.Throws<Exception>(() => journal.Xml());

        entry.Author = new Author { Name = "Ann" };
        // Adding straight to Supplements skips SaveSupplement, so the Id stays 0, which Xml also
        // rejects.
        entry.Supplements.Add(new Supplement { Text = "never saved, so id 0" });
        Assert.Throws<Exception>(() => journal.Xml());
    }
}
