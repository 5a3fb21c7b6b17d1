/*
 * Gives each component kind a fixed small integer id and turns an id into one bit, so a set of
 * component kinds can be held in a single int mask.
 */
namespace Dalrolor.Core.Components
{
    public static class ComponentTypeIds
    {
        public const int Actor                  = 0;
        public const int Aspect                 = 1;
        public const int Inventory              = 2;
        public const int Placement              = 3;
        public const int WindSource             = 4;
        public const int Physics                = 5;
        public const int PointLightSource       = 6;
        public const int ParticleEmitter        = 7;
        public const int TransformChildren      = 8;
        public const int AttachmentPoint        = 9;
        public const int Input                  = 10;
        public const int ViewPoint              = 11;
        public const int Expiry      = 12;
        public const int Common                 = 13; 
        public const int Animation              = 14; 
        public const int Scripts               = 15;
        public const int LaserInteractive       = 16;
        public const int SoundLoop              = 17;
        public const int ConversationSource     = 18;
        public const int PropertyBag            = 19;
        public const int Entanglement           = 20;
        public const int Spawner                = 21;
        public const int MouseInput             = 22;

        public const int MaxComponentTypes = 32;    // Be sure to update this when changing # of Components.

        /// <summary>
        /// Bits 0 through 30 are set and the sign bit is clear, so an id must stay at 30 or below
        /// to fall inside this mask.
        /// </summary>
        public const int AllMask = 0x7fffffff;
        /// <summary>
        /// Shifts 1 left by the id, e.g. Physics (5) gives 0x20; C# uses only the low five bits of
        /// an int shift count, so an id of 32 would wrap to bit 0.
        /// </summary>
        public static int GetBit(int componentTypeId)
        {
            return 1 << componentTypeId;
        }
    }
}
