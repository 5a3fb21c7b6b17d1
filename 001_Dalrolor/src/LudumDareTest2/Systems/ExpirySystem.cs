using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Dalrolor.Core;
using Dalrolor.Core.Components;
using Dalrolor.World;

namespace LudumDareTest2.Systems
{
    internal class ExpirySystem : EntitySystem
    {
        /// <summary>
        /// A tick is 1/16 of a second, so 16 ticks make one second. totalAbsoluteTime counts ticks.
        /// </summary>
        private const float TimeStep = 0.0625f;

        IComponentMapper<Expiry> expiryComponents;

        float elapsedSoFar;
        uint totalAbsoluteTime;
        List<int> removeEntityWorker = new List<int>();

        public void Update(GameTime gameTime)
        {
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            this.elapsedSoFar += delta;

            // One tick is added for each whole tick the frame took; the rest stays in
            // elapsedSoFar for later updates.
            while (this.elapsedSoFar > TimeStep)
            {
                this.elapsedSoFar -= TimeStep;
                ++this.totalAbsoluteTime;
            }
        }

        protected override int OnHandleMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            switch (message)
            {
                case Message.SetSecondsForExpiry:
                    Expiry expiry = this.expiryComponents.GetComponentFor(target);

                    int secondsToSet = data.Int32;

                    // Converts seconds to ticks: 5 seconds set at tick 100 expires at tick 180. A
                    // negative count stops at tick 0.
                    expiry.ExpireAbsoluteTime = (uint)System.Math.Max(0L, this.totalAbsoluteTime + (16 * secondsToSet));

                    data.Handled = true;
                    break;
            }

            return 0;
        }

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            Expiry expiry = this.expiryComponents.GetComponentFor(entity);

            // An entity added with its expiry tick already reached is queued and removed on the
            // next processing pass.
            if (expiry.ExpireAbsoluteTime <= this.totalAbsoluteTime)
            {
                this.removeEntityWorker.Add(entity.LiveId);
            }
        }

        protected override void OnProcessEntities()
        {
            // Entities whose expiry tick has been reached since they were added are queued too.
            for (int i = 0; i < this.partitionIndex; i++)
            {
                Entity entity = EntityManager.Main.GetEntityByLiveId(this.slotToLiveId[i]);
                if (this.expiryComponents.GetComponentFor(entity).ExpireAbsoluteTime <= this.totalAbsoluteTime)
                {
                    this.removeEntityWorker.Add(this.slotToLiveId[i]);
                }
            }
            // The queue is emptied after freeing so no entity is freed twice.
            EntityManager.Main.Free(this.removeEntityWorker, EntityFreeOptions.Deep);
            this.removeEntityWorker.Clear();
        }
    }
}
