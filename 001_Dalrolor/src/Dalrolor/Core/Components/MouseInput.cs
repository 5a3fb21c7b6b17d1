/*
 * Holds the per-entity mouse flags. Active lets the mouse pick an entity up and drag it, and
 * Rotatable lets a click that never becomes a drag turn it a quarter turn. Serialize writes a
 * version byte and then Active, and Deserialize reads the same two values in that order. Rotatable
 * is set through its property or copied by ApplyFromTemplate.
 */
using Dalrolor.Common;
using System.IO;
using Microsoft.Xna.Framework;

namespace Dalrolor.Core.Components
{
    public class MouseInput : Component
    {
        const byte CurrentVersion = 1;
        public MouseInput() : base(ComponentReference.MouseInput)
        {
        }

        private bool active;
        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
            }
        }

        private bool rotatable;
        public bool Rotatable
        {
            get
            {
                return rotatable;
            }
            set
            {
                rotatable = value;
            }
        }

        public override void Init()
        {
        }

        public override void Reset()
        {
        }

        public override void Deserialize(BinaryReader reader)
        {
            byte version = reader.ReadByte();
            Active = reader.ReadBoolean();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(Active);
        }

        /// <summary>
        /// Reports a difference from the template only when Active differs. The template must be a
        /// MouseInput, because the cast result is used without a check.
        /// </summary>
        public override bool IsDifferent(Entity entity, Component template)
        {
            MouseInput _template = template as MouseInput;
            bool b = this.Active != _template.Active;
            return b;
        }

        public override void ApplyFromTemplate(Component template)
        {
            MouseInput _template = template as MouseInput;
            this.Active = _template.Active;
            this.Rotatable = _template.Rotatable;
        }
    }
}
