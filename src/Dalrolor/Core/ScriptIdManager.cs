/*
 * A registry from integer id to entity script. Registering an id again replaces its script, and
 * looking up an unregistered id throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Dalrolor.Core
{
    public class ScriptIdManager
    {
        Dictionary<int, IEntityScript> scripts = new Dictionary<int, IEntityScript>();

        public void RegisterScript(int id, IEntityScript script)
        {
            this.scripts[id] = script;
        }

        public IEntityScript GetScriptById(int id)
        {
            return this.scripts[id];
        }
    }
}
