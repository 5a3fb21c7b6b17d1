/*
 * Lists the two bounding volume shapes, stored as one byte.
 */
namespace Dalrolor.Core.Components
{
    public enum BoundingVolumeType : byte
    {
        Circle,
Box,
	}
}
