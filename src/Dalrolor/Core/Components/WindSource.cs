using System;
using Microsoft.Xna.Framework;
using System.IO;

namespace Dalrolor.Core.Components
{
    /// <summary>
    /// Makes an entity influence wind fields around it. Can be a node or, if a directional wind field
    /// is requested (mostly for effect), two interacting sources in different locations that act as a
    /// line. Put a Placement component on two entities, add a child of one of them, and you
    /// have a directional source.
    /// </summary>
    public class WindSource : Component
    {
        private const byte CurrentVersion = 1;

        public WindSource()
            : base (ComponentTypeIds.WindSource)
        {
        }

        public bool IsMax { get; set; }

        public bool IsDirectional { get; set; }

        /// <summary>
        /// If &lt; 0 then this source is at the max. Use IsMax to check.
        /// </summary>
        public float Range { get; set; }

        public Vector2 Direction { get; set; }

        #region Component Interface

        public override void Init()
        {
        }

        public override void Reset()
        {
        }

        /// <summary>
        /// Fields must be read in exactly the order Serialize writes them. The version byte is not
        /// checked.
        /// </summary>
        public override void Deserialize(BinaryReader reader)
        {
            // Skip version
            reader.ReadByte();
            IsMax = reader.ReadBoolean();
            IsDirectional = reader.ReadBoolean();
            Range = reader.ReadSingle();
            var x = reader.ReadSingle();
            var y = reader.ReadSingle();
            Direction = new Vector2(x, y);
        }

        /// <summary>
        /// Layout is a version byte, IsMax and IsDirectional as booleans, Range, then Direction X
        /// and Y as singles.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion); // Version
            writer.Write(IsMax);
            writer.Write(IsDirectional);
            writer.Write(Range);
            writer.Write(Direction.X);
            writer.Write(Direction.Y);
        }

        /// <summary>
        /// Always reports a difference from the template, whatever the values.
        /// </summary>
        public override bool IsDifferent(Entity entity, Component template)
        {
            return true;
        }

        public override void ApplyFromTemplate(Component template)
        {
            // Cast with as, so a template of another type yields null and the next line throws
            // NullReferenceException.
            var castTemplate = template as WindSource;
            IsMax = castTemplate.IsMax;
            IsDirectional = castTemplate.IsDirectional;
            Range = castTemplate.Range;
            Direction = castTemplate.Direction;
        }

        #endregion
    }
}
