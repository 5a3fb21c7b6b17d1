/*
 * Component storing boolean values keyed by integer variable name ids, passing each get, set,
 * clear and serialization call on to one PropertyBagBase instance. Its saved form is a version
 * byte followed by whatever PropertyBagBase writes.
 */
using System.IO;

namespace Dalrolor.Core.Components
{
    public class PropertyBag : Component
    {
        private const byte CurrentVersion = 1;

        public PropertyBag()
            : base((int)ComponentGraph.Main.PropertyBag)
        {
        }

        PropertyBagBase propertyBagInternal = new PropertyBagBase();

        public bool GetValue(int variableNameId)
        {
            return propertyBagInternal.GetBooleanValue(variableNameId);
        }

        public void SetValue(int variableNameId, bool value)
        {
            propertyBagInternal.SetValue(variableNameId, value);
        }

        #region Component Interface

        public override void Init()
        {
        }

        public override void Reset()
        {
            propertyBagInternal.Clear();
        }

        public override void Deserialize(BinaryReader reader)
        {
            // Skip version
            reader.ReadByte();

            propertyBagInternal.Deserialize(reader);
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);

            propertyBagInternal.Serialize(writer);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // Reports a difference from the template whenever the bag holds any value, since
            // applying a template leaves it empty.
            return !propertyBagInternal.IsEmpty;
        }

        public override void ApplyFromTemplate(Component template)
        {
            // The template's values are not copied; applying a template only empties the bag.
            propertyBagInternal.Clear();
        }

        #endregion
    }
}
