/*
 * Holds one supplement's text and add date, which Entry.SaveSupplement assigns along with its id.
 */
using System;

namespace EvtaRen.SimpleJournal {
	public class Supplement {
		internal int id;
		internal DateTime dateAdded;

		public int Id {
			get {
				return id;
			}
		}

		public DateTime DateAdded {
			get {
				return dateAdded;
			}
		}

		public string Text { get; set; }

		public bool IsValid() {
			// A new supplement keeps the default id 0 until SaveSupplement numbers it.
			if (Id <= 0) {
				return false;
			}

			return true;
		}
	}
}
