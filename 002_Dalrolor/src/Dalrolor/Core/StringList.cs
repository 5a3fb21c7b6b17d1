/*
 * Gives each distinct string a dense integer id equal to its index in Strings, with a dictionary
 * kept in step for the reverse lookup. The binary form is an Int16 count followed by each string
 * in BinaryWriter's length-prefixed form. Loading a saved list therefore restores the same ids in
 * the same order. ToId throws for unknown strings. ToIdMaybeAdd appends new strings unless
 * SetReadOnly has been called, after which it throws on every call, even for strings already
 * present.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrolor.Core
{
    public class StringList
    {
        Dictionary<string, int> stringToId;
        bool readOnly = false;
        string path;
        /// <summary>
        /// This caps only the preallocated capacity; a list can still grow past it.
        /// </summary>
        static int CapacityMax = 1000; // 1000 is a ridiculous (sanity check) number that will ensure we don't end up trying to load an ascii file accidentally!

        public StringList()
        {
            Strings = new List<string>();
            stringToId = new Dictionary<string, int>();
        }

        public StringList(int capacity)
        { 
            Strings = new List<string>(capacity);
            stringToId = new Dictionary<string, int>(capacity);
        }

        public List<string> Strings
        {
            get;
            private set;
        }

        public bool IsDirty
        {
            get;
            set;
        }

        #region File IO

        /// <summary>
        /// Nothing in this class clears the flag again.
        /// </summary>
        internal void SetReadOnly()
        {
            readOnly = true;
        }

        protected void Clear()
        {
            Strings.Clear();
            stringToId.Clear();
        }

        /// <summary>
        /// Returns the live dictionary itself, so edits through it change the ids this list hands
        /// out.
        /// </summary>
        public IDictionary<string, int> GetStringsForEditor()
        {
            return stringToId;
        }

        private void EnsureCapacity(int count)
        {
            count = Math.Min(CapacityMax, count);
            if (Strings.Capacity < count)
                Strings.Capacity = count;
        }

        /// <summary>
        /// Remembers the path even when the file does not exist; a missing file loads nothing and
        /// raises no error.
        /// </summary>
        public void Load(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                Stream stream = File.OpenRead(path);
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    Load(reader);
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Strings are appended to any already present. A string repeated in the data maps to its
        /// last position, while both copies stay in Strings.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            int count = reader.ReadInt16();
            EnsureCapacity(count);
            for (int i = 0; i < count; ++i)
            {
                var one = reader.ReadString();
                stringToId[one] = Strings.Count;
                Strings.Add(one);
            }
        }

        public void Save(string path)
        {
            Stream stream = File.Open(path, FileMode.Create, FileAccess.Write);
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                Save(writer);
                writer.Close();
            }
        }

        public void Save(BinaryWriter writer)
        {
            // The count is written as Int16 to match the ReadInt16 in Load.
            writer.Write((Int16)Strings.Count);
            foreach (var one in Strings)
            {
                writer.Write(one);
            }
        }

        #endregion

        /// <summary>
        /// Throws KeyNotFoundException for a string not in the list.
        /// </summary>
        public int ToId(string theString)
        {
            return stringToId[theString];
        }

        /// <summary>
        /// On an empty list, "a" gives 0, "b" gives 1, and "a" again gives 0 with no new entry.
        /// </summary>
        public int ToIdMaybeAdd(string theString)
        {
            if (readOnly)
                throw new InvalidOperationException("Can't add strings to a read only list: " + theString);
            if (!stringToId.ContainsKey(theString))
            {
                stringToId[theString] = Strings.Count;
                Strings.Add(theString);
            }
            return stringToId[theString];
        }
    }

}
