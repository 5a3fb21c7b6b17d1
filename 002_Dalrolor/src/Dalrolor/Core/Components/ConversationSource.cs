/*
 * Tracks two integer lists of word triggers for one entity: triggers that are active, and triggers
 * marked as used. Adding a trigger that is already active takes it back out of the used list, so
 * it becomes available again. Serialize and Deserialize both handle a version byte and then each
 * list as an Int16 count followed by Int32 values, active list first. Any non-empty list counts as
 * differing from the template, and applying a template empties both lists.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrolor.Core.Components
{
    public class ConversationSource : Component
    {
        /// <summary>
        /// Serialize writes this byte first; Deserialize reads it and discards it.
        /// </summary>
        private const byte CurrentVersion = 1;

        /// <summary>
        /// AddWordTrigger keeps this list free of duplicates. The getter below returns this list
        /// object itself, so a caller's changes land here.
        /// </summary>
        private List<int> ActiveWordTriggers;
        private List<int> UsedWordTriggers;

        public ConversationSource()
            : base(IdEnum.ConversationSource)
        {
            ActiveWordTriggers = new List<int>(10);
            UsedWordTriggers = new List<int>(10);
        }

        public override void Init()
        {
        }

        public override void Reset()
        {
            ActiveWordTriggers.Clear();
            UsedWordTriggers.Clear();
        }

        public List<int> GetActiveWordTriggers()
        {
            return ActiveWordTriggers;
        }

        public List<int> GetUsedWordTriggers()
        {
            return UsedWordTriggers;
        }

        /// <summary>
        /// Example: with active [5] and used [5], AddWordTrigger(5) leaves active unchanged and
        /// removes 5 from used. AddWordTrigger(7) appends 7 to active and does not touch used.
        /// </summary>
        public void AddWordTrigger(int wordTriggerIn)
        {
            bool added = false;

            if (!ActiveWordTriggers.Contains(wordTriggerIn))
            {
                added = true;
                ActiveWordTriggers.Add(wordTriggerIn);
            }

            if (!added)
            {
                if (UsedWordTriggers.Contains(wordTriggerIn))
                {
                    UsedWordTriggers.Remove(wordTriggerIn);
                }
            }
        }

        /// <summary>
        /// Only guards against duplicates in the used list. It does not check that the trigger is
        /// in the active list.
        /// </summary>
        public void MarkWordTriggerAsUsed(int wordTriggerIn)
        {
            if (!UsedWordTriggers.Contains(wordTriggerIn))
                UsedWordTriggers.Add(wordTriggerIn);
        }

        public override void Deserialize(BinaryReader reader)
        {
            reader.ReadByte(); // ConversationSource version

            // The count is stored as Int16. Growing the capacity before the loop avoids repeated
            // reallocation while adding.
            int count = reader.ReadInt16();
            if (ActiveWordTriggers.Capacity < count)
                ActiveWordTriggers.Capacity = count;
            ActiveWordTriggers.Clear();
            for (int i = 0; i < count; ++i)
            {
                ActiveWordTriggers.Add(reader.ReadInt32());
            }

            // The used list follows the active list in the same layout, matching the order in
            // Serialize.
            count = reader.ReadInt16();
            if (UsedWordTriggers.Capacity < count)
                UsedWordTriggers.Capacity = count;
            UsedWordTriggers.Clear();
            for (int i = 0; i < count; ++i)
            {
                UsedWordTriggers.Add(reader.ReadInt32());
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);

            writer.Write((short)ActiveWordTriggers.Count);
            foreach (int item in ActiveWordTriggers)
            {
                writer.Write(item);
            }

            writer.Write((short)UsedWordTriggers.Count);
            foreach (int item in UsedWordTriggers)
            {
                writer.Write(item);
            }
        }

        /// <summary>
        /// This is true when either list is non-empty.
        /// </summary>
        public override bool IsDifferent(Entity entity, Component template)
        {
            return ActiveWordTriggers.Count != 0 || UsedWordTriggers.Count != 0;
        }

        /// <summary>
        /// The template carries no trigger data, so applying it only empties both lists.
        /// </summary>
        public override void ApplyFromTemplate(Component template)
        {
            ActiveWordTriggers.Clear();
            UsedWordTriggers.Clear();
        }
    }
}
