// Stand-in for Aspose.Email (needs a paid licence key, not to be used): a folder of the PST
// stand-in store (see PersonalStorage.cs for the file it writes). Folders and items added here
// are written to the store file at once.
using System.Collections.Generic;
using System.IO;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public class FolderInfo
    {
        private readonly PersonalStorage storage;

        internal FolderInfo(PersonalStorage owner, int id, FolderInfo parent, string name, string containerClass)
        {
            storage = owner;
            Id = id;
            Parent = parent;
            DisplayName = name;
            ContainerClass = containerClass;
        }

        public string DisplayName { get; private set; }

        internal int Id { get; private set; }

        internal FolderInfo Parent { get; private set; }

        internal string ContainerClass { get; private set; }

        // The direct subfolders, in the order they were made.
        public IEnumerable<FolderInfo> EnumerateFolders()
        {
            return storage.ChildrenOf(this);
        }

        public FolderInfo AddSubFolder(string name)
        {
            return storage.AddFolder(this, name, "");
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            return storage.AddFolder(this, name, containerClass);
        }

        // The folder names from the root down, joined by Path.DirectorySeparatorChar (the
        // character the program splits its folder paths on); the root itself gives "".
        public string RetrieveFullPath()
        {
            if (Parent == null)
            {
                return "";
            }
            string parentPath = Parent.RetrieveFullPath();
            return parentPath.Length == 0 ? DisplayName : parentPath + Path.DirectorySeparatorChar + DisplayName;
        }

        public void AddMapiMessageItem(MapiMessageItemBase item)
        {
            if (item == null)
            {
                throw new System.ArgumentNullException("item");
            }
            storage.AddItem(this, item.MessageClass, item.ToMsgBytes());
        }

        public void AddMessage(MapiMessage message)
        {
            AddMapiMessageItem(message);
        }
    }
}
