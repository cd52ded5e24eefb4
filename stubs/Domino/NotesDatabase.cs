// Stand-in for the Lotus Notes (Domino) COM interop, which is not to be had here: the database,
// its views and the view entries, all read from the <database> root of the XML file that
// NotesSession.GetDatabase opened.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Domino
{
    public class NotesDatabase
    {
        private readonly List<NotesView> views = new List<NotesView>();

        internal NotesDatabase(XElement root)
        {
            foreach (XElement view in root.Elements("view"))
            {
                views.Add(new NotesView(view));
            }
        }

        // An object array of NotesView, in file order, as the COM interop hands it out.
        public object Views
        {
            get
            {
                return views.ConvertAll(v => (object)v).ToArray();
            }
        }

        // The view whose name, or one of whose aliases, equals name (ignoring case); null if none.
        public NotesView GetView(string name)
        {
            foreach (NotesView view in views)
            {
                if (string.Equals(view.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return view;
                }
            }
            foreach (NotesView view in views)
            {
                foreach (object alias in (object[])view.Aliases)
                {
                    if (string.Equals((string)alias, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return view;
                    }
                }
            }
            return null;
        }
    }

    public class NotesView
    {
        private readonly List<NotesDocument> documents = new List<NotesDocument>();
        private readonly string[] aliases;

        internal NotesView(XElement element)
        {
            Name = (string)element.Attribute("name") ?? "";
            string aliasText = (string)element.Attribute("aliases") ?? "";
            aliases = aliasText.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (XElement document in element.Elements("document"))
            {
                documents.Add(new NotesDocument(document));
            }
        }

        public string Name { get; private set; }

        // An object array of the alias names given by the aliases attribute, split at '|'.
        public object Aliases
        {
            get
            {
                return Array.ConvertAll(aliases, a => (object)a);
            }
        }

        public int EntryCount
        {
            get
            {
                return documents.Count;
            }
        }

        public NotesViewEntryCollection AllEntries
        {
            get
            {
                return new NotesViewEntryCollection(documents);
            }
        }
    }

    public class NotesViewEntryCollection
    {
        private readonly List<NotesDocument> documents;

        internal NotesViewEntryCollection(List<NotesDocument> documents)
        {
            this.documents = new List<NotesDocument>(documents);
        }

        public int Count
        {
            get
            {
                return documents.Count;
            }
        }

        // Positions start at 1; a position outside 1..Count gives null.
        public NotesViewEntry GetNthEntry(int position)
        {
            if (position < 1 || position > documents.Count)
            {
                return null;
            }
            return new NotesViewEntry(documents[position - 1]);
        }
    }

    public class NotesViewEntry
    {
        internal NotesViewEntry(NotesDocument document)
        {
            Document = document;
        }

        public NotesDocument Document { get; private set; }
    }
}
