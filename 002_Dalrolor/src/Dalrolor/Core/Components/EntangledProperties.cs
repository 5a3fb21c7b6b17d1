/*
 * Bit flags that combine freely: Position joins both axis bits, and All sets every defined flag.
 */
using System;

namespace Dalrolor.Core.Components
{
    [Flags]
    public enum EntangledProperties
    {
        None        = 0b_0000,

        XPosition   = 0b_0001,
        YPosition   = 0b_0010,
        Position    = 0b_0011,

        Orientation = 0b_0100,   

        All         = 0b_0111
    }
}
