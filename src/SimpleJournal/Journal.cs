using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace EvtaRen.SimpleJournal {
	/// <summary>
	/// A journal is one XML file holding its source, its file name and its entries, each entry with
	/// its own supplements.
	/// </summary>
	public class Journal {
		internal List<Entry> entries;

		public Journal() {
			entries = new List<Entry>();

			Source = null;
			FileName = null;
		}

		public string Source { get; set; }
		public string FileName { get; set; }

		public List<Entry> Entries {
			get {
				return entries;
			}
		}

		public bool SaveEntry(Entry entry) {
			var ts = DateTime.UtcNow;

			// An entry counts as new while DateCreated is still default; both dates get the same
			// timestamp, so a fresh entry has DateCreated equal to DateUpdated.
			if (entry.DateCreated == default(DateTime)) { // Save the date only for new entries.
				entry.dateCreated = ts;
				entry.dateUpdated = ts;

				entries.Add(entry);
			} else {
				entry.dateUpdated = ts;
				// Only Text is copied onto the held entry with the same Id; First throws if no
				// held entry has that Id.
				Entries.Where(attr => attr.Id == entry.Id).First().Text = entry.Text;
			}

			return true;
		}

		public bool IsValid() {
			if (string.IsNullOrEmpty(Source)) {
				return false;
			}
			if (string.IsNullOrEmpty(FileName)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Loads an xml file into the class.
		/// </summary>
		/// <param name="file">The XML file to open.</param>
		/// <returns>Whether the file was loaded successfully.</returns>
		public bool Load(string file) {
			// Entries read here are appended to whatever the list already holds.
			var xDoc = XDocument.Load(file);

			try {
				Source = xDoc.Root.Attribute("source").Value;
				FileName = xDoc.Root.Attribute("fileName").Value;

				if (xDoc.Root.Elements("entry").Count() > 0) {
					Entry entry;
					Supplement supplement;
					foreach (XElement entryEl in xDoc.Root.Elements("entry")) {
						entry = new Entry();
						entry.id = new Guid(entryEl.Attribute("id").Value);
						entry.Author = new Author() { Name = entryEl.Element("author").Element("name").Value };
						entry.dateCreated = DateTime.Parse(entryEl.Element("dateCreated").Value);
						entry.dateUpdated = DateTime.Parse(entryEl.Element("dateUpdated").Value);
						entry.Text = entryEl.Element("text").Value;

						entries.Add(entry);

						// It's okay not to have supplements.
						if (entryEl.Element("supplements").Elements("supplement").Count() > 0) {
							foreach (XElement supplEl in entryEl.Element("supplements").Elements("supplement")) {
								supplement = new Supplement();
								supplement.id = int.Parse(supplEl.Attribute("id").Value);
								supplement.dateAdded = DateTime.Parse(supplEl.Element("dateAdded").Value);
								supplement.Text = supplEl.Element("text").Value;

								entry.supplements.Add(supplement);
							}
						}
					}
				}
			} catch (Exception ex) {
				throw ex; // You'll need to catch these in your own application.
			}


			return true;
		}

		/// <summary>
		/// Saves the xml to the filePath specified.
		/// </summary>
		/// <param name="filePath">The path to save to. Example usage: C:\Path\</param>
		/// <returns>Whether the document saved successfully to file.</returns>
		public bool Save(string filePath) {
			var xml = this.xml();

			// The trailing separator makes basePath end in one, so a folder such as "site" cannot
			// prefix-match a sibling such as "site2".
			if (!filePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
				filePath += System.IO.Path.DirectorySeparatorChar;
			}

			var basePath = System.IO.Path.GetFullPath(filePath);
			var targetPath = System.IO.Path.GetFullPath(filePath + FileName);
			// With base "/tmp/site/", FileName "../journal-x.xml" resolves to "/tmp/journal-x.xml"
			// and throws before anything is written; an empty FileName resolves to the base folder
			// itself and fails the length check.
			if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || targetPath.Length == basePath.Length) {
				throw new Exception("File name " + FileName + " is not valid.");
			}
			xml.Save(targetPath);

			return true;
		}

		/// <summary>
		/// Return the XML of this document as a string.
		/// </summary>
		/// <returns>The XML of this document as a string.</returns>
		public string Xml() {
			return xml().ToString();
		}

		/// <summary>
		/// Everything is validated before any element is built, so an invalid journal, entry or
		/// supplement throws and no document is returned.
		/// </summary>
		internal XDocument xml() {
			if (!IsValid()) {
				throw new Exception("Journal not valid.");
			}

			// Make sure all entries and supplements are valid.
			foreach (Entry ent in Entries) {
				if (!ent.IsValid()) {
					throw new Exception("Entry " + ent.Id + " is not valid.");
				}
				// Make sure all supplements are valid.
				foreach (Supplement suppl in ent.Supplements) {
					if (!suppl.IsValid()) {
						throw new Exception("Supplement " + suppl.Id + " in entry " + ent.Id + " is not valid.");
					}
				}
			}

			// These are the XML namespaces.
			XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
			XNamespace xd = "http://media.journal.example/xsd/JournalSimple.xsd";

			// Create the document
			var xmlDoc = new XDocument(
						new XDeclaration("1.0", "utf-8", null),
						new XProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"SimpleJournal.xsl\""),
						new XElement("journal",
							new XAttribute(XNamespace.Xmlns + "xsi", xsi),
							new XAttribute(xsi + "noNamespaceSchemaLocation", xd),
							new XAttribute("source", Source),
							new XAttribute("fileName", FileName)
						)
					);

			// entries
			foreach (Entry entry in Entries) {
				xmlDoc.Element("journal").Add(
					new XElement("entry",
						new XAttribute("id", entry.Id),
						new XElement("author",
							new XElement("name", entry.Author.Name)
						),
						new XElement("dateCreated", entry.DateCreated.ToString("s")),
						new XElement("dateUpdated", entry.DateUpdated.ToString("s")),
						new XElement("text", new XCData(entry.Text)),
						new XElement("supplements")
					)
				);

				// supplements
				if (entry.Supplements.Count > 0) {
					foreach (Supplement suppl in entry.Supplements) {
						// The entry is found again by its id attribute; Single throws if two
						// entries share an Id.
						xmlDoc.Element("journal").Elements("entry").Where(attr => (string)attr.Attribute("id") == entry.Id.ToString()).Single().Element("supplements").Add(
							new XElement("supplement",
								new XAttribute("id", suppl.Id.ToString()),
								new XElement("dateAdded", suppl.DateAdded.ToString("s")),
								new XElement("text", new XCData(suppl.Text))
							)
						);
					}
				}
			}

			return xmlDoc;
		}

	}
}
