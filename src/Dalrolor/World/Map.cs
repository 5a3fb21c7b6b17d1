/*
 * Builds the world map from the regions named in Regions.txt, each with its own index offset,
 * alongside a byte tile map of region indices. LoadStaticContent must run first: it fills Regions
 * and the lookup from each region name's DalrolorId, which LoadSavedGame then uses to hand each
 * saved block to the matching region. Saving puts every region behind a length prefix so that
 * unknown regions can be skipped on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Dalrolor.Utility;
using Dalrolor.Map;
using System.Diagnostics;

namespace Dalrolor.World
{
    /// <summary>
    /// World map built from regions listed in Regions.txt. Saved regions are matched back by the
    /// DalrolorId of their name.
    /// </summary>
    public class Map
    {
        string path;

        public Map(ITileMap<byte> regionIndexMap, int regionIndexBaseOffset)
        {
            Regions = new List<Region>();
            RegionMap = regionIndexMap;
            RegionIndexBaseOffset = regionIndexBaseOffset;
        }

        public List<Region> Regions { get; private set; }
        public ITileMap<byte> RegionMap { get; private set; }
        public int RegionIndexBaseOffset { get; private set; }

        /// <summary>
        /// Keyed by the DalrolorId of each region's name; a later region with the same id replaces
        /// the earlier one.
        /// </summary>
        Dictionary<int, Region> idToRegion = new Dictionary<int, Region>();

        public void LoadNewGameContent()
        {
            foreach (Region r in Regions)
            {
                r.LoadNewGameContent();
            }
        }

        //////////////////////////////////////////////
        //              Static Content              //
        //////////////////////////////////////////////
        IFormatProvider enUsFormatProvider = new System.Globalization.CultureInfo("en-us");
        
        /// <summary>
        /// Each line of Regions.txt must hold a folder name and an integer offset separated by a
        /// space, e.g. "Forest 64"; a line with fewer than two fields makes the indexing throw.
        /// </summary>
        public void LoadStaticContent(string path)
        {
            this.path = path;
            Regions.Clear();
            idToRegion.Clear();

            // Read in the regions. The text file indicates the base offset for each region.
            using Stream regionFile = File.OpenRead(Path.Combine(path, "Regions.txt"));
            using var streamReader = new StreamReader(regionFile);
            string result = null;
            List<string> folders = new List<string>();
            List<int> offsets = new List<int>();
            do
            {
                result = streamReader.ReadLine();
                if (result != null)
                {
                    string[] split = result.Split(' ');
                    folders.Add(split[0]);
                    // Parsed with en-US rules so the result does not depend on the machine's
                    // current culture.
                    offsets.Add(int.Parse(split[1], enUsFormatProvider));
                }
            } while (result != null);

            string regionPath = Path.Combine(path, "Regions");
            for (int i = 0; i < folders.Count; i++)
            {
                // Each region folder sits under a Regions subfolder of path.
                string combinedPath = Path.Combine(regionPath, folders[i]);
                Region region = new Region(offsets[i]);
                region.LoadStaticContent(combinedPath);
                Regions.Add(region);
                idToRegion[region.Name.DalrolorId()] = region;
            }
        }

        public void EditorSave(string savePrepend)
        {
            foreach (Region r in Regions)
            {
                r.EditorSave(savePrepend);
            }
        }

        public void SaveGame(BinaryWriter writer)
        {
            writer.Write(Regions.Count);
            foreach (Region r in Regions)
            {
                // The loader reads an Int32 length here that covers the name id and the region
                // data, which lets it skip a block it does not recognise.
                long placeToTellLength = Persistence.LeaveIntSlot(writer);
                writer.Write(r.Name.DalrolorId());
                r.SaveGame(writer);
                Persistence.GoBackAndWriteIntLength(writer, placeToTellLength);
            }
        }

        public void LoadSavedGame(BinaryReader reader)
        {
            // If we are loading a saved game, LoadStaticContent has already called.
            int regionCount = reader.ReadInt32();
            for (int i = 0; i < regionCount; i++)
            {
                int length = reader.ReadInt32();
                long endOfRegionPosition = reader.BaseStream.Position + length;
                int nameId = reader.ReadInt32();
                // Drops the 4 bytes of the name id, e.g. a stored length of 104 leaves 100 for the
                // region.
                length -= 4;
                Region r;
                if (idToRegion.TryGetValue(nameId, out r))
                {
                    // The stream is not moved to the block end on this path, so the region must
                    // read exactly length bytes.
                    r.LoadSavedGame(reader, length);
                }
                else
                {
                    Debug.WriteLine("This region is gone");
                    // Skips a saved region with no matching loaded region by seeking past its
                    // block.
                    reader.BaseStream.Position = endOfRegionPosition;
                }
            }
        }

    }
}
