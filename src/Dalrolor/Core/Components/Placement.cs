using System;
using System.IO;

using Microsoft.Xna.Framework;
using Dalrolor.World;

namespace Dalrolor.Core.Components
{
    /// <summary>
    /// Component holding an entity's position, orientation angle in degrees, visibility and several
    /// flags. Setters that change a value set every bit of DirtyFlags. Consumers then test or clear
    /// individual bits, so separate readers can each consume a change. The orientation setter
    /// normalizes the angle and caches cos and sin, which the rotation matrix and facing direction
    /// use. Serialization writes Y only when Is3D is set, and loading zeroes Y otherwise.
    /// </summary>
    public class Placement : Component
    {
        private const byte CurrentVersion = 1;
        private const float epsilon = 0.00001f;

        private bool isDirty;
        /// <summary>
        /// Setting true turns on all 32 flag bits, and setting false clears them all.
        /// </summary>
        private bool IsDirty
        {
            get
            {
                return isDirty;
            }

            set
            {
                isDirty = value;
                if (isDirty)
                    DirtyFlags = 0xffffffff;
                else
                    DirtyFlags = 0;
            }
        }
        /// <summary>
        /// Each bit is cleared on its own by ClearDirtyBit or IsDirtyBitAndClear.
        /// </summary>
        public uint DirtyFlags { get; private set; }
        public void ResetDirty()
        {
            IsDirty = false;
        }
        public void ForceDirty()
        {
            IsDirty = true;
        }
        public void ClearDirtyBit(uint bit)
        {
            DirtyFlags &= ~bit;
        }
        public bool IsDirtyBit(uint bit)
        {
            // Every bit in the mask must be set. Example: mask 0b0101 with flags 0b0100 returns
            // false.
            return (DirtyFlags & bit) == bit;
        }
        public bool IsDirtyBitAndClear(uint bit)
        {
            // Clears the bits only when the whole mask was set.
            bool ret = (DirtyFlags & bit) == bit;
            if (ret)
                DirtyFlags &= ~bit;
            return ret;
        }

        /// <summary>
        /// Read only inside the Position setter, so turning it on does not change a position that
        /// is already stored.
        /// </summary>
        public bool WholeNumbersOnly { get; set; }

        public Placement()
            : base(ComponentTypeIds.Placement)
        {
            // The setter skips work when the value is unchanged. Seeding a nonzero value forces
            // the assignment of 0 to compute cos and sin.
            orientationAngle = 1;   // Need any default to initialize cos and sin to (0, 1).
            OrientationAngle = 0;
            Visible = true;
        }

        private bool visible;
        public bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                // Only a real change marks the component dirty.
                if (visible != value)
                {
                    visible = value;
                    IsDirty = true;
                }
            }
        }

        private Vector3 position;
        public Vector3 Position
        {
            get
            {
                return position;
            }

            set
            {
                // The check runs before truncation, so assigning (2.5, 0, 0) over (2, 0, 0) still
                // sets dirty even though the stored value stays the same.
                if (position != value)
                {
                    position = value;
                    if (WholeNumbersOnly)
                    {
                        // The int cast truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
                        position.X = (int)position.X;
                        position.Y = (int)position.Y;
                        position.Z = (int)position.Z;
                    }
                    IsDirty = true;
                }
            }
        }

        public bool Is3D { get; set; }

        public bool IsDynamic { get; set; }

        private float orientationAngle;
        public float OrientationAngle
        {
            get
            {
                return orientationAngle;
            }

            set
            {
                // The comparison is against the normalized stored angle, so assigning 360 over 0
                // recomputes and sets dirty.
                if (orientationAngle != value)
                {
                    orientationAngle = value;
                    // Examples: -90 becomes 270 and 450 becomes 90. Only one 360 is added, and %
                    // keeps the sign, so -450 becomes -90.
                    if (orientationAngle < 0)
                        orientationAngle += 360;
                    orientationAngle = orientationAngle % 360;
                    float angleInRadians = MathHelper.ToRadians(orientationAngle);
                    cos = (float)Math.Cos(angleInRadians);
                    sin = (float)Math.Sin(angleInRadians);

                    IsDirty = true;
                }
            }
        }

        public int IntegerOrientation
        {
            get
            {
                // Examples: 44 gives 0, exactly 45 gives 1, 180 gives 2, and exactly 315 gives 3.
                if (orientationAngle < 45 || orientationAngle > 315)
                    return 0;
                else if (orientationAngle < 135)
                    return 1;
                else if (orientationAngle < 225)
                    return 2;
                return 3;
            }
            set
            {
                // A negative value such as -1 gives -1 % 4 = -1 and falls through to the default
                // case.
                switch(value % 4)
                {
                    case 0:
                        OrientationAngle = 0;
                        break;
                    case 1:
                        OrientationAngle = 90;
                        break;
                    case 2:
                        OrientationAngle = 180;
                        break;
                    case 3:
                    OrientationAngle = 270;
                        break;
                    default:
                        throw new ArgumentException();
                }
            }
        }
        public Point GetOrientationPoint()
        {
            // Maps 0 to (1,0), 1 to (0,1), 2 to (-1,0) and 3 to (0,-1).
            switch(IntegerOrientation)
            {
                case 0:
                    return new Point(1, 0);
                case 3:
                    return new Point(0, -1);
                case 2:
                    return new Point(-1, 0);
                case 1:
                    return new Point(0, 1);
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Kept in sync by the OrientationAngle setter only.
        /// </summary>
        private float cos;
        private float sin;

        /// <summary>
        /// Not serialized. Init resets it to zero.
        /// </summary>
        [IgnoreInEditor]
        public Vector2 CachedVelocity { get; set; }

        public override void Init()
        {
            CachedVelocity = Vector2.Zero;
        }

        public override void Reset()
        {
        }

        public override void Deserialize(BinaryReader reader)
        {
            reader.ReadByte();  // current version of Placement

            // Assigning through the setters applies WholeNumbersOnly truncation and angle
            // normalization to the loaded values.
            Visible = reader.ReadBoolean();
            IsDynamic = reader.ReadBoolean();
            Is3D = reader.ReadBoolean();

            Vector3 pos = Vector3.Zero;
            pos.X = reader.ReadSingle();
            if (Is3D)
                pos.Y = reader.ReadSingle();
            else
                pos.Y = 0;
            pos.Z = reader.ReadSingle();
            Position = pos;

            OrientationAngle = reader.ReadSingle();
            // Forces dirty even when every loaded value matched what was already stored.
            IsDirty = true;
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);

            // Order must match Deserialize: version, visible, dynamic, 3D, then X, Y only when 3D,
            // Z, and the angle.
            writer.Write(visible);
            writer.Write(IsDynamic);
            writer.Write(Is3D);
            writer.Write(Position.X);
            if (Is3D)
                writer.Write(Position.Y);
            writer.Write(Position.Z);
            writer.Write(OrientationAngle);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // Ignores the template. It is true for top-level group ids and for -1.
            return !Universe.HasEntityOwner(entity.OwnerUniqueId);
        }

        public override void ApplyFromTemplate(Component template)
        {
            // The template must be a Placement. Position is assigned before WholeNumbersOnly is
            // copied, so the current setting decides truncation.
            Placement temp = template as Placement;
            Position = temp.Position;
            OrientationAngle = temp.OrientationAngle;
            IsDynamic = temp.IsDynamic;
            Is3D = temp.Is3D;
            Visible = temp.Visible;
            WholeNumbersOnly = temp.WholeNumbersOnly;
            ForceDirty();
        }

        public void GetYRotationMatrix(out Matrix matrix)
        {
            // Rotation about the Y axis from the cached cos and sin. An angle of 0 gives the
            // identity.
            matrix = new Matrix(cos, 0, -sin, 0,
                                0,   1,    0, 0,
                                sin, 0,  cos, 0,
                                0,   0,    0, 1);
        }

        public void GetFacingDirection(out Vector2 direction)
        {
            // Example: an angle of 0 gives (0, 1), and an angle of 90 gives (1, 0).
            direction = new Vector2(sin, cos);
        }

        public void Get2DPosition(out Vector2 position)
        {
            // Drops Y, treating X and Z as the ground plane.
            position = new Vector2(this.position.X, this.position.Z);
        }

        public void GetPosition(out Vector3 position)
        {
            position = this.position;
        }

        public void GetWorldMatrix(out Matrix result)
        {
            GetYRotationMatrix(out result);
            Vector3 pos = position;
            // Result is the rotation with the position as its translation.
            result.Translation = pos;
        }
    }
}
