/*
 * Describes how one grid entity acts on laser beams: its LaserEffect role, its Color, a
 * quarter-turn offset for its side direction, and contact flags for each colour channel.
 * GetOrientationPoint turns an orientation plus that offset into a unit grid step. MadeContact
 * compares the contact flags that beams set against the entity's Color.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Dalrolor.Core.Components
{
    public class LaserInteractive : Component
    {
        const byte CurrentVersion = 1;
        public LaserInteractive() : base(ComponentTypeIds.LaserInteractive)
        {
        }

        /// <summary>
        /// New instances act as beam sources until set otherwise.
        /// </summary>
        private LaserEffect laserEffect = LaserEffect.Source;
        public LaserEffect LaserEffect
        {
            get
            {
                return laserEffect;
            }
            set
            {
                laserEffect = value;
            }
        }

        /// <summary>
        /// The number of quarter turns added to the owner's orientation to get the side direction
        /// returned by GetOrientationPoint.
        /// </summary>
        private int integerOrientationOffset = 0;
        public int IntegerOrientationOffset
        {
            get
            {
                return integerOrientationOffset;
            }
            set
            {
                integerOrientationOffset = value;
            }
        }

        /// <summary>
        /// Set when a beam with a full red channel reaches the receptor head-on. ResetMadeContact
        /// clears all three flags.
        /// </summary>
        private bool madeContactR;
        public bool MadeContactR
        {
            get
            {
                return madeContactR;
            }
            set
            {
                madeContactR = value;
            }
        }

        private bool madeContactG;
        public bool MadeContactG
        {
            get
            {
                return madeContactG;
            }
            set
            {
                madeContactG = value;
            }
        }

        private bool madeContactB;
        public bool MadeContactB
        {
            get
            {
                return madeContactB;
            }
            set
            {
                madeContactB = value;
            }
        }

        /// <summary>
        /// True only when the flags, read as 0 or 255 per channel with full alpha, equal Color
        /// exactly. For Color (255,0,255,255), red and blue contact are needed and green must be
        /// absent, so a white beam that also sets green makes it false.
        /// </summary>
        public bool MadeContact
        {
            get
            {
                Color color = new Color(
                    MadeContactR ? 255 : 0,
                    MadeContactG ? 255 : 0,
                    MadeContactB ? 255 : 0);
                return color == Color;
            }
        }

        public void ResetMadeContact()
        {
            MadeContactR = false;
            MadeContactB = false;
            MadeContactG = false;
        }

        private Color color;
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        /// <summary>
        /// Index 0 gives +X, 1 gives +Y, 2 gives -X and 3 gives -Y. Main orientation 3 with offset
        /// 2 sums to 5 and wraps to 1, giving (0,1); a sum of -1 becomes 3. A sum below -4 stays
        /// negative after the single +4, because C# % keeps the sign, so no branch matches and the
        /// method throws.
        /// </summary>
        public Point GetOrientationPoint(int mainIntegerOrientation)
        {
            int orientIndex = mainIntegerOrientation + IntegerOrientationOffset;
            if (orientIndex < 0)
            {
                orientIndex += 4;
            }
            orientIndex %= 4;
            if (orientIndex == 0)
            {
                return new Point(1, 0);
            }
            else if (orientIndex == 3)
            {
                return new Point(0, -1);
            }
            else if (orientIndex == 2)
            {
                return new Point(-1, 0);
            }
            else if (orientIndex == 1)
            {
                return new Point(0, 1);
            }
            else
                throw new ArgumentOutOfRangeException("mainIntegerOrientation");
        }

        public override void Init()
        {
        }

        public override void Reset()
        {
        }

        public override void Deserialize(System.IO.BinaryReader reader)
        {
            byte version = reader.ReadByte();

            throw new NotSupportedException();
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            throw new NotSupportedException();
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            return true;
        }

        /// <summary>
        /// Copies every field, including the contact flags. The template must be a
        /// LaserInteractive, since the cast is not checked.
        /// </summary>
        public override void ApplyFromTemplate(Component template)
        {
            LaserInteractive typedTemplate = template as LaserInteractive;
            this.LaserEffect = typedTemplate.LaserEffect;
            this.IntegerOrientationOffset = typedTemplate.IntegerOrientationOffset;
            this.Color = typedTemplate.Color;
            this.MadeContactR = typedTemplate.MadeContactR;
            this.MadeContactG = typedTemplate.MadeContactG;
            this.MadeContactB = typedTemplate.MadeContactB;
        }
    }
}
