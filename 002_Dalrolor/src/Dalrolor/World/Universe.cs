/*
 * Central world state that the constructor installs as the static Main. It holds the maps, display
 * names, string ids, global variables, unique-id counters and the world clock. LoadStaticContent
 * reads editor data from a directory, and EditorSave writes it back under a relative prefix;
 * EditorSave depends on saveDirectory, which LoadStaticContent sets. SaveGame and LoadSavedGame
 * use the same layout: a version byte, the generated-id counter and the time offset, then four
 * length-prefixed sections in fixed order (globals, undelivered messages, the first map, then the
 * custom callback). World time is startTime plus worldTimeOffset in milliseconds, using 365-day
 * years.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Content;

using Dalrolor.Core;
using Dalrolor.Core.Components;
using Dalrolor.Map;
using Dalrolor.Utility;

namespace Dalrolor.World
{
    public class Universe
    {
        /// <summary>
        /// The constructor supplies these two callbacks. They read and write the last section of a
        /// saved game.
        /// </summary>
        public delegate void CustomLoadSaveGame(BinaryReader reader);
        public delegate void CustomSaveGame(BinaryWriter writer);

        private CustomLoadSaveGame customLoadSaveGame;
        private CustomSaveGame customSaveGame;

        private ContentManager mainContent;
        private ContentManager worldContent;

        /// <summary>
        /// Equals 2^30. Ids at or above it are treated as top-level groups by IsTopLevelGroupId and
        /// HasEntityOwner.
        /// </summary>
        public const int TopLevelGroupUniqueIdBase = 1073741824;

        /// <summary>
        /// Read from Ids.dat by LoadStaticContent and written back by EditorSave.
        /// </summary>
        private int nextUniqueIdForStaticContent = 1;

        public System.Collections.Generic.List<Map> Maps { get; private set; }
        private ITileMap<byte> regionIndexMapFor0;
        public StringList DisplayNames { get; private set; }
        public PropertyBagBase Globals { get; private set; }

        private PropertyBagBase globalVariables;

        /// <summary>
        /// Every constructor call replaces this, so Main refers to the most recently built
        /// Universe.
        /// </summary>
        private static Universe main;

        public ContentManager WorldContent
        {
            get
            {
                return worldContent;
            }
        }

        public static Universe Main
        {
            get
            {
                return main;
            }
        }

        private DalrolorStringIds stringIds;
        private string directory;
        private string saveDirectory;
        /// <summary>
        /// EditorSave prefixes this to the directory, so the path resolves relative to the
        /// process's working directory.
        /// </summary>
        private const string saveDirectoryPrepend = @"..\..\..\..\";

        private const long MillisecondsInDay = 24 * 60 * 60 * 1000;
        /// <summary>
        /// Milliseconds added on top of startTime. It is saved in games and changed by
        /// AdvanceWorldTime and SetToExplicitHourToday.
        /// </summary>
        private long worldTimeOffset;
        private long startTime;

        private const byte SaveGameCurrentVersion = 1;
        private const int MillisecondsInAnHour = 3600000;
        /// <summary>
        /// Generated ids start at 2^29. LoadSavedGame rejects a saved counter outside [2^29, 2^30).
        /// </summary>
        private int nextUniqueIdForGeneratedContent = 0x20000000;

        /// <summary>
        /// A separate counter from the generated-content one. SaveGame does not write it.
        /// </summary>
        private int nextUniqueObjectId = 1;

        public Universe(ITileMap<byte> regionIndexMapFor0, IServiceProvider serviceProvider, ContentManager content,
            CustomLoadSaveGame customLoadSaveGame, CustomSaveGame customSaveGame,
            Type resourceManagerType, int year, int day, int hour)
        {
            Maps = new System.Collections.Generic.List<Map>();
            stringIds = new DalrolorStringIds();
            DisplayNames = new StringList();
            Globals = globalVariables = new PropertyBagBase();

            main = this;

            this.regionIndexMapFor0 = regionIndexMapFor0;
            mainContent = content;
            worldContent = new ContentManager(serviceProvider, "World");

            // Example: year 1, day 2, hour 3 gives 3 + 48 + 8760 = 8811 hours, which is
            // 31,719,600,000 ms.
            long totalHours = hour + day * 24 + year * 365 * 24;
            startTime = totalHours * MillisecondsInAnHour;

            int timeYear;
            int timeDay;
            int timeHour;
            int timeMinute;
            GetYearDayHourMinute(out timeYear, out timeDay, out timeHour, out timeMinute);

            this.customLoadSaveGame = customLoadSaveGame;
            this.customSaveGame = customSaveGame;
            this.ResourceManagerType = resourceManagerType;
        }

        public Type ResourceManagerType { get; private set; }

        #region Unique Ids

        public static bool IsTopLevelGroupId(int uniqueId)
        {
            return uniqueId >= TopLevelGroupUniqueIdBase;
        }

        /// <summary>
        /// An id of -1 means no owner. Any other id below the top-level base, 0 included, counts as
        /// an entity owner.
        /// </summary>
        public static bool HasEntityOwner(int uniqueId)
        {
            return uniqueId < TopLevelGroupUniqueIdBase && uniqueId != -1;
        }

        #endregion


        internal int GetNextUniqueIdForStaticContent()
        {
            return nextUniqueIdForStaticContent++;
        }

        /// <summary>
        /// Shares its counter with GetNextUniqueObjectIdForGeneratedContent, so the two draw from
        /// one sequence.
        /// </summary>
        internal int GetNextUniqueIdForGeneratedContent()
        {
            return nextUniqueIdForGeneratedContent++;
        }

        public int GetNextUniqueObjectId()
        {
            return nextUniqueObjectId++;
        }

        public int GetNextUniqueObjectIdForGeneratedContent()
        {
            return nextUniqueIdForGeneratedContent++;
        }
        
        public void NewGame()
        {
            // Globals and the message queue are emptied before each map loads its new-game
            // content.
            ClearGameData();

            foreach(Map map in Maps)
            {
                map.LoadNewGameContent();
            }
        }

        public void LoadStaticContent(string directory)
        {
            this.directory = directory;
            saveDirectory = saveDirectoryPrepend + directory;
            DisplayNames.Load(Path.Combine(directory, "DisplayNames.dat"));

            string nextDataPath = Path.Combine(directory, "Ids.dat");
            // Ids.dat is optional. If it is missing, the counter keeps its current value.
            if (File.Exists(nextDataPath))
            {
                FileStream fileStream = File.OpenRead(nextDataPath);
                // Disposing the reader also closes fileStream.
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    nextUniqueIdForStaticContent = reader.ReadInt32();

                    reader.Close();
                }
            }

            string idsFilePath = Path.Combine(directory, "StringIds.txt");
            stringIds.Load(idsFilePath);
        }

        public string GetEntityName(Entity entity)
        {
            return stringIds.GetString(entity.UniqueId);
        }

        public void SetEntityName(Entity entity, string newName)
        {
            // The name is registered in stringIds before the entity manager reassigns the entity's
            // name and id.
            stringIds.AddString(newName);
            EntityManager.Main.ReassignEntityNameAndId(entity, newName);
        }

        public void EditorSave()
        {
            // saveDirectory is set only by LoadStaticContent, so that method must run before this
            // one.
            DisplayNames.Save(Path.Combine(saveDirectory, "DisplayNames.dat"));

            string filename = Path.Combine(saveDirectory, "Ids.dat");
            FileStream stream = File.Open(filename, FileMode.Create, FileAccess.Write);
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(nextUniqueIdForStaticContent);
                writer.Close();
            }

            foreach (Map map in Maps)
            {
                // Each map receives only the prefix and builds its own path.
                map.EditorSave(saveDirectoryPrepend);
            }

            stringIds.Save(Path.Combine(saveDirectory, "StringIds.txt"));
        }

        public void AdvanceWorldTime(long millisecondsWorldTime)
        {
            worldTimeOffset += millisecondsWorldTime;
        }

        public long WorldTimeOffsetMilliseconds 
        {
            get
            {
                return worldTimeOffset;
            }
            set
            {
                worldTimeOffset = value;
            }
        }

        public void GetYearDayHourMinute(out int year, out int day, out int hour, out int minute)
        {
            // Example: 31,719,600,000 ms gives 528,660 minutes, so minute 0. That is 8811 hours,
            // so hour 3, then 367 days, giving day 2 of year 1.
            long time = worldTimeOffset + startTime;

            time /= 60 * 1000;
            minute = (int)(time % 60);
            time /= 60;
            hour = (int)(time % 24);
            time /= 24;
            day = (int)(time % 365);
            time /= 365;
            year = (int)(time);
        }

        public float GetHourTimeOfDay()
        {
            // Returns the fraction of the current day in hours, in [0, 24). Example: 3 h 30 min
            // into a day gives 3.5.
            long time = worldTimeOffset + startTime;

            const long daysTimestamps = 24 * 60 * 60 * 1000;
            // Get the remainder
            long timeOdd = time % daysTimestamps;

            return 24 * timeOdd / (float)(1000 * 60 * 60 * 24);
        }

        public void SetToExplicitHourToday(float hourFloat)
        {
            // Math.Round rounds to even, so 6.5 becomes 6 and 6.6 becomes 7.
            int hour = (int)Math.Round(hourFloat);

            const long daysTimestamps = 24 * 60 * 60 * 1000;

            long time = worldTimeOffset + startTime;

            // Get the remainder
            long timeOdd = time % daysTimestamps;
            // Subtracting the remainder gives the start of the current day. Adding the hour can
            // therefore move the clock backwards within that day.
            long timeOfDay = time - timeOdd;

            long hourOffset = hour * 60 * 60 * 1000;

            long newTime = timeOfDay + hourOffset;

            // Storing the result relative to startTime makes the clock read exactly newTime.
            worldTimeOffset = newTime - startTime;
        }

        public void SaveGame(BinaryWriter writer)
        {
            // The order here must match LoadSavedGame field by field and section by section.
            writer.Write(SaveGameCurrentVersion);
            writer.Write(nextUniqueIdForGeneratedContent);
            writer.Write(worldTimeOffset);

            // Each section is wrapped in a length slot so the loader can check it consumed exactly
            // that many bytes.
            long startPosition = Persistence.LeaveIntSlot(writer);
            globalVariables.Serialize(writer);
            Persistence.GoBackAndWriteIntLength(writer, startPosition);

            startPosition = Persistence.LeaveIntSlot(writer);
            EntityManager.Main.UndeliveredMessageQueue.Serialize(writer);
            Persistence.GoBackAndWriteIntLength(writer, startPosition);

            startPosition = Persistence.LeaveIntSlot(writer);
            Maps[0].SaveGame(writer);
            Persistence.GoBackAndWriteIntLength(writer, startPosition);

            startPosition = Persistence.LeaveIntSlot(writer);
            customSaveGame(writer);
            Persistence.GoBackAndWriteIntLength(writer, startPosition);
        }

        private void ClearGameData()
        {
            globalVariables.Clear();
            EntityManager.Main.UndeliveredMessageQueue.Clear();
        }

        public void LoadSavedGame(BinaryReader reader)
        {
            // Game data is cleared and listeners are notified before any saved data is read.
            ClearGameData();
            FireWorldDiscontinuity();

            byte version = reader.ReadByte();
            nextUniqueIdForGeneratedContent = reader.ReadInt32();
            // The id counter must fall in the generated range, at least 2^29 and below 2^30.
            if (nextUniqueIdForGeneratedContent < 0x20000000 || nextUniqueIdForGeneratedContent >= Universe.TopLevelGroupUniqueIdBase)
                throw new InvalidOperationException("Save file is corrupt.");
            worldTimeOffset = reader.ReadInt64();

            // Each section follows the same steps: read its length, deserialize it, then require
            // the stream position to match the end exactly.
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
        }

        #region WorldDiscontinuity Event

        public event EventHandler WorldDiscontinuity;

        public void FireWorldDiscontinuity()
        {
            // The null check covers the case where there are no subscribers.
            if (WorldDiscontinuity != null)
            {
                WorldDiscontinuity(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
