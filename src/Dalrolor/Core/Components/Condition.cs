/*
 * Status conditions; None is first, so it is the default value zero.
 */
namespace Dalrolor.Core.Components
{
    public enum Condition
    {
        None,
        Poisoned,
        Paralyzed
    }
}
