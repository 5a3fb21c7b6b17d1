/*
 * Keeps boolean flags keyed by integer name ids in an internal property bag, saving them after a
 * version byte; applying a template empties the bag rather than copying from it.
 */
using Microsoft.Xna.Framework;
using System.IO;

namespace Dalrolor.Core.Components
{
    public class PropertyBag : Component
    {
        private const byte CurrentVersion = 1;

        PropertyBagBase propertyBagInternal = new PropertyBagBase(); 

        public PropertyBag() : base(ComponentTypeIds.PropertyBag) { }

        public bool GetValue(int variableNameId)
        {
            return propertyBagInternal.GetBooleanValue(variableNameId);
        }

        public void SetValue(int variableNameId, bool value)
        {
            propertyBagInternal.SetValue(variableNameId, value);
        }

        public override void Init() { }
        public override void Reset()
        { 
            propertyBagInternal.Clear(); 
        }

        public override void Deserialize(BinaryReader reader)
        {
            // The version byte is read but not checked before the bag reads its own data.
            byte version = reader.ReadByte();
            propertyBagInternal.Deserialize(reader);
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            propertyBagInternal.Serialize(writer);
        }

        /// <summary>
        /// Counts as differing from the template whenever the bag holds any entry, which fits
        /// ApplyFromTemplate leaving it empty.
        /// </summary>
        public override bool IsDifferent (Entity entity, Component template)
        {
            return !propertyBagInternal.IsEmpty;
        }
        
        public override void ApplyFromTemplate(Component template)
        {   
            propertyBagInternal.Clear(); 
        }
    }
}
