/*
 * Keeps two lists of integer word-trigger ids for an entity: the active ones and the ones marked
 * used. It writes them as a version byte, then for each list an Int16 count followed by one Int32
 * per id. Deserialize reads the same layout back. Reset and ApplyFromTemplate both empty the
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

namespace Dalrolor.Core.Components
{
    /// <summary>
    /// Speak when nearby a corresponding word
    /// </summary>
    public class ConversationSource : Component
    {
        private const byte CurrentVersion = 1;

        // Triggers which haven't been used, including newly added ones.
        List<int> ActiveWordTriggers;

        // Triggers which have been used and removed from the active list.
        List<int> UsedWordTriggers;
        public ConversationSource()
            : base(ComponentTypeIds.ConversationSource)
        {
            ActiveWordTriggers = new List<int>(10);
            UsedWordTriggers = new List<int>(10);
        }

        public override void Init()
        {
            // Nothing need be done
        }

        public override void Reset()
        {
            ActiveWordTriggers.Clear();
            UsedWordTriggers.Clear();
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers' changes alter this component.
        /// </summary>
        public List<int> GetActiveWordTriggers()
        {
            return ActiveWordTriggers;
        }
        public List<int> GetUsedWordTriggers()
        {
            return UsedWordTriggers;
        }
        /// <summary>
        /// Appends the id when it is not active. If it is already active, it is removed from the
        /// used list instead, which makes it available again. For example, adding 7 while 7 is both
        /// active and used leaves 7 only active.
        /// </summary>
        public void AddWordTrigger(int wordTriggerIn)
        {
            var addToActive = false;
            if (!ActiveWordTriggers.Contains(wordTriggerIn))
            {
                addToActive = true;
                ActiveWordTriggers.Add(wordTriggerIn);
            }
            if (!addToActive)
            {
                if (UsedWordTriggers.Contains(wordTriggerIn))
                {
                    UsedWordTriggers.Remove(wordTriggerIn);
                }
            }
        }

        /// <summary>
        /// Appends to the used list only. The active list is left unchanged, and a duplicate id is
        /// ignored.
        /// </summary>
        public void MarkWordTriggerAsUsed(int wordTriggerIn)
        {
            if (!UsedWordTriggers.Contains(wordTriggerIn))
            {
                UsedWordTriggers.Add(wordTriggerIn);
            }
        }

        public override void Deserialize(BinaryReader reader)
        {
            // The version byte is read to keep the stream in step, but it is not checked.
            var version = reader.ReadByte();
            // Ignore it because there's only one version rn
            
            {
                var worker = reader.ReadInt16();
                // Grows the capacity to the stored count before clearing. A negative count adds no
                // items.
                if (this.ActiveWordTriggers.Capacity < worker) this.ActiveWordTriggers.Capacity = worker;
                this.ActiveWordTriggers.Clear();

                for (var i = 0; i < worker; i++)
                {
                    var w = reader.ReadInt32();
                    this.ActiveWordTriggers.Add(w);
                }
            }
            {
                var worker = reader.ReadInt16();
                if (this.UsedWordTriggers.Capacity < worker) this.UsedWordTriggers.Capacity = worker;
                this.UsedWordTriggers.Clear();

                for (var i = 0; i < worker; i++)
                {
                    var w = reader.ReadInt32();
                    this.UsedWordTriggers.Add(w);
                }
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);

            // The count is cast to short to match the ReadInt16 in Deserialize.
            writer.Write((short) this.ActiveWordTriggers.Count);
            foreach (var w in this.ActiveWordTriggers)
            {
                writer.Write(w);
            }

            writer.Write((short) this.UsedWordTriggers.Count);
            foreach (var w in this.UsedWordTriggers)
            {
                writer.Write(w);
            }
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // Reports a difference whenever either list holds an id. The template is not
            // consulted.
            return (this.ActiveWordTriggers.Count != 0 || this.UsedWordTriggers.Count != 0);
        }

        public override void ApplyFromTemplate(Component template)
        {
            // Only empties both lists. No trigger ids are copied from the template.
            this.ActiveWordTriggers.Clear();
            this.UsedWordTriggers.Clear();
        }
    }
}
