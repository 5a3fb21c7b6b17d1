/*
 * Per-entity record of a grid entanglement: which properties are linked, the unique ids of the
 * position and orientation partners, and how the partner's angle or position is derived.
 * LevelLoader fills template instances, copies them into map entities through ApplyFromTemplate
 * and then writes the partner ids, which EntanglementSystem reads on each pass.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Dalrolor.Core.Components
{
    //assumes orientation/position is on the grid (x.5 y.5)
    [Flags]
    public enum EntangledProperties
    {
        None = 0,
        XPosition = 1 << 0,
        YPosition = 1 << 1,
        /// <summary>
        /// Position is both axis bits, value 3, so a test of &amp; Position != 0 matches either
        /// axis while == Position needs both; All is 7.
        /// </summary>
        Position = XPosition | YPosition,
        Orientation = 1 << 2,
        All = Position | Orientation
    }

    public partial class Entanglement : Component
    {
        private const byte CurrentVersion = 1;

        //flags
        private EntangledProperties entangledProperties;
        //id of partner
        private int uniqueIdOfPairPosition;
        /// <summary>
        /// -1 means no partner; the constructor, Init and Reset all set it.
        /// </summary>
        private int uniqueIdOfPairOrientation;

        //how many quarter turns the partner is rotated relative to this one
        private int rotationEntanglement;


        /// <summary>
        /// When set, the partner's coordinate on that axis is mirrored across the grid instead of
        /// copied.
        /// </summary>
        private bool positionVFlip;
        private bool positionHFlip;

        public Entanglement()
            : base(ComponentTypeIds.Entanglement)
        {
            this.UniqueIdOfPairPosition = -1;
            this.UniqueIdOfPairOrientation = -1;
        }

        public EntangledProperties EntangledProperties
        {
            get { return entangledProperties; }
            set { this.entangledProperties = value; }
        }

        public int UniqueIdOfPairPosition
        {
            get { return uniqueIdOfPairPosition; }
            set { uniqueIdOfPairPosition = value; }
        }

        public int UniqueIdOfPairOrientation
        {
            get { return uniqueIdOfPairOrientation; }
            set { uniqueIdOfPairOrientation = value; }
        }

        public int RotationEntanglement
        {
            get { return rotationEntanglement; }
            set { rotationEntanglement = value; }
        }

        public bool PositionVFlip
        {
            get { return positionVFlip; }
            set { positionVFlip = value; }
        }

        public bool PositionHFlip
        {
            get { return positionHFlip; }
            set { positionHFlip = value; }
        }

        public override void Init()
        {
            this.UniqueIdOfPairPosition = -1;
            this.UniqueIdOfPairOrientation = -1;

            this.EntangledProperties = EntangledProperties.None;
        }

        public override void Reset()
        {
            this.UniqueIdOfPairPosition = -1;
            this.UniqueIdOfPairOrientation = -1;

            this.EntangledProperties = EntangledProperties.None;
        }



        public override void Deserialize(BinaryReader reader)
        {
            byte version = reader.ReadByte();
            throw new NotImplementedException();
        }

        public override void Serialize(BinaryWriter writer)
        {
            //byte version
            writer.Write(CurrentVersion);

            throw new NotImplementedException();
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            throw new  NotImplementedException();
        }

        /// <summary>
        /// Copies only the link kinds, turn count and flip flags. Partner ids belong to each
        /// entity, so both sides are expected to still be -1, and the caller fills them in
        /// afterwards.
        /// </summary>
        public override void ApplyFromTemplate(Component template)
        {
            Entanglement entanglement = template as Entanglement;

            Debug.Assert(UniqueIdOfPairOrientation == -1);
            Debug.Assert(UniqueIdOfPairPosition == -1);

            Debug.Assert(entanglement.UniqueIdOfPairOrientation == -1);
            Debug.Assert(entanglement.UniqueIdOfPairPosition == -1);

            this.EntangledProperties = entanglement.EntangledProperties;
            this.RotationEntanglement = entanglement.RotationEntanglement;


            this.PositionVFlip = entanglement.PositionVFlip;
            this.PositionHFlip = entanglement.PositionHFlip;
        }
    }
}
