using System;
using System.Collections.Generic;

namespace Dalrolor.Core
{
    /// <summary>
    /// Every template, found by its name or by the DalrolorId of its name.
    /// </summary>
    public static class EntityTemplateManager
    {
        private static Dictionary<string, EntityTemplate> templatesByName = new Dictionary<string, EntityTemplate>();
        private static Dictionary<int, EntityTemplate> templatesById = new Dictionary<int, EntityTemplate>();

        /// <summary>
        /// A template whose name is already taken replaces the old one only when replaceExisting
        /// is set; otherwise it throws.
        /// </summary>
        public static void AddTemplate(EntityTemplate template, bool replaceExisting)
        {
            if (!replaceExisting && templatesByName.ContainsKey(template.Name))
                throw new ArgumentException("A template named " + template.Name + " already exists.");

            templatesByName[template.Name] = template;
            templatesById[template.Name.DalrolorId()] = template;
        }

        public static EntityTemplate GetTemplateByName(string name)
        {
            return templatesByName[name];
        }

        public static EntityTemplate GetTemplateByDalrolorId(int id)
        {
            return templatesById[id];
        }
    }
}
