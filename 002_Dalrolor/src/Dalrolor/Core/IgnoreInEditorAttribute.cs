/*
 * Attribute with no data or behavior; only its presence can be checked.
 */
using System;

namespace Dalrolor.Core
{
    public class IgnoreInEditorAttribute : Attribute
    {
        public IgnoreInEditorAttribute()
        {
        }
    }
}
