/*
 * Owns the single game world: the world clock, id counters, global variables, maps and content
 * managers, and it registers itself as the static Main when constructed. Static content such as
 * display names, the next static id and string ids is loaded from a directory and written back by
 * EditorSave under a path with a relative parent prefix. A save game is a version byte, the
 * generated-id counter and the time offset, then four length-prefixed blocks: globals, the
 * undelivered message queue, the first map and a caller-supplied block, read back in the same
 * order with each block's length checked. Time is kept in milliseconds as a start time plus an
 * offset, using 365-day years.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using Dalrolor.Core;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Diagnostics;
using Dalrolor.Map;
using Dalrolor.Utility;

namespace Dalrolor.World
{
    public class Universe
    {
        /// <summary>
        /// Callbacks for the game-specific block at the end of a save; the loader must consume
        /// exactly what the saver wrote, or the length check in LoadSavedGame throws.
        /// </summary>
        public delegate void CustomLoadSaveGame(BinaryReader reader);
        public delegate void CustomSaveGame(BinaryWriter writer);
        private CustomLoadSaveGame customLoadSaveGame;
        private CustomSaveGame customSaveGame;

        ContentManager mainContent;
        ContentManager worldContent;

        ITileMap<byte> regionIndexMapFor0;
        public ContentManager WorldContent { get { return worldContent; } }


        // Begin -- values stored in a save game start here. 

        private int nextUniqueIdForStaticContent = 1; // Static objects and locations stay the same while the program runs.
        private int nextUniqueIdForGeneratedContent = (1 << 29); // Generated content, such as items moved from storage to a room, require different unique IDs. 
        private int nextUniqueObjectId = 1;

        private long worldTimeOffset;
        /// <summary>
        /// Ids from 2^30 (1,073,741,824) upward name top-level groups; generated ids start at 2^29,
        /// and loading rejects a counter at or above this base.
        /// </summary>
        public const int TopLevelGroupUniqueIdBase = (1 << 30);

        private const int MillisecondsInAnHour = 60 * 60 * 1000;

        private PropertyBagBase globalVariables = new PropertyBagBase();

        /// <summary>
        /// Milliseconds from time zero to the starting date; it stays fixed after construction
        /// while the clock moves through worldTimeOffset.
        /// </summary>
        private long startTime;

        private static Universe main;

        // End -- values stored in a save game end here. 


        DalrolorStringIds stringIds = new DalrolorStringIds();
        string directory;
        string saveDirectory;

        const string saveDirectoryPrepend = "../../../../" ; 


        public static bool IsTopLevelGroupId(int uniqueId)
        {
            return uniqueId >= TopLevelGroupUniqueIdBase; 
        }

        /// <summary>
        /// -1 and any top-level group id count as having no entity owner.
        /// </summary>
        public static bool HasEntityOwner(int uniqueId)
        {
            return uniqueId < TopLevelGroupUniqueIdBase && uniqueId != -1;
        }

        /// <summary>
        /// Post-increment returns the current value and then advances, so the first static id is 1
        /// unless Ids.dat supplied another.
        /// </summary>
        internal int GetNextUniqueIdForStaticContent()
        {
            return nextUniqueIdForStaticContent++;
        }

        internal int GetNextUniqueIdForGeneratedContent()
        {
            return nextUniqueIdForGeneratedContent++;
        }

        public int GetNextUniqueObjectId()
        {
            return nextUniqueObjectId++;
        }

        /// <summary>
        /// Shares its counter with GetNextUniqueIdForGeneratedContent, so the two never return the
        /// same id in one run.
        /// </summary>
        public int GetNextUniqueObjectIdForGeneratedContent()
        {
            return nextUniqueIdForGeneratedContent++;
        }

        public Universe(ITileMap<byte> regionIndexMapFor0, System.IServiceProvider serviceProvider, ContentManager content, CustomLoadSaveGame customLoadSaveGame, CustomSaveGame customSaveGame, Type resourceManagerType, int year, int day, int hour)
        {


            // Only one Universe may exist; DEBUG is defined at the top of this file, so this
            // assert is compiled in.
            Debug.Assert(main == null);
            main = this;
            this.regionIndexMapFor0 = regionIndexMapFor0;
            mainContent = content;
            worldContent = new ContentManager(serviceProvider, "World");

            // Year 2, day 10, hour 6 gives 6 + 240 + 17520 = 17766 hours, matching the example in
            // GetYearDayHourMinute.
            long startHours = hour + day*24 + year*365*24;
            startTime = startHours * MillisecondsInAnHour;

            int sanityYear, sanityDay, sanityHour, sanityMinute;
            // The offset is still zero here, so this converts the start time back; the date only
            // round-trips with day below 365 and hour below 24.
            GetYearDayHourMinute(out sanityYear, out sanityDay, out sanityHour, out sanityMinute);
            Debug.Assert(sanityYear == year && sanityDay == day && sanityHour == hour && sanityMinute == 0);

            this.customLoadSaveGame = customLoadSaveGame;
            this.customSaveGame = customSaveGame;

            this.ResourceManagerType = resourceManagerType;
        }


        public void NewGame()
        {
            // Globals and the message queue are cleared before each map loads its new-game
            // content.
            ClearGameData();

            foreach (var map in Maps)
            {
                map.LoadNewGameContent();
            }
        }

        public void LoadStaticContent(string directory)
        {
            this.directory = directory;
            saveDirectory = saveDirectoryPrepend + directory;
            string mapDirectory = Path.Combine(directory, "Maps");

            DisplayNames.Load(Path.Combine(directory, "DisplayNames.dat"));

            string staticIdsFile = Path.Combine(directory, "Ids.dat");
            // Without Ids.dat the static id counter keeps its current value, which is 1 at
            // startup.
            if (File.Exists(staticIdsFile))
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(staticIdsFile)))
                {
                    nextUniqueIdForStaticContent = reader.ReadInt32();
                    reader.Close();
                }
            }

            stringIds.Load(Path.Combine(directory, "StringIds.txt"));
        }

        public Type ResourceManagerType { get; private set; }


        public string GetEntityName(Dalrolor.Core.Entity entity)
        {
            return stringIds.GetString(entity.UniqueId);
        }

        public void SetEntityName(Entity entity, string newName)
        {
            stringIds.AddString(newName);
            EntityManager.Main.ReassignEntityNameAndId(entity, newName);
        }

        public void EditorSave()
        {
            DisplayNames.Save(Path.Combine(saveDirectory, "DisplayNames.dat"));

            string staticIdsFile = Path.Combine(saveDirectory, "Ids.dat");
            // FileMode.Create replaces any existing Ids.dat, so the file holds only the current
            // counter.
            using (FileStream fs = File.Open(staticIdsFile, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(fs))
                {
                    writer.Write(nextUniqueIdForStaticContent);
                    writer.Close();
                }
            }


            foreach (var map in Maps)
            {
                map.EditorSave(saveDirectoryPrepend);
            }

            stringIds.Save(Path.Combine(saveDirectory, "StringIds.txt"));
        }

        public void AdvanceWorldTime(long millisecondsWorldTime)
        {
            worldTimeOffset += millisecondsWorldTime;
        }

        public long WorldTimeOffsetMilliseconds { get { return worldTimeOffset; } set { worldTimeOffset = value; } }

        public void GetYearDayHourMinute(out int year, out int day, out int hour, out int minute)
        {
            // The total time since time zero, first in milliseconds, then in each larger unit. For
            // 63,957,600,000 ms that is 1,065,960 minutes (minute 0), 17766 hours (hour 6), 740
            // days (day 10), and year 2.
            long totalTime = worldTimeOffset + startTime;

            // Minutes
            totalTime /= (1000 * 60);
            minute = (int)(totalTime % 60);

            totalTime /= 60;

            // Hours
            hour = (int)(totalTime % 24);

            totalTime /= (24);

            // Days
            day = (int)(totalTime % 365);

            // Years have no leap days, so a year is exactly 8760 hours.
            totalTime /= 365;

            // Years
            year = (int)totalTime;
        }

        const long MillisecondsInDay = 1000 * 60 * 60 * 24;
        public float GetHourTimeOfDay()
        {
            long worldTimeMilliseconds = worldTimeOffset + startTime;
            long remainder = worldTimeMilliseconds % MillisecondsInDay;

            // A remainder of 21,600,000 ms gives 6.0.
            return 24f * remainder / MillisecondsInDay;
        }

        public void SetToExplicitHourToday(float hourFloat)
        {
            // Rounds to a whole hour first: 6.4 becomes 6 and 6.6 becomes 7, while Math.Round's
            // default to-even rounding turns 6.5 into 6.
            int timeInHours = (int)Math.Round(hourFloat);
            long worldTimeMilliseconds = worldTimeOffset + startTime;

            long remainder = worldTimeMilliseconds % MillisecondsInDay;

            // Moves to the chosen hour of the current day, which can step the clock backward: at
            // 20:00, hour 6 gives 06:00 of the same day.
            long startOfDayMilliseconds = worldTimeMilliseconds - remainder;
            long millisecondsToMoveToTimeZero = (long)timeInHours * MillisecondsInAnHour;

            long finalMilliseconds = startOfDayMilliseconds + millisecondsToMoveToTimeZero;
            // Only the offset changes and startTime stays fixed, so the offset can become negative
            // when the new hour falls before the start time.
            worldTimeOffset = finalMilliseconds - startTime;
        }

        private const byte SaveGameCurrentVersion = 1;

        public void SaveGame(BinaryWriter writer)
        {

            // If you make changes to the info stored in a save game, be sure to bump the version.
            writer.Write(SaveGameCurrentVersion);

            // Begin -- class variables stored in a save game start here. 
            writer.Write(nextUniqueIdForGeneratedContent);
            writer.Write(worldTimeOffset);

            // Each block is framed by a four-byte length so that LoadSavedGame can check it read
            // exactly that many bytes.
            long endDataPosition = Persistence.LeaveIntSlot(writer);
            globalVariables.Serialize(writer);
            Persistence.GoBackAndWriteIntLength(writer, endDataPosition);

            endDataPosition = Persistence.LeaveIntSlot(writer);
            EntityManager.Main.UndeliveredMessageQueue.Serialize(writer);
            Persistence.GoBackAndWriteIntLength(writer, endDataPosition);

            endDataPosition = Persistence.LeaveIntSlot(writer);
            // Only Maps[0] is written, and LoadSavedGame reads it back into the same slot.
            Maps[0].SaveGame(writer);
            Persistence.GoBackAndWriteIntLength(writer, endDataPosition);

            endDataPosition = Persistence.LeaveIntSlot(writer);
            customSaveGame(writer);
            Persistence.GoBackAndWriteIntLength(writer, endDataPosition);

            // End -- class variables stored in a save game end here. 
        }

        private void ClearGameData()
        {
            globalVariables.Clear();
            EntityManager.Main.UndeliveredMessageQueue.Clear();
        }

        public void LoadSavedGame(BinaryReader reader)
        {
            // State is cleared and WorldDiscontinuity listeners are notified before any saved
            // value is read.
            ClearGameData();
            FireWorldDiscontinuity();

            // The version needs to be loaded before anyThing else so we know how to interpret our other serialized data.
            byte loadedSaveGameVersion = reader.ReadByte();

            // Begin -- read values that are stored in a save game.
            nextUniqueIdForGeneratedContent = reader.ReadInt32();

            // Valid values run from 2^29 (536,870,912) up to, but not including, 2^30; anything
            // else is rejected before more data is read.
            if (nextUniqueIdForGeneratedContent < (1 << 29) || nextUniqueIdForGeneratedContent >= TopLevelGroupUniqueIdBase)
            {
                throw new InvalidOperationException("Save file is corrupt.");
            }

            worldTimeOffset = reader.ReadInt64();


            // VerifyDataLength throws InvalidOperationException if a block's reader consumed a
            // different number of bytes than was written.
            long endDataPosition = Persistence.GetEndDataPosition(reader);
            globalVariables.Deserialize(reader);
            Persistence.VerifyDataLength(reader, endDataPosition);

            endDataPosition = Persistence.GetEndDataPosition(reader);
            EntityManager.Main.UndeliveredMessageQueue.Deserialize(reader);
            Persistence.VerifyDataLength(reader, endDataPosition);

            endDataPosition = Persistence.GetEndDataPosition(reader);
            Maps[0].LoadSavedGame(reader);
            Persistence.VerifyDataLength(reader, endDataPosition);

            endDataPosition = Persistence.GetEndDataPosition(reader);
            customLoadSaveGame(reader);
            Persistence.VerifyDataLength(reader, endDataPosition);

            // End -- read values that are stored in a save game.

        }

        public void FireWorldDiscontinuity()
        {
            if (WorldDiscontinuity != null)
            {
                WorldDiscontinuity(this, EventArgs.Empty);
            }
        }

        public event EventHandler WorldDiscontinuity;

        /// <summary>
        /// Nothing in this class adds maps, and Maps[0] must exist before SaveGame or LoadSavedGame
        /// is called.
        /// </summary>
        public List<Map> Maps { get; private set; } = new List<Map>();

        public StringList DisplayNames { get; private set; } = new StringList();

        public PropertyBagBase Globals
        {
            get { return globalVariables; }
        }

        /// <summary>
        /// Set by the constructor, and null until a Universe has been created.
        /// </summary>
        public static Universe Main
        {
            get
            {
                return main;
            }
        }
    }
}
