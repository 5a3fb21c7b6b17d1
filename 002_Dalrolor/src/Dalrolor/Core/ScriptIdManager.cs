/*
 * Maps integer ids to entity scripts. Registering an id again replaces its script, and looking up
 * an id that was never registered throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Dalrolor.Core
{
    public class ScriptIdManager
    {
        Dictionary<int, IEntityScript> scripts = new Dictionary<int, IEntityScript>();

        public void RegisterScript(int id, IEntityScript script)
        {
            scripts[id] = script;
        }

        public IEntityScript GetScriptById(int id)
        {
            return scripts[id];
        }
    }
}
