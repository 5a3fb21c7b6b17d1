/*
 * Runs per-entity scripts whose flags match a mask, and attaches script ids to entities on
 * request. Update only stores the frame time and the mask, and OnProcessEntities reads them, so
 * Update must come first each frame. An AddScript message gives the target a Scripts component if
 * it lacks one, then appends the template id carried in the message data.
 */
using System;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;

namespace LudumDareTest2.Systems
{
    class ScriptsSystem : EntitySystem
    {
        private IComponentMapper<Scripts> scriptsComponents;
        private ScriptFlags flagsMask;
        private GameTime gameTime;

        public void Update(GameTime gameTime, ScriptFlags flagsMask)
        {
            this.flagsMask = flagsMask;
            this.gameTime = gameTime;
        }

        protected override int OnHandleMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            int result = 0;
            // Any other message is left unhandled, and the method returns 0 in both cases.
            if(message == Message.AddScript)
            {
                var templateId = data.Int32;
                var scriptsComponent = scriptsComponents.GetComponentFor(target);
                if (scriptsComponent == null)
                {
                    bool created;
                    scriptsComponent = (Scripts)EntityManager.Main.AddComponentToEntity(target, (int)ComponentTypeId.Scripts, out created);
                }

                scriptsComponent.AddScriptId(templateId);

                data.Handled = true;
            }
            return result;
        }

        protected override void OnProcessEntities()
        {
            var em = EntityManager.Main;
            var sm = em.Scripts;
            for (int i = 0; i < partitionIndex; i++)
            {
                var liveId = slotToLiveId[i];
                var entity = em.GetEntityByLiveId(liveId);
                var scriptsComponent = scriptsComponents.GetComponentFor(entity);
                foreach (var scriptId in scriptsComponent.GetScriptIds())
                {
                    var entityScript = sm.GetScriptById(scriptId);
                    // A script runs if its flags share at least one set bit with the mask. Flags
                    // with bits 1 and 2 set run under a mask holding bit 2, but not under a mask
                    // holding only bit 4.
                    if ((entityScript.ScriptFlags & flagsMask) != 0)
                    {
                        entityScript.Update(entity, gameTime);
                    }
                }
            }
        }
    }
}
