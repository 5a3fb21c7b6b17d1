/*
 * Holds two flags: Active decides whether the mouse-input system will pick the entity up, and
 * Rotatable decides whether a click turns it.
 */
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Dalrolor.Core.Components
{
    public class MouseInput : Component
    {
        public MouseInput() : base(ComponentTypeIds.MouseInput) { }

        private const byte CurrentVersion = 1;

        public bool Active { get; set; }
        public bool Rotatable { get; set; }
        
        public override void Init()
        {
          
        }

        public override void Reset()
        {
        }

        public override void Deserialize(BinaryReader reader)
        {
            var version = reader.ReadByte();
            // The stream holds the version byte and then Active. Rotatable is not in it, so it
            // keeps its earlier value, which is false on a new instance.
            Active = reader.ReadBoolean(); 
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(Active);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            var otherComponent = template as MouseInput;
            // Only Active is compared against the template.
            return Active != otherComponent.Active;
        }

        public override void ApplyFromTemplate(Component template)
        {
            var templateComponent = template as MouseInput;
            Active = templateComponent.Active;
            Rotatable = templateComponent.Rotatable;
        }
    }
}
