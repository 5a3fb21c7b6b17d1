/*
 * Interns strings as small integer ids, where each id is the string's index in Strings and
 * stringToId maps the text back to it. A list is read from or written to a binary file as a 16-bit
 * count followed by length-prefixed strings. New strings are appended through ToIdMaybeAdd unless
 * SetReadOnly has been called.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrolor.Core
{
    public class StringList
    {
        static int CapacityMax = 1000;

        Dictionary<string, int> stringToId;
        string path;

        public List<string> Strings { get; private set; }

        public bool IsDirty { get; set; }

        // Safety measure so that people exporting don't accidentally add strings.
        bool readOnly = false;

        internal void SetReadOnly()
        {
            readOnly = true;
        }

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

        protected void Clear()
        {
            Strings.Clear();
            stringToId.Clear();
        }

        /// <summary>
        /// Gets all the strings. These should only be used for editing strings and read access not notification.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, int> GetStringsForEditor()
        {
            // This is the live dictionary, not a copy, so edits through it change ToId results
            // without updating Strings.
            return this.stringToId;
        }

        void EnsureCapacity(int count)
        {
            // The cap only limits preallocation; the list still grows past 1000 entries when more
            // strings are added.
            count = Math.Min(CapacityMax, count);
            if (Strings.Capacity < count)
                Strings.Capacity = count;
        }

        public void Load(string path)
        {
            this.path = path;

            // A missing file leaves the list unchanged, though the path is still recorded.
            if (File.Exists(path))
            {
                var fs = File.OpenRead(path);
                using (var reader = new BinaryReader(fs))
                {
                    Load(reader);
                    reader.Close();
                }
            }
        }

        public void Load(BinaryReader reader)
        {
            // Loading appends to any strings already present, so ids continue from the current
            // count. A duplicate string keeps both entries but maps to its later index.
            int count = reader.ReadInt16();

            EnsureCapacity(count);

            for (int i = 0; i < count; ++i)
            {
                string text = reader.ReadString();

                stringToId[text] = Strings.Count;
                Strings.Add(text);
            }
        }

        public void Save(string path)
        {
            var fs = File.Open(path, FileMode.Create, FileAccess.Write);
            using (BinaryWriter writer = new BinaryWriter(fs))
            {
                Save(writer);
                writer.Close();
            }
        }

        public void Save(BinaryWriter writer)
        {
            // The count is stored as a short, so the format holds at most 32767 strings.
            writer.Write((short)Strings.Count);

            foreach (var text in Strings)
            {
                writer.Write(text);
            }
        }

        public int ToId(string theString)
        {
            // Throws KeyNotFoundException for a string that was never added.
            return stringToId[theString];
        }

        // Adds this string as needed.
        public int ToIdMaybeAdd(string theString)
        {
            if (readOnly)
            {
                throw new InvalidOperationException("Can't add strings to a read only list: " + theString);
            }

            if (!stringToId.ContainsKey(theString))
            {
                stringToId[theString] = Strings.Count;
                Strings.Add(theString);
            }
            return stringToId[theString];
        }
    }
}
