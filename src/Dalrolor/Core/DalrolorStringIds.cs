/*
 * Keeps a dictionary from DalrolorId hash to source text, filled by AddString or by reading a text
 * file, and written back by Save. AddString keeps the first text seen for an id, while Load
 * overwrites, so the last matching line wins.
 */
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace Dalrolor.Core
{
    /// <summary>
    /// Maps DalrolorId hashes back to their text. The file holds one string per line, so text
    /// containing line breaks does not round-trip.
    /// </summary>
    class DalrolorStringIds
    {
        Dictionary<int, string> idToStrings = new Dictionary<int, string>();

        public void AddString(string text)
        {
            int id = text.DalrolorId();

            string value;
            if (!this.idToStrings.TryGetValue(id, out value))
            {
                this.idToStrings[id] = text;
            }
            else
            {
                // In debug builds this flags two different texts with the same id; otherwise the
                // first text is kept.
                Debug.Assert(value == text, "String collision!");
            }
        }

        public string GetString(int id)
        {
            string s = null;
            // An unknown id leaves s as null, so callers get null rather than an exception.
            this.idToStrings.TryGetValue(id, out s);

            return s;
        }

        public void Load(string filePath)
        {
            // A missing file or directory is ignored and leaves the map as it was. Load adds to
            // the existing entries rather than replacing them.
            try
            {
                using (var str = new StreamReader(filePath))
                {
                    string s = null;
                    do
                    {
                        s = str.ReadLine();
                        if(s != null)
                        {
                            idToStrings[s.DalrolorId()] = s;
                        }
                    }
                    while (s != null);
                    str.Close();
                }
            }
            catch(FileNotFoundException)
            {
            }
            catch(DirectoryNotFoundException)
            {
            }
        }

        public void Save(string filePath)
        {
            using (var fs = File.Open(filePath, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs);

                foreach (var kvp in this.idToStrings)
                {
                    sw.WriteLine(kvp.Value);
                }

                sw.Close();
            }
        }
    }
}
