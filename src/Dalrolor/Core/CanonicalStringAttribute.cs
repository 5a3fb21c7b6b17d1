/*
 * Attribute holding a name, a string type and an optional resource manager name. The two-argument
 * constructor passes null for the resource manager name, and the properties can be set only
 * through the constructors.
 */
namespace Dalrolor.Core
{
    public class CanonicalStringAttribute : System.Attribute
    {
        public CanonicalStringAttribute(string name, CanonicalStringType stringType) : this(name, null, stringType) {}

        public CanonicalStringAttribute(string name, string resourceManagerName, CanonicalStringType stringType)
        {
            this.Name = name;
            this.StringType = stringType;
            this.ResourceManagerName = resourceManagerName;
        }

        public string Name
        {
            get;
            private set;
        }

        public string ResourceManagerName
        {
            get;
            private set;
        }

        public CanonicalStringType StringType
        {
            get;
            private set;
        }
    }
}
