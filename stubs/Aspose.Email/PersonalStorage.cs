// Stand-in for Aspose.Email (needs a paid licence key, not to be used): the PST mail store.
// No served package writes Outlook's PST format, so this keeps a plain store file of its own:
// one UTF-8 text file, one record a line, fields split by tabs, appended as folders and items
// are added (the file grows on disk with every add; nothing waits for Dispose):
//   PELTETOR-STORE<TAB>1                                   first line, names the format
//   NAME<TAB><display name>                                 one for each ChangeDisplayName
//   FOLDER<TAB><id><TAB><parent id><TAB><name><TAB><container class>
//   ITEM<TAB><folder id><TAB><message class><TAB><Base64 of the item's .msg bytes>
// The root folder has id 0 and no record; other folders are numbered from 1 in the order they
// are made. In text fields a backslash, tab, line feed and carriage return are written as \\,
// \t, \n and \r.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public enum StandardIpmFolder
    {
        Appointments,
        Contacts,
        DeletedItems,
        Inbox,
        Drafts,
        Journal,
        Notes
    }

    public class PersonalStorage : IDisposable
    {
        internal const string FormatLine = "PELTETOR-STORE\t1";

        private readonly string filePath;
        private readonly List<FolderInfo> folders = new List<FolderInfo>();
        private readonly FolderInfo rootFolder;
        private readonly PersonalStorageStore store;
        private int nextFolderId = 1;
        private bool disposed;

        private PersonalStorage(string path)
        {
            filePath = path;
            rootFolder = new FolderInfo(this, 0, null, "", "");
            store = new PersonalStorageStore(this);
        }

        public PersonalStorageStore Store
        {
            get { return store; }
        }

        public FolderInfo RootFolder
        {
            get { return rootFolder; }
        }

        // Makes a new, empty store file at path (an existing file is replaced).
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            PersonalStorage storage = new PersonalStorage(path);
            File.WriteAllText(path, FormatLine + "\n", new UTF8Encoding(false));
            return storage;
        }

        // Opens an existing store file and reads its folders back; the program opens it writable,
        // and items and folders are added as to a new store.
        public static PersonalStorage FromFile(string path, bool writable)
        {
            PersonalStorage storage = new PersonalStorage(path);
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length == 0 || lines[0] != FormatLine)
            {
                throw new InvalidDataException("Not a store file of this stand-in: " + path);
            }
            Dictionary<int, FolderInfo> byId = new Dictionary<int, FolderInfo>();
            byId[0] = storage.rootFolder;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split('\t');
                if (fields[0] == "FOLDER" && fields.Length >= 5)
                {
                    int id = int.Parse(fields[1], CultureInfo.InvariantCulture);
                    int parentId = int.Parse(fields[2], CultureInfo.InvariantCulture);
                    FolderInfo folder = new FolderInfo(storage, id, byId[parentId], Unescape(fields[3]), Unescape(fields[4]));
                    byId[id] = folder;
                    storage.folders.Add(folder);
                    storage.nextFolderId = Math.Max(storage.nextFolderId, id + 1);
                }
            }
            return storage;
        }

        // Adds a folder of the given standard kind under the root, or gives back the one of
        // that name that is already there.
        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folderType)
        {
            foreach (FolderInfo folder in rootFolder.EnumerateFolders())
            {
                if (folder.DisplayName == name)
                {
                    return folder;
                }
            }
            return rootFolder.AddSubFolder(name, ContainerClassOf(folderType));
        }

        public void Dispose()
        {
            disposed = true;
        }

        private static string ContainerClassOf(StandardIpmFolder folderType)
        {
            switch (folderType)
            {
                case StandardIpmFolder.Appointments:
                    return "IPF.Appointment";
                case StandardIpmFolder.Contacts:
                    return "IPF.Contact";
                case StandardIpmFolder.Journal:
                    return "IPF.Journal";
                case StandardIpmFolder.Notes:
                    return "IPF.StickyNote";
                default:
                    return "IPF.Note";
            }
        }

        internal List<FolderInfo> ChildrenOf(FolderInfo parent)
        {
            List<FolderInfo> children = new List<FolderInfo>();
            foreach (FolderInfo folder in folders)
            {
                if (folder.Parent == parent)
                {
                    children.Add(folder);
                }
            }
            return children;
        }

        internal FolderInfo AddFolder(FolderInfo parent, string name, string containerClass)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            FolderInfo folder = new FolderInfo(this, nextFolderId, parent, name, containerClass ?? "");
            AppendRecord("FOLDER\t" + folder.Id.ToString(CultureInfo.InvariantCulture) + "\t" + parent.Id.ToString(CultureInfo.InvariantCulture) + "\t" + Escape(name) + "\t" + Escape(folder.ContainerClass));
            nextFolderId++;
            folders.Add(folder);
            return folder;
        }

        internal void AddItem(FolderInfo folder, string messageClass, byte[] msgBytes)
        {
            AppendRecord("ITEM\t" + folder.Id.ToString(CultureInfo.InvariantCulture) + "\t" + Escape(messageClass) + "\t" + Convert.ToBase64String(msgBytes));
        }

        internal void ChangeDisplayName(string name)
        {
            AppendRecord("NAME\t" + Escape(name ?? ""));
        }

        // Each record is written and the file closed at once, so its length on disk is current.
        private void AppendRecord(string line)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("PersonalStorage");
            }
            byte[] bytes = new UTF8Encoding(false).GetBytes(line + "\n");
            using (FileStream stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    i++;
                    char next = text[i];
                    result.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }

    public class PersonalStorageStore
    {
        private readonly PersonalStorage storage;

        internal PersonalStorageStore(PersonalStorage owner)
        {
            storage = owner;
        }

        public void ChangeDisplayName(string name)
        {
            storage.ChangeDisplayName(name);
        }
    }
}
