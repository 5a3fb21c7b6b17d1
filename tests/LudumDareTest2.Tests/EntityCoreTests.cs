/*
 * Exercises the entity core on its own. Each test opens an EngineScope, which gives it a fresh
 * EntityManager and SystemManager and puts the game's managers back when disposed. Entities come
 * from the shared Piece template, and ProbeSystem records what the managers tell a system.
 * Together they let the tests check live and unique ids, system partitions, ownership chains,
 * template copies and message routing without touching the running game.
 */
using System;
using System.Collections.Generic;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Xunit;

namespace LudumDareTest2.Tests
{
    [Collection("Game")]
    public class EntityCoreTests
    {
        /// <summary>
        /// Has a Placement and a LaserInteractive but no Animation or Aspect, so the tests can add
        /// those or check that they are missing; the 90 and Red let the copy test see that the
        /// source keeps its values.
        /// </summary>
        private static readonly EntityTemplate Piece = new EntityTemplate("CorePiece", new Component[]
        {
            new Placement { OrientationAngle = 90 },
            new LaserInteractive { LaserEffect = LaserEffect.Filter, Color = Color.Red },
        });

        [Fact]
        public void LiveIdsAreReusedAfterFreeAndUniqueIdsAreNot()
        {
            using (var scope = new EngineScope())
            {
                Entity first = scope.Entities.AllocateForGeneratedContent(Piece, 5);
                Entity second = scope.Entities.AllocateForGeneratedContent(Piece, 5);
                // Two live entities get different live ids.
                Assert.NotEqual(first.LiveId, second.LiveId);

                scope.Entities.Free(new List<int> { first.LiveId }, EntityFreeOptions.Shallow);
                Assert.Null(scope.Entities.GetEntityByLiveId(first.LiveId));
                // A shallow free removes the entity from both lookups at once.
                Assert.Null(scope.Entities.GetEntityByUniqueId(first.UniqueId));

                Entity third = scope.Entities.AllocateForGeneratedContent(Piece, 5);
                // The third allocation takes the slot that first left free, so its live id
                // repeats. Its unique id is new and resolves to the new entity, so first's unique
                // id no longer reaches anything.
                Assert.Equal(first.LiveId, third.LiveId);
                Assert.NotEqual(first.UniqueId, third.UniqueId);
                Assert.Same(third, scope.Entities.GetEntityByUniqueId(third.UniqueId));
            }
        }

        [Fact]
        public void SystemPartitionFollowsTheEntitysComponents()
        {
            using (var scope = new EngineScope())
            {
                // The system wants both Placement and Animation, but Piece has only Placement, so
                // the fresh entity stays out of the partition until Animation is added.
                var system = new ProbeSystem(new[] { ComponentTypeIds.Placement, ComponentTypeIds.Animation });
                scope.Systems.AddSystem(system);
                Entity entity = scope.Entities.AllocateForGeneratedContent(Piece, 5);
                Assert.Empty(system.LiveIds);

                bool created;
                var animation = scope.Entities.AddComponentToEntity(entity, ComponentTypeIds.Animation, out created);
                Assert.True(created);
                // Adding a component the entity already has returns the existing instance with
                // created false, not a second one.
                Assert.Same(animation, scope.Entities.AddComponentToEntity(entity, ComponentTypeIds.Animation, out created));
                Assert.False(created);
                Assert.Equal(new[] { (int)entity.LiveId }, system.LiveIds);

                // A system losing the entity still holds it while it is told.
                scope.Entities.RemoveComponentFromEntity(entity, ComponentTypeIds.Animation);
                // After removal the partition is empty and the component itself is gone from the
                // entity.
                Assert.Empty(system.LiveIds);
                Assert.Null(entity.GetComponent(ComponentTypeIds.Animation));

                scope.Entities.AddComponentToEntity(entity, ComponentTypeIds.Animation, out created);
                // Freeing an entity that still matches drops it from the system the same way
                // removing the component does.
                scope.Entities.Free(new List<int> { entity.LiveId }, EntityFreeOptions.Shallow);
                Assert.Empty(system.LiveIds);
                int id = entity.LiveId;
                // Both adds report a partition of 1, so the entity is already counted when
                // OnEntityAdded runs. The id is read after Free, and it still matches the one
                // recorded in the events.
                Assert.Equal(new[] { "added " + id + " of 1", "removed " + id + " of 1", "added " + id + " of 1", "removed " + id + " of 1" }, system.Events);
            }
        }

        [Fact]
        public void OwnedEntitiesAreEnumeratedAndFreedShallowOrDeep()
        {
            using (var scope = new EngineScope())
            {
                // The chain is owner, then parent, then child, then grandChild, each owned by the
                // unique id of the one above; stranger's owner is one more, outside that chain.
                int owner = Game1.LevelObjectOwner;
                Entity parent = scope.Entities.AllocateForGeneratedContent(Piece, owner);
                Entity child = scope.Entities.AllocateForGeneratedContent(Piece, parent.UniqueId);
                Entity grandChild = scope.Entities.AllocateForGeneratedContent(Piece, child.UniqueId);
                Entity stranger = scope.Entities.AllocateForGeneratedContent(Piece, owner + 1);

                var shallow = new List<int>();
                scope.Entities.EnumerateEntitiesOwnedBy(owner, shallow, EntityEnumeration.Shallow);
                // Shallow enumeration lists only the entities owned directly by owner.
                Assert.Equal(new List<int> { parent.LiveId }, shallow);

                var deep = new List<int>();
                scope.Entities.EnumerateEntitiesOwnedBy(owner, deep, EntityEnumeration.Deep);
                // Deep enumeration adds the descendants, here in the order parent, child,
                // grandChild.
                Assert.Equal(new List<int> { parent.LiveId, child.LiveId, grandChild.LiveId }, deep);

                scope.Entities.Free(new List<int> { child.LiveId }, EntityFreeOptions.Shallow);
                // Freeing the child shallowly leaves its own child alive, now owned by a unique id
                // that no entity has.
                Assert.NotNull(scope.Entities.GetEntityByUniqueId(grandChild.UniqueId));

                // The chain is already broken at child, so the deep free of parent reaches nothing
                // below it: grandChild survives, and stranger, under another owner, is untouched.
                scope.Entities.Free(shallow, EntityFreeOptions.Deep);
                Assert.Null(scope.Entities.GetEntityByUniqueId(parent.UniqueId));
                Assert.NotNull(scope.Entities.GetEntityByUniqueId(grandChild.UniqueId));
                Assert.NotNull(scope.Entities.GetEntityByUniqueId(stranger.UniqueId));

                // Deep-freeing an entity that owns nothing frees just that entity.
                scope.Entities.Free(new List<int> { stranger.LiveId }, EntityFreeOptions.Deep);
                Assert.Null(scope.Entities.GetEntityByUniqueId(stranger.UniqueId));
            }
        }

        [Fact]
        public void TemplateCopiesLeaveTheirSourceAlone()
        {
            using (var scope = new EngineScope())
            {
                // The copy's components can be edited without changing Piece's, as the asserts
                // below check.
                EntityTemplate copy = EntityTemplate.CreateFromOther("CorePieceCopy", Piece);
                ((Placement)copy.ComponentArray[ComponentTypeIds.Placement]).OrientationAngle = 180;
                ((LaserInteractive)copy.ComponentArray[ComponentTypeIds.LaserInteractive]).Color = Color.Blue;

                Assert.Equal(90, ((Placement)Piece.ComponentArray[ComponentTypeIds.Placement]).OrientationAngle);
                Assert.Equal(Color.Red, ((LaserInteractive)Piece.ComponentArray[ComponentTypeIds.LaserInteractive]).Color);
                // A field the copy did not edit keeps the source's value.
                Assert.Equal(LaserEffect.Filter, ((LaserInteractive)copy.ComponentArray[ComponentTypeIds.LaserInteractive]).LaserEffect);

                Entity entity = scope.Entities.AllocateForGeneratedContent(copy, 5);
                // An entity allocated from the copy takes the copy's edited values.
                Assert.Equal(180, ((Placement)entity.GetComponent(ComponentTypeIds.Placement)).OrientationAngle);
                Assert.Equal(Color.Blue, ((LaserInteractive)entity.GetComponent(ComponentTypeIds.LaserInteractive)).Color);
                // A component the template lacks is absent from the entity as well.
                Assert.Null(entity.GetComponent(ComponentTypeIds.Aspect));

                EntityTemplateManager.AddTemplate(copy, true);
                // Adding the same template again with false as the flag throws ArgumentException,
                // though the first call with true did not. EntityTemplateManager is reached
                // statically and EngineScope does not reset it.
                Assert.Throws<ArgumentException>(() => EntityTemplateManager.AddTemplate(copy, false));
            }
        }

        [Fact]
        public void MessagesReachOnlyTheSystemThatListsThemOrWaitForTheirTarget()
        {
            using (var scope = new EngineScope())
            {
                // Both systems hold the entity through Placement, but only listener lists SetFlag
                // among its messages.
                var listener = new ProbeSystem(new[] { ComponentTypeIds.Placement }, new[] { Message.SetFlag });
                var other = new ProbeSystem(new[] { ComponentTypeIds.Placement });
                scope.Systems.AddSystem(listener);
                scope.Systems.AddSystem(other);
                Entity entity = scope.Entities.AllocateForGeneratedContent(Piece, 5);

                // ProbeSystem's handler returns 7, and SendMessage passes that back; GetFlag,
                // listed by no system, gives 0. The 42 arrives as data.Int32.
                Assert.Equal(7, entity.SendMessage(Message.SetFlag, 42, null));
                Assert.Equal(0, entity.SendMessage(Message.GetFlag, 1, null));
                Assert.Contains("SetFlag 42 to " + entity.LiveId, listener.Events);
                // The other system holds the entity, but it lists no messages, so it records
                // neither message.
                Assert.DoesNotContain(other.Events, e => e.StartsWith("SetFlag") || e.StartsWith("GetFlag"));

                // A persistable message for an entity that is not alive waits for it.
                var data = new MessageData { Int32 = 3 };
                // No entity in this fresh manager has the id 12345. SetFlag to it is accepted
                // without throwing, while GetFlag to the same id throws ArgumentException.
                scope.Entities.SendMessage(12345, Message.SetFlag, ref data, null);
                Assert.Throws<ArgumentException>(() => scope.Entities.SendMessage(12345, Message.GetFlag, ref data, null));
                // The kept SetFlag is not delivered, so listener still has only the one from
                // above.
                Assert.Single(listener.Events.FindAll(e => e.StartsWith("SetFlag")));
            }
        }
    }
}
