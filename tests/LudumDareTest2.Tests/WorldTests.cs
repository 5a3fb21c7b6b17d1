/*
 * Exercises the world layer end to end with xUnit: saving and loading a Universe, putting a Region
 * to sleep and waking it, editor saves, renaming entities, world-time arithmetic, RegionMap masks
 * and IntRangePool slot management. The Universe tests run inside InTempWorld, which gives each
 * test its own temp folder and afterwards restores Universe.Main and the current directory.
 * NewUniverse resets Worlds and builds a Universe with a fixed start time, so each test starts
 * fresh. Entities are allocated from the Root and Child templates inside an EngineScope, whose
 * disposal ends one engine before the next begins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrolor;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Dalrolor.World;
using Microsoft.Xna.Framework;
using Xunit;

namespace LudumDareTest2.Tests
{
    public class WorldTests
    {
        /// <summary>
        /// Times are in milliseconds (Minute 60,000, Hour 3,600,000, Day 86,400,000) and typed
        /// long, so products such as 354 * Day (30,585,600,000) do not overflow Int32.
        /// </summary>
        private const long Minute = 60 * 1000;
        private const long Hour = 60 * Minute;
        private const long Day = 24 * Hour;

        /// <summary>
        /// Root alone carries a PropertyBag, which lets the region test store property 8 on a root
        /// entity; its NameId 1 is the template value that saves must override.
        /// </summary>
        private static readonly EntityTemplate Root = new EntityTemplate("WorldRoot", new Component[] { new Placement(), new Common { NameId = 1 }, new PropertyBag() });
        private static readonly EntityTemplate Child = new EntityTemplate("WorldChild", new Component[] { new Placement(), new Common { NameId = 2 } });

        /// <summary>
        /// Registers both templates once, before any test in the class allocates entities from
        /// them.
        /// </summary>
        static WorldTests()
        {
            EntityTemplateManager.AddTemplate(Root, true);
            EntityTemplateManager.AddTemplate(Child, true);
        }

        /// <summary>
        /// Runs the test in a temp folder with the Universes it builds, then gives the other tests
        /// back their Universe and current directory.
        /// </summary>
        private static void InTempWorld(Action<string> test)
        {
            Universe saved = Universe.Main;
            string currentDirectory = Directory.GetCurrentDirectory();
            // The "N" format gives 32 hex digits with no hyphens, so each run gets a folder no
            // other run shares.
            string folder = Path.Combine(Path.GetTempPath(), "WorldTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                test(folder);
            }
            finally
            {
                // Restoring in finally means a failed assertion still hands the next test its
                // Universe back.
                Worlds.Restore(saved);
                // The directory is reset before the delete, since the editor test moves it inside
                // the folder being removed.
                Directory.SetCurrentDirectory(currentDirectory);
                Directory.Delete(folder, true);
            }
        }

        private static Universe NewUniverse(Universe.CustomLoadSaveGame load = null, Universe.CustomSaveGame save = null)
        {
            // Worlds is cleared before construction, so a Universe from an earlier scope or test
            // is not carried over.
            Worlds.Forget();
            // The last three arguments give the start of world time: the time test reads back year
            // 2, day 10, 06:00. The default save writes the string "custom" and the default load
            // reads one string back, so a round trip can be checked.
            return new Universe(null, new GameServiceContainer(), null, load ?? (reader => reader.ReadString()), save ?? (writer => writer.Write("custom")), null, 2, 10, 6);
        }

        /// <summary>
        /// Writes directory/Maps/Regions.txt from the "folder offset" lines and makes each region's folder.
        /// </summary>
        private static void MakeWorldFolder(string directory, params string[] regions)
        {
            foreach (string region in regions)
            {
                // Only the part before the first space names the folder, so "Town 5" creates
                // Maps/Regions/Town.
                Directory.CreateDirectory(Path.Combine(directory, "Maps", "Regions", region.Split(' ')[0]));
            }
            File.WriteAllLines(Path.Combine(directory, "Maps", "Regions.txt"), regions);
        }

        private static Map AddMap(Universe universe, string directory)
        {
            var map = new Map(null, 0);
            // Regions come from Regions.txt in line order; the save test relies on Town being
            // Regions[0] and Farm Regions[1].
            map.LoadStaticContent(Path.Combine(directory, "Maps"));
            // Adding the map to the Universe is what brings it into SaveGame and LoadSavedGame.
            universe.Maps.Add(map);
            return map;
        }

        private static T Get<T>(EntityManager entities, int uniqueId, int componentTypeId) where T : Component
        {
            // If the entity is gone, GetEntityByUniqueId yields null and the GetComponent call
            // throws, so the test fails there.
            return (T)entities.GetEntityByUniqueId(uniqueId).GetComponent(componentTypeId);
        }

        [Fact]
        public void SaveGameThenLoadSavedGameRestoresTheWorld()
        {
            InTempWorld(folder =>
            {
                MakeWorldFolder(folder, "Town 5", "Farm 6");
                var saveGame = new MemoryStream();
                // Declared outside both scopes so ids from the first engine can be checked in the
                // second.
                int townRoot, townChild, farmRoot, nextGeneratedId;
                using (var scope = new EngineScope())
                {
                    Universe universe = NewUniverse();
                    Map map = AddMap(universe, folder);
                    // NewGame comes before any region is activated, so the regions exist when
                    // entities are put under their ground.
                    universe.NewGame();
                    map.Regions.ForEach(region => region.Activate(scope.Entities));

                    Entity root = scope.Entities.AllocateForGeneratedContent(Root, map.Regions[0].TopLevelGroundId);
                    ((Common)root.GetComponent(ComponentTypeIds.Common)).NameId = 77;
                    townRoot = root.UniqueId;
                    townChild = scope.Entities.AllocateForGeneratedContent(Child, townRoot).UniqueId;
                    farmRoot = scope.Entities.AllocateForGeneratedContent(Root, map.Regions[1].TopLevelGroundId).UniqueId;
                    // Generated ids here go up by one per allocation, so the counter after three
                    // allocations is farmRoot + 1 and must survive the save.
                    nextGeneratedId = farmRoot + 1;

                    // The farm goes to sleep, so a message for its entity waits in the queue.
                    map.Regions[1].SerializeAndDeactivate(scope.Entities, true);
                    var data = new MessageData { Int32 = 9 };
                    scope.Entities.SendMessage(farmRoot, Message.SetFlag, ref data, null);

                    universe.Globals.SetValue(42, true);
                    // Starting at 06:00, adding 1 h 30 min gives 07:30, the time asserted after
                    // loading.
                    universe.AdvanceWorldTime(Hour + 30 * Minute);
                    universe.SaveGame(new BinaryWriter(saveGame));
                }

                using (var scope = new EngineScope())
                {
                    string custom = null;
                    // Replaces the default load callback to capture what the save's custom section
                    // holds.
                    Universe universe = NewUniverse(reader => custom = reader.ReadString());
                    Map map = AddMap(universe, folder);
                    // The stream was left at its end by the save; it must be rewound before
                    // reading.
                    saveGame.Position = 0;
                    universe.LoadSavedGame(new BinaryReader(saveGame));
                    // The probe watches Placement entities and SetFlag messages; it is added
                    // before activation so it sees the queued message delivered.
                    var listener = new ProbeSystem(new[] { ComponentTypeIds.Placement }, new[] { Message.SetFlag });
                    scope.Systems.AddSystem(listener);
                    map.Regions.ForEach(region => region.Activate(scope.Entities));

                    int year, day, hour, minute;
                    universe.GetYearDayHourMinute(out year, out day, out hour, out minute);
                    Assert.Equal(new[] { 2, 10, 7, 30 }, new[] { year, day, hour, minute });
                    // The generated-id counter comes back from the save rather than restarting.
                    Assert.Equal(nextGeneratedId, universe.GetNextUniqueIdForGeneratedContent());
                    Assert.True(universe.Globals.GetBooleanValue(42));
                    Assert.Equal("custom", custom);

                    Assert.Equal(map.Regions[0].TopLevelGroundId, scope.Entities.GetEntityByUniqueId(townRoot).OwnerUniqueId);
                    Assert.Equal(77, Get<Common>(scope.Entities, townRoot, ComponentTypeIds.Common).NameId);
                    Assert.Equal(townRoot, scope.Entities.GetEntityByUniqueId(townChild).OwnerUniqueId);
                    Entity farmEntity = scope.Entities.GetEntityByUniqueId(farmRoot);
                    Assert.Equal(map.Regions[1].TopLevelGroundId, farmEntity.OwnerUniqueId);
                    // The saved message reached the farm's entity when its region came back.
                    Assert.Single(listener.Events, "SetFlag 9 to " + farmEntity.LiveId);
                }
            });
        }

        [Fact]
        public void LoadSavedGameRejectsACorruptSave()
        {
            InTempWorld(folder =>
            {
                using (var scope = new EngineScope())
                {
                    Universe universe = NewUniverse();
                    universe.Maps.Add(new Map(null, 0));
                    universe.Globals.SetValue(42, true);
                    var stream = new MemoryStream();
                    universe.SaveGame(new BinaryWriter(stream));
                    byte[] save = stream.ToArray();

                    // Layout: version byte, generated-id counter, world time, then the globals
                    // section's length.
                    byte[] badCounter = (byte[])save.Clone();
                    // Overwrites the four bytes after the version byte, so the generated-id
                    // counter reads as 5 and loading throws InvalidOperationException with the
                    // message "Save file is corrupt.".
                    BitConverter.GetBytes(5).CopyTo(badCounter, 1);
                    var corrupt = Assert.Throws<InvalidOperationException>(() => universe.LoadSavedGame(new BinaryReader(new MemoryStream(badCounter))));
                    Assert.Equal("Save file is corrupt.", corrupt.Message);

                    byte[] badLength = (byte[])save.Clone();
                    // Offset 13 is 1 version byte + 4 counter bytes + 8 world-time bytes; adding
                    // one to the stored globals length makes the loader read one byte more than
                    // was written, which it reports.
                    BitConverter.GetBytes(BitConverter.ToInt32(save, 13) + 1).CopyTo(badLength, 13);
                    var length = Assert.Throws<InvalidOperationException>(() => universe.LoadSavedGame(new BinaryReader(new MemoryStream(badLength))));
                    Assert.StartsWith("Read 1 more bytes", length.Message);
                }
            });
        }

        [Fact]
        public void ADeactivatedRegionComesBackWithItsOwnerTreeAndChangedComponents()
        {
            InTempWorld(folder =>
            {
                using (var scope = new EngineScope())
                {
                    // The returned Universe is not used; only the region and the entity manager
                    // are driven below.
                    NewUniverse();
                    var listener = new ProbeSystem(new[] { ComponentTypeIds.Placement }, new[] { Message.SetFlag });
                    scope.Systems.AddSystem(listener);
                    var leaf = new EntityTemplate("WorldRegionLeaf", new Component[] { new Placement(), new Common { NameId = 3 } });
                    EntityTemplateManager.AddTemplate(leaf, true);
                    var region = new Region(3);

                    Entity root = scope.Entities.AllocateForGeneratedContent(Root, region.TopLevelGroundId);
                    ((Placement)root.GetComponent(ComponentTypeIds.Placement)).Position = new Vector3(5, 0, 7);
                    ((Common)root.GetComponent(ComponentTypeIds.Common)).NameId = 77;
                    ((PropertyBag)root.GetComponent(ComponentTypeIds.PropertyBag)).SetValue(8, true);
                    Entity child = scope.Entities.AllocateForGeneratedContent(leaf, root.UniqueId);
                    bool created;
                    ((Expiry)scope.Entities.AddComponentToEntity(child, ComponentTypeIds.Expiry, out created)).ExpireAbsoluteTime = 500;
                    // The grandchild stays exactly as the template made it, with no Expiry.
                    Entity grandChild = scope.Entities.AllocateForGeneratedContent(leaf, child.UniqueId);
                    int rootId = root.UniqueId, childId = child.UniqueId, grandChildId = grandChild.UniqueId;

                    // Deactivation removes the whole owner tree, so none of the three ids resolves
                    // afterwards.
                    region.SerializeAndDeactivate(scope.Entities, true);
                    Assert.Null(scope.Entities.GetEntityByUniqueId(rootId));
                    Assert.Null(scope.Entities.GetEntityByUniqueId(childId));
                    Assert.Null(scope.Entities.GetEntityByUniqueId(grandChildId));
                    var data = new MessageData { Int32 = 9 };
                    // Sent while the root is asleep; the message must be held until the region
                    // wakes.
                    scope.Entities.SendMessage(rootId, Message.SetFlag, ref data, null);

                    // The child's Common matched the template, so it is not saved: it comes back
                    // from the template as it is now.
                    ((Common)leaf.ComponentArray[ComponentTypeIds.Common]).NameId = 4;
                    // The loaded entities take new LiveIds, so the expected event is built from
                    // the root as it is after activation.
                    region.Activate(scope.Entities);

                    Assert.Equal(region.TopLevelGroundId, scope.Entities.GetEntityByUniqueId(rootId).OwnerUniqueId);
                    // The message waiting for the root reached it as the region came back.
                    Assert.Contains("SetFlag 9 to " + scope.Entities.GetEntityByUniqueId(rootId).LiveId, listener.Events);
                    Assert.Equal(new Vector3(5, 0, 7), Get<Placement>(scope.Entities, rootId, ComponentTypeIds.Placement).Position);
                    Assert.Equal(77, Get<Common>(scope.Entities, rootId, ComponentTypeIds.Common).NameId);
                    Assert.True(Get<PropertyBag>(scope.Entities, rootId, ComponentTypeIds.PropertyBag).GetValue(8));
                    Assert.Equal(rootId, scope.Entities.GetEntityByUniqueId(childId).OwnerUniqueId);
                    // 4, not the saved 3, shows the child's unchanged Common was rebuilt from the
                    // template as it is now.
                    Assert.Equal(4, Get<Common>(scope.Entities, childId, ComponentTypeIds.Common).NameId);
                    Assert.Equal(500u, Get<Expiry>(scope.Entities, childId, ComponentTypeIds.Expiry).ExpireAbsoluteTime);
                    Assert.Equal(childId, scope.Entities.GetEntityByUniqueId(grandChildId).OwnerUniqueId);
                    // The child's added Expiry stays with the child and is not copied to what it
                    // owns.
                    Assert.Null(scope.Entities.GetEntityByUniqueId(grandChildId).GetComponent(ComponentTypeIds.Expiry));
                }
            });
        }

        [Fact]
        public void EditorSaveKeepsDisplayNamesIdsAndStringIds()
        {
            InTempWorld(folder =>
            {
                // The editor runs four folders below the one it saves to.
                string editor = Path.Combine(folder, "a", "b", "c", "d");
                // Both folders start with the same Regions.txt; the editor loads from the one
                // under its working directory.
                MakeWorldFolder(Path.Combine(editor, "World"), "Town 5");
                MakeWorldFolder(Path.Combine(folder, "World"), "Town 5");
                // All later relative paths resolve from here, so "World" means
                // folder/a/b/c/d/World.
                Directory.SetCurrentDirectory(editor);
                int doorId;
                using (var scope = new EngineScope())
                {
                    Universe universe = NewUniverse();
                    universe.LoadStaticContent("World");
                    Map map = AddMap(universe, "World");
                    universe.NewGame();
                    map.Regions[0].Activate(scope.Entities);

                    universe.DisplayNames.ToIdMaybeAdd("Door");
                    // Static-content ids start at 1 and rise by one per call; the second draw
                    // leaves the counter at 3.
                    Assert.Equal(1, universe.GetNextUniqueIdForStaticContent());
                    Assert.Equal(2, universe.GetNextUniqueIdForStaticContent());
                    Entity door = scope.Entities.AllocateForGeneratedContent(Root, map.Regions[0].TopLevelGroundId);
                    universe.SetEntityName(door, "WorldDoor");
                    doorId = door.UniqueId;
                    // Per the comment above, the save lands in folder/World, four levels up from
                    // the editor.
                    universe.EditorSave();
                }

                using (var scope = new EngineScope())
                {
                    Universe universe = NewUniverse();
                    // From the same working directory, "../../../../World" is folder/World, where
                    // EditorSave wrote.
                    universe.LoadStaticContent("../../../../World");
                    Map map = AddMap(universe, "../../../../World");
                    universe.NewGame();
                    map.Regions[0].Activate(scope.Entities);

                    Assert.Equal(new List<string> { "Door" }, universe.DisplayNames.Strings);
                    // 3 shows the counter was saved after two draws, not reset to 1.
                    Assert.Equal(3, universe.GetNextUniqueIdForStaticContent());
                    Assert.Equal("WorldDoor", universe.GetEntityName(scope.Entities.GetEntityByUniqueId(doorId)));
                }
            });
        }

        [Fact]
        public void SetEntityNameRenamesTheEntityAndWhatItOwns()
        {
            InTempWorld(folder =>
            {
                using (var scope = new EngineScope())
                {
                    Universe universe = NewUniverse();
                    // The owner id 5 is arbitrary; no region is set up here.
                    Entity hero = scope.Entities.AllocateForGeneratedContent(Root, 5);
                    Entity sword = scope.Entities.AllocateForGeneratedContent(Child, hero.UniqueId);
                    int oldId = hero.UniqueId;
                    // An entity that was never named has no name.
                    Assert.Null(universe.GetEntityName(hero));

                    universe.SetEntityName(hero, "WorldHero");
                    // Naming replaces the UniqueId with one derived from the name.
                    Assert.Equal("WorldHero".DalrolorId(), hero.UniqueId);
                    Assert.Equal("WorldHero", universe.GetEntityName(hero));
                    Assert.Same(hero, scope.Entities.GetEntityByUniqueId(hero.UniqueId));
                    // The old id is unregistered, so both ids cannot reach the same entity.
                    Assert.Null(scope.Entities.GetEntityByUniqueId(oldId));
                    // The sword's owner link follows the hero to its new id.
                    Assert.Equal(hero.UniqueId, sword.OwnerUniqueId);
                }
            });
        }

        [Fact]
        public void WorldTimeAdvancesAndJumpsToAnHourOfToday()
        {
            InTempWorld(folder =>
            {
                Universe universe = NewUniverse();
                int year, day, hour, minute;
                universe.GetYearDayHourMinute(out year, out day, out hour, out minute);
                // The start time comes from the constructor arguments in NewUniverse: year 2, day
                // 10, 06:00, 0 minutes.
                Assert.Equal(new[] { 2, 10, 6, 0 }, new[] { year, day, hour, minute });

                // Day 10 06:00 plus 354 days 18:30 is the first half hour of the next year.
                universe.AdvanceWorldTime(354 * Day + 18 * Hour + 30 * Minute);
                universe.GetYearDayHourMinute(out year, out day, out hour, out minute);
                Assert.Equal(new[] { 3, 0, 0, 30 }, new[] { year, day, hour, minute });

                // 6.5 rounds to even; the day stays.
                universe.SetToExplicitHourToday(6.5f);
                universe.GetYearDayHourMinute(out year, out day, out hour, out minute);
                Assert.Equal(new[] { 3, 0, 6, 0 }, new[] { year, day, hour, minute });
                // The hour of day reads back as the rounded whole hour.
                Assert.Equal(6f, universe.GetHourTimeOfDay());
            });
        }

        [Fact]
        public void RegionMapLeavesOutTilesPastItsWholeChunks()
        {
            // 20 by 20 tiles in chunks of 16: one whole chunk, and the last four columns and rows
            // fall in none.
            var tiles = new Dalrolor.Map.ByteMap { XDimension = 20, YDimension = 20, Data = new byte[400] };
            // Index 315 is tile (15, 15), the last tile of the one whole chunk, set to 3; every
            // other tile in it is 0, giving bits 0 and 3.
            tiles.Data[15 + 15 * 20] = 3;
            // Index 16 is tile (16, 0), past the whole chunk, so its 5 leaves no bit in the mask.
            tiles.Data[16] = 5;
            var regions = new Dalrolor.Map.RegionMap(tiles, 16);
            Assert.Equal((1UL << 0) | (1UL << 3), regions.GetRegionMaskFor(new Rectangle(0, 0, 20, 20)));
        }

        [Fact]
        public void RemovingAnIntTakesOnlyItsFirstMatch()
        {
            var pool = new IntRangePool();
            // The argument is the client's starting slot count, here room for all four ints.
            int client = pool.AllocateClientIndex(4);
            pool.AddIntForClient(client, new List<int> { 7, 8, 7, 9 });
            // With 7 twice in the list, only the first is removed, leaving 8, 7, 9 in their order.
            pool.RemoveIntForClient(client, 7);
            var ints = new List<int>();
            pool.CopyIntsIntoListForClient(client, ints);
            Assert.Equal(new[] { 8, 7, 9 }, ints);
        }

        [Fact]
        public void AGrowingClientKeepsItsNeighboursInts()
        {
            var pool = new IntRangePool();
            // Each client starts with two slots: first at 0, middle at 2, last at 4.
            int first = pool.AllocateClientIndex(2);
            int middle = pool.AllocateClientIndex(2);
            int last = pool.AllocateClientIndex(2);
            // Fills the last client's two slots, so it has no spare room.
            pool.AddIntForClient(last, new List<int> { 30, 31 });
            // The first client uses only one of its two slots.
            pool.AddIntForClient(first, new List<int> { 10 });

            // The middle client starts at 2 and outgrows its two slots; a client added afterwards
            // goes after the moved one.
            pool.AddIntForClient(middle, new List<int> { 20, 21, 22 });
            // The new client is placed after the moved middle client, not in the slots it left
            // behind.
            int added = pool.AllocateClientIndex(2);
            pool.AddIntForClient(added, new List<int> { 40, 41 });

            var expected = new[] { new[] { 10 }, new[] { 20, 21, 22 }, new[] { 30, 31 }, new[] { 40, 41 } };
            var clients = new[] { first, middle, last, added };
            // Each client must still list exactly its own ints, in the order added, after the
            // middle client's move.
            for (int i = 0; i < clients.Length; i++)
            {
                var ints = new List<int>();
                pool.CopyIntsIntoListForClient(clients[i], ints);
                Assert.Equal(expected[i], ints);
            }
        }
    }
}
