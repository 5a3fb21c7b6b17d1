/*
 * Laser effect kinds; Source is first, so it is the default value.
 */
namespace Dalrolor.Core.Components
{
    public enum LaserEffect
    {
        Source,
        Receptor,
        Deflector,
        Vanish,
        Filter       
    }
}
