/*
 * Holds one world region's entities as a serialized blob while they are not live.
 * LoadStaticContent records the region folder and name, and must run before LoadNewGameContent
 * reads Objects.dat from that folder. Activate deserializes the stored entities into an
 * EntityManager. SerializeToBlob rewrites the blob from the entities listed under
 * TopLevelGroundId, and SerializeAndDeactivate can then free them. Editor and game saves refresh
 * the blob first only while the region is active; otherwise the last blob is written unchanged.
 */
using Dalrolor.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrolor.World
{
    public class Region
    {
        /// <summary>
        /// Shared by every Region. SerializeAndDeactivate frees whatever ids these lists hold after
        /// the SerializeToBlob call just before it.
        /// </summary>
        static List<int> liveIdWorker                 = new List<int>(500);
        static List<int> bonusLiveIdWorker            = new List<int>(500);

        public bool              active               = false;
        public string            Name                 { get; private set; }
        public int               Index                { get; private set; }
        public int               TopLevelGroundId     { get; set; }
        /// <summary>
        /// Index -1 marks the global region.
        /// </summary>
        public bool              IsGlobal             { get { return Index == -1; } }
        // Persistence
        private string           path;
        private SerializedObjectsBase serializedObjects;

        public Region(int index)
        {
            serializedObjects = new SerializedObjectsBase(10000);

            Index = index;
            // Non-global regions get Index plus 1073741824 as their ground id, so index 3 gives
            // 1073741827.
            if (index == -1)
                TopLevelGroundId = -1;
            else
                TopLevelGroundId = Index + 1073741824;
        }

        public void LoadNewGameContent()
        {
            var regionObjectsPath = Path.Combine(path, "Objects.dat");
            serializedObjects.Load(regionObjectsPath);
        }

        public void LoadStaticContent(string path)
        {
            this.path = path;
            this.Name = System.IO.Path.GetFileName(path);
        }

        #region Editor saving and loading with versioning

        public void EditorSave(string savePrepend)
        {
            if (active)
            {
                SerializeToBlob(EntityManager.Main);
            }
            serializedObjects.Save(savePrepend);
        }

        #endregion

        public void Activate(EntityManager em)
        {
            var reader = serializedObjects.GetReaderAt0();
            var s = reader.BaseStream;
            int length = serializedObjects.Length;

            // Skips the header written by SerializeToBlob: the Entity.CurrentVersion value, read
            // here as one byte, then the Int32 data length.
            reader.ReadByte();
            reader.ReadInt32();
            var end = reader.BaseStream.Position;
            // Each Int16 size prefix is read but not used to advance. DeserializeEntity must
            // therefore consume exactly one entity's bytes for the next prefix to line up.
            while (s.Position < length)
            {
                var l = reader.ReadInt16();
                var pos = reader.BaseStream.Position;
                em.DeserializeEntity(reader);
            }
            active = true;
        }

        private void SerializeToBlob(EntityManager em)
        {
            liveIdWorker.Clear();
            bonusLiveIdWorker.Clear();
            // Only the top-level entities owned by this region's ground id are listed; deeper ones
            // are reached by the Deep serialization below.
            em.EnumerateEntitiesOwnedBy(TopLevelGroundId, liveIdWorker, EntityEnumeration.Shallow);

            var writer = serializedObjects.GetWriterAt0();
            writer.Write(Entity.CurrentVersion);
            long startOffset = writer.BaseStream.Position;
            // This Int32 slot is overwritten below with the byte count of all the entity records
            // that follow it.
            writer.Write((Int32)(-1163005939));
            for (int i = 0; i < liveIdWorker.Count; ++i)
            {
                int liveId = liveIdWorker[i];
                var startOfEntitySizeOffset = writer.BaseStream.Position;
                // This Int16 slot is overwritten once the entity is written, using the entity's
                // byte length without the two size bytes.
                writer.Write((Int16)(-17747));
                // Any ids left in bonusLiveIdWorker after serialization are freed together with
                // the top-level ids in SerializeAndDeactivate.
                em.SerializeEntity(writer, em.GetEntityByLiveId(liveId), liveIdWorker, EntityEnumeration.Deep, bonusLiveIdWorker);
                var endOfEntity = writer.BaseStream.Position;
                // A record starting at offset 10 and ending at 60 stores 60 - 10 - 2 = 48.
                Int16 length = (Int16)(endOfEntity - startOfEntitySizeOffset-2);
                writer.BaseStream.Position = startOfEntitySizeOffset;
                writer.Write(length);
                // Returns to the end so the next record is appended after this one.
                writer.BaseStream.Position = endOfEntity;
            }
            long endOffset = writer.BaseStream.Position;
            // The 4 excludes the length field itself: a header at offset 1 with data ending at 101
            // stores 96.
            int dataLength = (int)(endOffset - startOffset - 4);
            writer.BaseStream.Position = startOffset;
            writer.Write(dataLength);
            writer.BaseStream.Position = endOffset;
            serializedObjects.SerializationComplete();
        }

        public void SerializeAndDeactivate(EntityManager em, bool deactivate)
        {
            SerializeToBlob(em);
            if (deactivate)
            {
                active = false;
                // Shallow frees are enough because the deep serialization placed every nested id
                // it reached into the two lists.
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
            // Only replaces the blob; the entities are not live until Activate runs.
            serializedObjects.LoadSavedGame(reader, length);
        }
    }
}
