using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Dalrolor.Map;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Dalrolor.Graphics;
using Dalrolor.Utility;
using Dalrolor.Core;
using System.Globalization;

namespace Dalrolor.World
{
    /// <summary>
    /// The "RegionMap" is a map of map indices. And indexer returns an index into Regions.
    /// </summary>
    public class Map
    {
        #region Constructors

        public Map(ITileMap<byte> regionIndexMap, int regionIndexBaseOffset)
        {
            Regions = new List<Region>();
            RegionMap = regionIndexMap;
            RegionIndexBaseOffset = regionIndexBaseOffset;
        }

        #endregion

        public List<Region> Regions { get; private set; }

        public ITileMap<byte> RegionMap { get; private set; }

        public int RegionIndexBaseOffset { get; private set; }

        /// <summary>
        /// Loads the very first version of this map, as a world creation.
        /// </summary>
        public void LoadNewGameContent()
        {
            foreach (var region in Regions)
            {
                region.LoadNewGameContent();
            }
        }

        string path;
        Dictionary<int, Region> idToRegion = new Dictionary<int, Region>();

        /// <summary>
        /// Fixed culture so the integers in Regions.txt parse the same whatever the machine's
        /// locale.
        /// </summary>
        IFormatProvider enUsFormatProvider = new CultureInfo("en-us");


        /// <summary>
        /// Loads things like textures without loading game state, like creating
        /// new content or loading saved content.
        /// </summary>
        public void LoadStaticContent(string path)
        {
            this.path = path;
            // Regions and idToRegion are cleared so reloading keeps only the new list.
            this.Regions.Clear();
            this.idToRegion.Clear();

            {
                using var file = File.OpenRead(Path.Combine(path, "Regions.txt"));
                using var reader = new StreamReader(file);
                string line = null;
                List<string> regionFileNames = new List<string>();
                List<int> regionColors = new List<int>();
                do
                {
                    line = reader.ReadLine();
                    if (line != null)
                    {
                        // Each line is a file name and a colour split on one space. A line without
                        // a second field throws IndexOutOfRangeException, and a non-integer colour
                        // throws FormatException.
                        var regionFileColorPair = line.Split(' ');
                        regionFileNames.Add(regionFileColorPair[0]);
                        regionColors.Add(int.Parse(regionFileColorPair[1], enUsFormatProvider));
                    }
                }
                while (line != null);

                var regionsPath = Path.Combine(path, "Regions");
                for (int i = 0; i < regionFileNames.Count; i++)
                {
                    var regionPath = Path.Combine(regionsPath, regionFileNames[i]);
                    var region = new Region(regionColors[i]);
                    region.LoadStaticContent(regionPath);
                    Regions.Add(region);

                    // Saved regions are matched on load by the DalrolorId of their name. If two
                    // regions share an id, only the later stays in the lookup.
                    idToRegion[region.Name.DalrolorId()] = region;
                }
            }
        }
        
        public void EditorSave(string savePrepend)
        {
            foreach (var region in Regions)
            {
                region.EditorSave(savePrepend);
            }
        }

        /// <summary>
        /// Saves all the regions. The Map itself carries no serializable state. The Regions
        /// only carry spawn state of very specific entities. Most objects in a region are reloaded
        /// by each region when requested.
        /// </summary>
        public void SaveGame(BinaryWriter writer)
        {
            // Each region record is an int length, the name id, then the region data. The length
            // lets a loader skip a region it doesn't know.
            writer.Write(Regions.Count);
            foreach (var region in Regions)
            {
                // A length slot is reserved first and filled in after the region has been written,
                // since its size isn't known beforehand.
                var pos = Persistence.LeaveIntSlot(writer);
                writer.Write(region.Name.DalrolorId());
                region.SaveGame(writer);
                Persistence.GoBackAndWriteIntLength(writer, pos);
            }
        }

        public void LoadSavedGame(BinaryReader reader)
        {
            var regionCount = reader.ReadInt32();
            for (int i = 0; i < regionCount; i++)
            {
                // Read the length
                int length = reader.ReadInt32();
                // start is the position just past this record, not its beginning. For example,
                // position 100 after the length and a length of 12 give 112.
                var start = reader.BaseStream.Position + length;

                var id = reader.ReadInt32();
                Region region;
                if (idToRegion.TryGetValue(id, out region))
                {
                    // -4: Subtract length of DalrolorId since we've read it.
                    region.LoadSavedGame(reader, length - 4);
                }
                else
                {
                    // Seek past it
                    reader.BaseStream.Position = start;
                }
            }
        }
    }
}
