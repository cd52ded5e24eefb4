// Stand-in for the MailEncoding MIME library, which is not served: the child entities of an
// entity (the parts of a multipart), in order.
using System.Collections.Generic;

namespace MailEncoding
{
    public class MimeEntityCollection
    {
        private readonly List<MimeEntity> entities = new List<MimeEntity>();

        internal MimeEntityCollection()
        {
        }

        /// <summary>Appends a new empty child entity and returns it.</summary>
        public MimeEntity Add()
        {
            MimeEntity entity = new MimeEntity();
            entities.Add(entity);
            return entity;
        }

        internal void Add(MimeEntity entity)
        {
            entities.Add(entity);
        }

        internal int Count
        {
            get { return entities.Count; }
        }

        internal IEnumerable<MimeEntity> Items
        {
            get { return entities; }
        }
    }
}
