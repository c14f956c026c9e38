/*
 * Holds one journal entry's author, text, timestamps and supplements; Journal sets the internal id
 * and date fields when saving or loading, and SaveSupplement numbers and stores supplements.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaRen.SimpleJournal {
	public class Entry {
		internal Guid id;
		internal DateTime dateCreated;
		internal DateTime dateUpdated;
		internal List<Supplement> supplements;

		public Entry() {
			Text = "";
			id = Guid.NewGuid();
			supplements = new List<Supplement>();
		}

		public Guid Id {
			get {
				return id;
			}
		}

		public Author Author { get; set; }

		public DateTime DateCreated {
			get {
				return dateCreated;
			}
		}

		public DateTime DateUpdated {
			get {
				return dateUpdated;
			}
		}

		public string Text { get; set; }

		public List<Supplement> Supplements {
			get {
				return supplements;
			}
		}

		/// <summary>
		/// Throws instead of returning false when the author or name is missing, so it only ever
		/// returns true.
		/// </summary>
		public bool IsValid() {
			if (this.Author == null || string.IsNullOrEmpty(this.Author.Name)) {
				throw new Exception("No author associated with entry.");
			}

			return true;
		}

		public bool SaveSupplement(Supplement supplement) {
			var ts = DateTime.UtcNow;

			if (supplement.DateAdded == default(DateTime)) { // Save the date only for new supplements.
				supplement.dateAdded = ts;

				// The new id follows the last list item, so supplements 1, 2, 3 give 4; an empty
				// list starts at 1.
				if (Supplements.Count == 0) {
					supplement.id = 1;
				} else {
					supplement.id = Supplements.Last().Id + 1;
				}

				supplements.Add(supplement);
			} else {
				// For an existing supplement, only its text is copied to the stored one with that
				// id; First throws if none matches.
				Supplements.Where(attr => attr.Id == supplement.Id).First().Text = supplement.Text;
			}

			return true;
		}
	}
}
