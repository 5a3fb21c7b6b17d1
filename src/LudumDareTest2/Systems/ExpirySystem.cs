using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Dalrolor.Core;
using Dalrolor.Core.Components;

namespace LudumDareTest2.Systems
{
    /// <summary>
    /// Removes entities whose Expiry time has passed, whether on being added or later. Time is
    /// counted in ticks of 1/16 s.
    /// </summary>
    class ExpirySystem : EntitySystem
    {
        const float TimeStep = 1.0f / Expiry.TimeStep;
        IComponentMapper<Expiry> expiryComponents;

        float elapsedSoFar = 0;
        // Actually in 16ths of a second
        uint totalAbsoluteTime = 0;

        List<int> removeEntityWorker = new List<int>();

        public ExpirySystem()
            : base(new int[] { ComponentTypeIds.Expiry }, new Message[] { Message.SetSecondsForExpiry })
        {
            expiryComponents = EntityManager.Main.GetComponentManager<Expiry>(ComponentTypeIds.Expiry);
        }

        public void Update(GameTime gameTime)
        {
            elapsedSoFar += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // One tick is added for each whole TimeStep passed. The rest stays in elapsedSoFar.
            while (elapsedSoFar > TimeStep)
            {
                elapsedSoFar -= TimeStep;
                totalAbsoluteTime++;
            }
        }

        protected override int OnHandleMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            switch (message)
            {
                case Message.SetSecondsForExpiry:
                    {
                        var expiry = expiryComponents.GetComponentFor(target);
                        var seconds = data.Int32;
                        // The sum is done in long so a negative second count subtracts, down to
                        // tick 0. For example, tick 100 plus 3 seconds gives 148.
                        expiry.ExpireAbsoluteTime = (uint)Math.Max(0L, (long)totalAbsoluteTime + Expiry.TimeStep * seconds);
                        data.Handled = true;
                    }
                    break;
            }
            return 0;
        }

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            var expiry = expiryComponents.GetComponentFor(entity);
            // An expiry equal to the current tick already counts as passed. Such entities are only
            // queued here.
            if (expiry.ExpireAbsoluteTime <= totalAbsoluteTime)
            {
                removeEntityWorker.Add(entity.LiveId);
            }
        }

        protected override void OnProcessEntities()
        {
            for (int i = 0; i < partitionIndex; i++)
            {
                var entity = EntityManager.Main.GetEntityByLiveId(slotToLiveId[i]);
                if (expiryComponents.GetComponentFor(entity).ExpireAbsoluteTime <= totalAbsoluteTime)
                {
                    removeEntityWorker.Add(slotToLiveId[i]);
                }
            }
            // All queued entities are freed in one deep batch. The list is then emptied so no id
            // is freed twice.
            EntityManager.Main.Free(removeEntityWorker, EntityFreeOptions.Deep);
            removeEntityWorker.Clear();
        }
    }
}
