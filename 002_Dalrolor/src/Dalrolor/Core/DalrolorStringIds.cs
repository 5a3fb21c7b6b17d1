/*
 * Keeps a map from each string's DalrolorId hash back to that string, so ids can be turned back
 * into readable text. Strings come in through AddString or from a text file read one string per
 * line. Save writes them back out in the same one-per-line form. GetString returns null for an id
 * that no string produced.
 */
using Dalrolor.Core;

namespace Dalrolor.Core
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Reverse lookup from DalrolorId hashes back to the text that produced them.
    /// </summary>
    internal class DalrolorStringIds
    {
        Dictionary<int, string> idToStrings = new Dictionary<int, string>();

        public void AddString(string text)
        {
            // When two texts share a hash, the first one added is kept and later ones are dropped.
            int key = text.DalrolorId();
            string name;
            if (!idToStrings.TryGetValue(key, out name))
                idToStrings[key] = text;
        }

        public string GetString(int id)
        {
            string result = null;
            idToStrings.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Lines are added on top of what is already stored, and a colliding hash takes the later
        /// line. A missing file or folder is ignored, leaving the map as it was.
        /// </summary>
        public void Load(string filePath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    string oneLine = null;
                    do
                    {
                        oneLine = reader.ReadLine();
                        if (oneLine != null)
                            idToStrings[oneLine.DalrolorId()] = oneLine;
                    }
                    while (oneLine != null);

                    reader.Close();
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
            // FileMode.Create replaces any existing file. Lines come out in dictionary enumeration
            // order, not in the order they were added.
            using(FileStream fileStream = File.Open(filePath, FileMode.Create))
            {
                StreamWriter writer = new StreamWriter(fileStream);
                foreach(var one in idToStrings)
                {
                    writer.WriteLine(one.Value);
                }
                writer.Close();
            }
        }
    }
}
