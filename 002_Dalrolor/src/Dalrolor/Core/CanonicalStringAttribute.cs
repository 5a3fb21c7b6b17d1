/*
 * Attribute carrying a name, a CanonicalStringType and a resource manager name, all fixed by the
 * constructor. The two-argument constructor chains to the three-argument one with a null resource
 * manager name.
 */
using System;

namespace Dalrolor.Core
{
    public class CanonicalStringAttribute : Attribute
    {
        public CanonicalStringAttribute(string name, CanonicalStringType stringType)
            : this(name, null, stringType) { }

        public CanonicalStringAttribute(string name, string resourceManagerName, CanonicalStringType stringType)
        {
            this.Name = name;
            this.StringType = stringType;
            this.ResourceManagerName = resourceManagerName;
        }

        public string Name { get; private set; }
        public string ResourceManagerName { get; private set; }
        public CanonicalStringType StringType { get; private set; }
    }
}
