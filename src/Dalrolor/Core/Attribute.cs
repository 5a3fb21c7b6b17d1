/*
 * Declares two empty marker attributes that carry no data and tag members only by being present.
 */
using System;

namespace Dalrolor.Core
{
    public class IgnoreInEditorAttribute : Attribute
    {
    }

    public class DontShowInEditorAttribute : Attribute
    {
    }

}
