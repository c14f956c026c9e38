/*
 * Wraps the author name that Entry.IsValid requires to be non-empty.
 */
namespace EvtaRen.SimpleJournal {
	public class Author {
		public string Name { get; set; }
	}
}
