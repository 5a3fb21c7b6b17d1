/*
 * Numbers each component kind from 0 to 22 so that a set of kinds fits in one int bit mask, and
 * GetBit turns an id into its single bit.
 */
namespace Dalrolor.Core.Components
{
    public static class ComponentTypeIds
    {
        public const int Actor = 0;
        public const int Aspect = 1;
        public const int Inventory = 2;
        public const int Placement = 3;
        public const int WindSource = 4;
        public const int Physics = 5;
        public const int PointLightSource = 6;
        public const int ParticleEmitter = 7;
        public const int TransformChildren = 8;
        public const int AttachmentPoint = 9;
        public const int Input = 10;
        public const int ViewPoint = 11;
        public const int Expiry = 12;
        public const int Common = 13;
        public const int Animation = 14;
        public const int Scripts = 15;
        public const int LaserInteractive = 16;
        public const int SoundLoop = 17;
        public const int ConversationSource = 18;
        public const int PropertyBag = 19;
        public const int Entanglement = 20;
        public const int Spawner = 21;
        public const int MouseInput = 22;

        /// <summary>
        /// Upper bound on ids, matching the 32 bits of an int mask.
        /// </summary>
        public const int MaxComponentTypes = 32;

        /// <summary>
        /// Bits 0 to 30 set, so it covers every id listed here.
        /// </summary>
        public const int AllMask = int.MaxValue;


        /// <summary>
        /// Returns a mask for a componentType
        /// </summary>
        /// <param name="componentTypeId">Component must be from ComponentTypeIds</param>
        /// <returns>The component's mask</returns>
        public static int GetBit(int componentTypeId)
        {
            // Shifts 1 left by the id, so Physics (5) gives 32 and MouseInput (22) gives 4194304;
            // several of these can be OR-ed into one mask.
            return 1 << componentTypeId;
        }

    }
}
