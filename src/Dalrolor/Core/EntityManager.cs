using System;
using System.Collections.Generic;
using System.IO;
using Dalrolor.Core.Components;
using Dalrolor.World;

namespace Dalrolor.Core
{
    /// <summary>
    /// Owns every live entity and one component manager per component type. The last one built
    /// becomes Main. Live ids stay below MaxEntities and are handed out again once freed; unique
    /// ids name an entity for good and travel into save games.
    /// </summary>
    public class EntityManager
    {
        public const int MaxEntities = 4096;

        public static EntityManager Main;

        private readonly ComponentManagerBase[] componentManagers = new ComponentManagerBase[ComponentTypeIds.MaxComponentTypes];
        private readonly Entity[] liveEntities = new Entity[MaxEntities];
        private readonly Stack<short> freeLiveIds = new Stack<short>();
        private readonly Dictionary<int, Entity> uniqueIdToEntity = new Dictionary<int, Entity>();

        public EntityManager()
        {
            Main = this;
            Scripts = new ScriptIdManager();
            UndeliveredMessageQueue = new UndeliveredMessageQueue();
            for (int i = MaxEntities - 1; i >= 0; i--)
            {
                freeLiveIds.Push((short)i);
            }

            componentManagers[ComponentTypeIds.Actor] = new ComponentManager<Actor>(ComponentTypeIds.Actor);
            componentManagers[ComponentTypeIds.Aspect] = new ComponentManager<Aspect>(ComponentTypeIds.Aspect);
            componentManagers[ComponentTypeIds.Inventory] = new ComponentManager<Inventory>(ComponentTypeIds.Inventory);
            componentManagers[ComponentTypeIds.Placement] = new ComponentManager<Placement>(ComponentTypeIds.Placement);
            componentManagers[ComponentTypeIds.WindSource] = new ComponentManager<WindSource>(ComponentTypeIds.WindSource);
            componentManagers[ComponentTypeIds.Physics] = new ComponentManager<Physics>(ComponentTypeIds.Physics);
            componentManagers[ComponentTypeIds.PointLightSource] = new ComponentManager<PointLightSource>(ComponentTypeIds.PointLightSource);
            componentManagers[ComponentTypeIds.TransformChildren] = new ComponentManager<TransformChildren>(ComponentTypeIds.TransformChildren);
            componentManagers[ComponentTypeIds.AttachmentPoint] = new ComponentManager<AttachmentPoint>(ComponentTypeIds.AttachmentPoint);
            componentManagers[ComponentTypeIds.Input] = new ComponentManager<Input>(ComponentTypeIds.Input);
            componentManagers[ComponentTypeIds.ViewPoint] = new ComponentManager<ViewPoint>(ComponentTypeIds.ViewPoint);
            componentManagers[ComponentTypeIds.Expiry] = new ComponentManager<Expiry>(ComponentTypeIds.Expiry);
            componentManagers[ComponentTypeIds.Common] = new ComponentManager<Common>(ComponentTypeIds.Common);
            componentManagers[ComponentTypeIds.Animation] = new ComponentManager<Animation>(ComponentTypeIds.Animation);
            componentManagers[ComponentTypeIds.Scripts] = new ComponentManager<Scripts>(ComponentTypeIds.Scripts);
            componentManagers[ComponentTypeIds.LaserInteractive] = new ComponentManager<LaserInteractive>(ComponentTypeIds.LaserInteractive);
            componentManagers[ComponentTypeIds.SoundLoop] = new ComponentManager<SoundLoop>(ComponentTypeIds.SoundLoop);
            componentManagers[ComponentTypeIds.ConversationSource] = new ComponentManager<ConversationSource>(ComponentTypeIds.ConversationSource);
            componentManagers[ComponentTypeIds.PropertyBag] = new ComponentManager<PropertyBag>(ComponentTypeIds.PropertyBag);
            componentManagers[ComponentTypeIds.Entanglement] = new ComponentManager<Entanglement>(ComponentTypeIds.Entanglement);
            componentManagers[ComponentTypeIds.Spawner] = new ComponentManager<Spawner>(ComponentTypeIds.Spawner);
            componentManagers[ComponentTypeIds.MouseInput] = new ComponentManager<MouseInput>(ComponentTypeIds.MouseInput);
        }

        public ScriptIdManager Scripts { get; private set; }

        internal UndeliveredMessageQueue UndeliveredMessageQueue { get; private set; }

        public IComponentMapper<T> GetComponentManager<T>(int componentTypeId)
        {
            return componentManagers[componentTypeId] as IComponentMapper<T>;
        }

        public Entity GetEntityByLiveId(int liveId)
        {
            return liveEntities[liveId];
        }

        /// <summary>
        /// Null when no live entity has that unique id.
        /// </summary>
        public Entity GetEntityByUniqueId(int uniqueId)
        {
            Entity entity;
            uniqueIdToEntity.TryGetValue(uniqueId, out entity);
            return entity;
        }

        public Component GetComponent(Entity entity, int componentTypeId)
        {
            int lookupId = entity.GetComponentLookupId(componentTypeId);
            return lookupId < 0 ? null : componentManagers[componentTypeId].GetComponentAt(lookupId);
        }

        /// <summary>
        /// Builds an entity from the template, with a new unique id from the Universe, and hands it
        /// to every system whose component types it has.
        /// </summary>
        public Entity AllocateForGeneratedContent(EntityTemplate template, int ownerUniqueId)
        {
            Entity entity = Allocate(template, Universe.Main.GetNextUniqueIdForGeneratedContent(), ownerUniqueId);
            UpdateSystems(entity, true);
            return entity;
        }

        private Entity Allocate(EntityTemplate template, int uniqueId, int ownerUniqueId)
        {
            if (freeLiveIds.Count == 0)
                throw new InvalidOperationException("No free live id: " + MaxEntities + " entities are alive.");
            if (uniqueIdToEntity.ContainsKey(uniqueId))
                throw new InvalidOperationException("An entity with unique id " + uniqueId + " is already alive.");

            Entity entity = new Entity(this, freeLiveIds.Pop());
            entity.UniqueId = uniqueId;
            entity.OwnerUniqueId = ownerUniqueId;
            entity.Template = template;
            liveEntities[entity.LiveId] = entity;
            uniqueIdToEntity[uniqueId] = entity;

            foreach (Component templateComponent in template.ComponentArray)
            {
                if (templateComponent != null)
                {
                    AttachComponent(entity, templateComponent.ComponentTypeId).ApplyFromTemplate(templateComponent);
                }
            }
            return entity;
        }

        private Component AttachComponent(Entity entity, int componentTypeId)
        {
            Component component = componentManagers[componentTypeId].AllocateComponentForEntity(entity);
            entity.SetComponentLookupId(componentTypeId, component.ComponentLookupId);
            entity.ComponentMask |= ComponentTypeIds.GetBit(componentTypeId);
            return component;
        }

        private void DetachComponent(Entity entity, int componentTypeId)
        {
            componentManagers[componentTypeId].FreeAtComponentLookupId(entity.GetComponentLookupId(componentTypeId));
            entity.SetComponentLookupId(componentTypeId, -1);
            entity.ComponentMask &= ~ComponentTypeIds.GetBit(componentTypeId);
        }

        private void UpdateSystems(Entity entity, bool isAlive)
        {
            if (SystemManager.Main == null)
                return;
            foreach (EntitySystem system in SystemManager.Main.Systems)
            {
                system.UpdateEntity(entity, isAlive);
            }
        }

        /// <summary>
        /// Returns the entity's component of that type, adding a new one when it has none; created
        /// tells which.
        /// </summary>
        public Component AddComponentToEntity(Entity entity, int componentTypeId, out bool created)
        {
            Component component = GetComponent(entity, componentTypeId);
            created = component == null;
            if (created)
            {
                component = AttachComponent(entity, componentTypeId);
                UpdateSystems(entity, true);
            }
            return component;
        }

        /// <summary>
        /// The systems that lose the entity see it, component included, before it goes.
        /// </summary>
        public void RemoveComponentFromEntity(Entity entity, int componentTypeId)
        {
            if (GetComponent(entity, componentTypeId) == null)
                return;
            entity.ComponentMask &= ~ComponentTypeIds.GetBit(componentTypeId);
            UpdateSystems(entity, true);
            DetachComponent(entity, componentTypeId);
        }

        /// <summary>
        /// Adds the live ids of the entities the owner owns; Deep adds what those own too, and so
        /// on down.
        /// </summary>
        public void EnumerateEntitiesOwnedBy(int ownerUniqueId, List<int> liveIds, EntityEnumeration enumeration)
        {
            int first = liveIds.Count;
            for (int i = 0; i < MaxEntities; i++)
            {
                if (liveEntities[i] != null && liveEntities[i].OwnerUniqueId == ownerUniqueId)
                    liveIds.Add(i);
            }
            if (enumeration == EntityEnumeration.Deep)
            {
                int last = liveIds.Count;
                for (int i = first; i < last; i++)
                {
                    EnumerateEntitiesOwnedBy(liveEntities[liveIds[i]].UniqueId, liveIds, EntityEnumeration.Deep);
                }
            }
        }

        /// <summary>
        /// Frees the entities; Deep frees what they own as well. An id already freed is skipped.
        /// </summary>
        public void Free(List<int> liveIds, EntityFreeOptions options)
        {
            var toFree = new List<int>(liveIds);
            if (options == EntityFreeOptions.Deep)
            {
                foreach (int liveId in liveIds)
                {
                    if (liveEntities[liveId] != null)
                        EnumerateEntitiesOwnedBy(liveEntities[liveId].UniqueId, toFree, EntityEnumeration.Deep);
                }
            }
            foreach (int liveId in toFree)
            {
                Entity entity = liveEntities[liveId];
                if (entity == null)
                    continue;

                UpdateSystems(entity, false);
                for (int typeId = 0; typeId < ComponentTypeIds.MaxComponentTypes; typeId++)
                {
                    if (entity.GetComponentLookupId(typeId) >= 0)
                        DetachComponent(entity, typeId);
                }
                liveEntities[liveId] = null;
                uniqueIdToEntity.Remove(entity.UniqueId);
                freeLiveIds.Push(entity.LiveId);
            }
        }

        /// <summary>
        /// Delivers to the live entity with that unique id; for one not alive, the message waits in
        /// UndeliveredMessageQueue, which takes only what it can persist.
        /// </summary>
        public int SendMessage(int uniqueId, Message message, ref MessageData data, object sender)
        {
            Entity target = GetEntityByUniqueId(uniqueId);
            if (target == null)
            {
                UndeliveredMessageQueue.Add(uniqueId, message, ref data, sender);
                return 0;
            }
            return SystemManager.Main.SendMessage(target, message, ref data, sender);
        }

        /// <summary>
        /// The entity's unique id becomes the DalrolorId of its new name; what it owned follows.
        /// </summary>
        public void ReassignEntityNameAndId(Entity entity, string name)
        {
            int newUniqueId = name.DalrolorId();
            if (newUniqueId == entity.UniqueId)
                return;
            if (uniqueIdToEntity.ContainsKey(newUniqueId))
                throw new InvalidOperationException("An entity named " + name + " is already alive.");

            foreach (Entity owned in liveEntities)
            {
                if (owned != null && owned.OwnerUniqueId == entity.UniqueId)
                    owned.OwnerUniqueId = newUniqueId;
            }
            uniqueIdToEntity.Remove(entity.UniqueId);
            entity.UniqueId = newUniqueId;
            uniqueIdToEntity[newUniqueId] = entity;
        }

        /// <summary>
        /// Record: template name id, unique id, owner unique id, a mask of the components written
        /// (those the template lacks or that IsDifferent says differ from it) and each of them in
        /// type order; then an Int16 count of owned entities and their records. Only Deep writes
        /// the owned ones (those not in liveIds) and adds their live ids to bonusLiveIds.
        /// </summary>
        public void SerializeEntity(BinaryWriter writer, Entity entity, List<int> liveIds, EntityEnumeration enumeration, List<int> bonusLiveIds)
        {
            writer.Write(entity.Template.Name.DalrolorId());
            writer.Write(entity.UniqueId);
            writer.Write(entity.OwnerUniqueId);

            int writtenMask = 0;
            for (int typeId = 0; typeId < ComponentTypeIds.MaxComponentTypes; typeId++)
            {
                Component component = GetComponent(entity, typeId);
                Component templateComponent = entity.Template.ComponentArray[typeId];
                if (component != null && (templateComponent == null || component.IsDifferent(entity, templateComponent)))
                    writtenMask |= ComponentTypeIds.GetBit(typeId);
            }
            writer.Write(writtenMask);
            for (int typeId = 0; typeId < ComponentTypeIds.MaxComponentTypes; typeId++)
            {
                if ((writtenMask & ComponentTypeIds.GetBit(typeId)) != 0)
                    GetComponent(entity, typeId).Serialize(writer);
            }

            var owned = new List<int>();
            if (enumeration == EntityEnumeration.Deep)
            {
                EnumerateEntitiesOwnedBy(entity.UniqueId, owned, EntityEnumeration.Shallow);
                owned.RemoveAll(liveIds.Contains);
            }
            writer.Write((short)owned.Count);
            foreach (int liveId in owned)
            {
                bonusLiveIds.Add(liveId);
                SerializeEntity(writer, liveEntities[liveId], liveIds, EntityEnumeration.Deep, bonusLiveIds);
            }
        }

        /// <summary>
        /// Reads one record of SerializeEntity: the entity comes back from its template with its
        /// own ids and written components, and then the entities it owned.
        /// </summary>
        public Entity DeserializeEntity(BinaryReader reader)
        {
            EntityTemplate template = EntityTemplateManager.GetTemplateByDalrolorId(reader.ReadInt32());
            int uniqueId = reader.ReadInt32();
            int ownerUniqueId = reader.ReadInt32();
            Entity entity = Allocate(template, uniqueId, ownerUniqueId);

            int writtenMask = reader.ReadInt32();
            for (int typeId = 0; typeId < ComponentTypeIds.MaxComponentTypes; typeId++)
            {
                if ((writtenMask & ComponentTypeIds.GetBit(typeId)) != 0)
                {
                    Component component = GetComponent(entity, typeId) ?? AttachComponent(entity, typeId);
                    component.Deserialize(reader);
                }
            }
            UpdateSystems(entity, true);

            short ownedCount = reader.ReadInt16();
            for (int i = 0; i < ownedCount; i++)
            {
                DeserializeEntity(reader);
            }
            return entity;
        }
    }
}
