using System;
using Dalrolor.Core.Components;

namespace Dalrolor.Core
{
    /// <summary>
    /// A named set of components that entities are built from. ComponentArray is indexed by
    /// component type id and holds null for the types the template lacks.
    /// </summary>
    public class EntityTemplate
    {
        public EntityTemplate(string name, Component[] components)
        {
            Name = name;
            ComponentArray = new Component[ComponentTypeIds.MaxComponentTypes];
            foreach (Component component in components)
            {
                ComponentArray[component.ComponentTypeId] = component;
            }
        }

        public string Name { get; private set; }

        public Component[] ComponentArray { get; private set; }

        /// <summary>
        /// A copy with its own components, so changing them leaves the other template as it was.
        /// </summary>
        public static EntityTemplate CreateFromOther(string newName, EntityTemplate other)
        {
            var components = new System.Collections.Generic.List<Component>();
            foreach (Component component in other.ComponentArray)
            {
                if (component != null)
                {
                    Component copy = (Component)Activator.CreateInstance(component.GetType());
                    copy.Init();
                    copy.ApplyFromTemplate(component);
                    components.Add(copy);
                }
            }
            return new EntityTemplate(newName, components.ToArray());
        }
    }
}
