/*
 * Holds the laser data for one grid piece: its effect kind, its color, an orientation offset and
 * one contact flag per color channel. GetOrientationPoint turns a base orientation plus the offset
 * into a unit grid step. MadeContact compares the contact flags with the piece's color.
 * ApplyFromTemplate copies every property from another instance.
 */
using System;
using Dalrolor;
using Dalrolor.Core;
using System.IO;
using Microsoft.Xna.Framework;

namespace Dalrolor.Core.Components
{
    public enum LaserEffect
    {
        None,
        Deflector,
        Filter,
        Vanish,
        Generator,
        Receptor
    }

	public class LaserInteractive : Component
	{
        const byte CurrentVersion = 1;

		/// <summary>
		/// Registers as component type id 16, the id the laser system uses to fetch this component.
		/// </summary>
		public LaserInteractive()
            : base(16)
		{
		}

        public LaserEffect LaserEffect { get; set; }

        public int IntegerOrientationOffset { get; set; }

        public bool MadeContactR { get; set; }

        public bool MadeContactG { get; set; }

        public bool MadeContactB { get; set; }

        /// <summary>
        /// True only when the flags, read as full or empty channels with alpha 255, equal Color
        /// exactly. A (255,0,0) piece with only MadeContactR set passes, but one that also has
        /// MadeContactG set does not.
        /// </summary>
        public bool MadeContact
        {
            get
            {
                Color testColor = new Color(MadeContactR ? 255 : 0,
                    MadeContactG ? 255 : 0,
                    MadeContactB ? 255 : 0);

                return testColor == this.Color;
            }
        }

        public void ResetMadeContact()
        {
            this.MadeContactR = false;
            this.MadeContactB = false;
            this.MadeContactG = false;
        }

        public Color Color { get; set; }

        /// <summary>
        /// Sums the two orientations and wraps them into 0..3, mapping 0, 1, 2, 3 to (1,0), (0,1),
        /// (-1,0), (0,-1). 3 plus offset 2 gives 5, which wraps to 1 and returns (0,1). Only one 4
        /// is added to a negative sum, so -5 becomes -1, stays negative after %, and throws.
        /// </summary>
        public Point GetOrientationPoint(int mainIntegerOrientation)
        {
            int index = mainIntegerOrientation + IntegerOrientationOffset;

            if (index < 0)
                index += 4;
            index %= 4;

            if (index == 0)
            {
                return new Point(1, 0);
            }
            else if (index == 3)
            {
                return new Point(0, -1);
            }
            else if (index == 2)
            {
                return new Point(-1, 0);
            }
            else if (index == 1)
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

		public override void Deserialize(BinaryReader reader)
		{
            byte version = reader.ReadByte();
            throw new NotSupportedException();
		}

		public override void Serialize(BinaryWriter writer)
		{
            writer.Write(CurrentVersion);
            throw new NotSupportedException();
		}

		public override bool IsDifferent(Entity entity, Component template)
		{
			return true;
		}

		public override void ApplyFromTemplate(Component template)
		{
			LaserInteractive t = template as LaserInteractive;
            this.LaserEffect = t.LaserEffect;
            this.IntegerOrientationOffset = t.IntegerOrientationOffset;
            this.Color = t.Color;
            this.MadeContactR = t.MadeContactR;
            this.MadeContactG = t.MadeContactG;
            this.MadeContactB = t.MadeContactB;
		}
	}
}
