// Stand-in for the Lotus Notes (Domino) COM interop, which is not to be had here: Lotus Notes is
// a host program with no COM object on this machine. The session opens a "database" that is an
// XML file: <database><view name=".." aliases="a|b"><document><item name=".."><value>..</value>
// </item><item name=".." mime="true">raw MIME entity</item><attachment name="..">base64
// </attachment></document></view></database>.
using System.IO;
using System.Xml.Linq;

namespace Domino
{
    public class NotesSession
    {
        public NotesSession()
        {
        }

        // Notes asks for the user's password here; the XML stand-in has nothing to unlock.
        public void Initialize(string password)
        {
        }

        // Kept only so the caller can set it; the stand-in never converts MIME items.
        public bool ConvertMime { get; set; }

        // Reads the whole XML file at file; the server name is ignored. A missing file gives null,
        // as Notes does when the database cannot be opened and createOnFail is false.
        public NotesDatabase GetDatabase(string server, string file, bool createOnFail)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }
            return new NotesDatabase(XDocument.Load(file).Root);
        }
    }
}
