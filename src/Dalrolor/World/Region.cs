/*
 * Holds one world region's entities as a serialized blob and moves them into and out of a live
 * EntityManager. Activate reads the blob and deserializes every entity into the manager.
 * SerializeToBlob writes the entities owned by the region's ground id back into it, and
 * SerializeAndDeactivate can then free those entities. The blob is a version byte, a 32-bit byte
 * count of the rest, and for each entity a 16-bit size followed by its data. The save methods
 * first reserialize an active region, then pass the blob to disk or to a saved game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Dalrolor.Core;

namespace Dalrolor.World
{
    public class Region
    {
        public bool active;
        string path;
        SerializedObjectsBase serializedObjects;

        public Region(int index)
        {
            serializedObjects = new SerializedObjectsBase(10000);
            Index = index;
            // The global region uses index -1 and ground id -1. Other regions get Index +
            // TopLevelGroupUniqueIdBase (2^30), so region 5 gets ground id 1073741829.
            if(index == -1)
                TopLevelGroundId = -1;
            else
                TopLevelGroundId = Index + Universe.TopLevelGroupUniqueIdBase;
        }

        public bool IsGlobal
        {
            get { return Index == -1; }
        }

        public string Name { get; private set; }

        public int Index { get; private set; }

        public int TopLevelGroundId { get; set; }

        public void LoadNewGameContent()
        {
            // LoadStaticContent must run first, since it sets the folder that path refers to.
            string filePath = Path.Combine(path, "Objects.dat");
            serializedObjects.Load(filePath);
        }

        public void LoadStaticContent(string path)
        {
            this.path = path;
            Name = Path.GetFileName(path);
        }

        // Simply to make development simpler. Lets you hit save in the editor and saves all your entities at once, but doesn't keep them around.
        public void EditorSave(String savePrepend)
        {
            // Only an active region has live entities to capture; an inactive one saves its stored
            // blob as it is.
            if (active)
            {
                SerializeToBlob(EntityManager.Main);
            }
            serializedObjects.Save(savePrepend);
        }

        public void Activate(EntityManager em)
        {
            BinaryReader reader = serializedObjects.GetReaderAt0();
            Stream stream = reader.BaseStream;
            int fileOffsetEnd = serializedObjects.Length;

            // Region serialization format
            byte version = reader.ReadByte();

            int regionEntitiesTotalSize = reader.ReadInt32();

            long startPosition = reader.BaseStream.Position;
            // Entities are read up to the blob's length, not up to the stored total, so the sizes
            // serve only the debug asserts.
            while (stream.Position < fileOffsetEnd)
            {
                // Read entity size for validation
                short entitySize = reader.ReadInt16();
                long entityStartPosition = reader.BaseStream.Position;

                em.DeserializeEntity(reader);
                Debug.Assert(entitySize == (int)(reader.BaseStream.Position - entityStartPosition), "Entity is corrupt.");
            }

            Debug.Assert(regionEntitiesTotalSize == (int)(reader.BaseStream.Position - startPosition), "Region is corrupt.");

            active = true;
            // Redelivery runs after every entity has been deserialized, so waiting messages can
            // find entities that did not exist before.
            em.UndeliveredMessageQueue.AttemptRedeliveryOfMessages(em);
        }

        /// <summary>
        /// These lists are shared by all regions. After SerializeToBlob they hold the ids just
        /// written, which SerializeAndDeactivate then frees, so no other region may serialize
        /// between those two steps.
        /// </summary>
        static List<int> liveIdWorker = new List<int>(500);
        static List<int> bonusLiveIdWorker = new List<int>(500);
        private void SerializeToBlob(EntityManager em)
        {
            liveIdWorker.Clear();
            bonusLiveIdWorker.Clear();

            em.EnumerateEntitiesOwnedBy(TopLevelGroundId, liveIdWorker, EntityEnumeration.Shallow);

            BinaryWriter writer = serializedObjects.GetWriterAt0();
            writer.Write(Entity.CurrentVersion);
            long startOfRegionTotalEntityLength = writer.BaseStream.Position;
            writer.Write(unchecked((int)0xBAADF00D));

            // Count is read on every pass, so ids added to the list during serialization are
            // written too.
            for (int i = 0; i < liveIdWorker.Count; ++i)
            {
                int liveId = liveIdWorker[i];

                long startPos = writer.BaseStream.Position;
                writer.Write(unchecked((short)0xBAAD));
                em.SerializeEntity(writer, em.GetEntityByLiveId(liveId), liveIdWorker, EntityEnumeration.Deep, bonusLiveIdWorker);
                long endPos = writer.BaseStream.Position;
                // The size excludes its own two-byte prefix, so a startPos of 5 and an endPos of
                // 47 give 40. The size must fit in a short.
                short entitySize = (short)(endPos - startPos - 2);
                writer.BaseStream.Position = startPos;
                writer.Write(entitySize);
                writer.BaseStream.Position = endPos;
            }

            long endOfTotalData = writer.BaseStream.Position;
            // The total counts everything after the int itself, including each size prefix:
            // entities of 40 and 30 bytes give 2+40+2+30 = 74.
            int startToEndLength = (int)(endOfTotalData - startOfRegionTotalEntityLength - 4);
            writer.BaseStream.Position = startOfRegionTotalEntityLength;
            writer.Write(startToEndLength);

            writer.BaseStream.Position = endOfTotalData;

            serializedObjects.SerializationComplete();
        }

        public void SerializeAndDeactivate(EntityManager em, bool deactivate)
        {
            SerializeToBlob(em);

            if (deactivate)
            {
                active = false;
                em.Free(liveIdWorker, EntityFreeOptions.Shallow);
                em.Free(bonusLiveIdWorker, EntityFreeOptions.Shallow);
            }
        }

        public void SaveGame(BinaryWriter writer)
        {
            if (active)
            {
                SerializeToBlob(EntityManager.Main);
            }
            serializedObjects.SaveGame(writer);
        }

        public void LoadSavedGame(BinaryReader reader, int length)
        {
            Debug.Assert(active == false);
            serializedObjects.LoadSavedGame(reader, length);
        }
    }
}
