using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalrolor.Core;
using Dalrolor.World;
using LudumDareTest2;
using Microsoft.Xna.Framework;
using Xunit;

// The engine keeps its managers in statics (EntityManager.Main, SystemManager.Main, Universe.Main),
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LudumDareTest2.Tests
{
    /// <summary>
    /// The game as Program starts it, stepped by hand: Step runs Game1.Update with a fixed frame.
    /// Needs a display (Xvfb) and ALSOFT_DRIVERS=null where there is no sound card.
    /// </summary>
    public class TestGame : Game1
    {
        private TimeSpan total;

        public void Step(float seconds = 1f / 60f)
        {
            total += TimeSpan.FromSeconds(seconds);
            Update(new GameTime(total, TimeSpan.FromSeconds(seconds)));
        }

        public void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += 1f / 60f)
            {
                Step();
            }
        }

        public T Get<T>(string field)
        {
            return (T)typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }
    }

    /// <summary>
    /// One game for the whole run: Game1 builds the one Universe the engine allows.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public GameFixture()
        {
            // LevelUI keeps the player's progress in the user's data folder: give the run its own.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Directory.CreateTempSubdirectory("qe-tests").FullName);
            Worlds.Forget();
            Game = new TestGame();
            Game.RunOneFrame();
        }

        public TestGame Game { get; private set; }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Gives a test its own EntityManager and SystemManager, and puts the game's back afterwards.
    /// </summary>
    public sealed class EngineScope : IDisposable
    {
        private readonly EntityManager savedEntities = EntityManager.Main;
        private readonly SystemManager savedSystems = SystemManager.Main;

        public EngineScope()
        {
            Entities = new EntityManager();
            Systems = new SystemManager();
        }

        public EntityManager Entities { get; private set; }
        public SystemManager Systems { get; private set; }

        public void Dispose()
        {
            EntityManager.Main = savedEntities;
            SystemManager.Main = savedSystems;
        }
    }

    public static class Worlds
    {
        /// <summary>
        /// Universe allows one instance (it asserts Main is unset); forgetting it lets a test build
        /// its own.
        /// </summary>
        public static void Forget()
        {
            typeof(Universe).GetField("main", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public static void Restore(Universe universe)
        {
            typeof(Universe).GetField("main", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, universe);
        }
    }

    /// <summary>
    /// Records what the EntityManager tells a system, with the partition as the system saw it.
    /// </summary>
    class ProbeSystem : EntitySystem
    {
        public List<string> Events = new List<string>();

        public ProbeSystem(int[] typeIds, Message[] messages = null)
            : base(typeIds, messages)
        {
        }

        public int[] LiveIds { get { return slotToLiveId.Take(partitionIndex).ToArray(); } }

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            Events.Add("added " + liveId + " of " + partitionIndex);
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            Events.Add("removed " + liveId + " of " + partitionIndex);
        }

        protected override int OnHandleMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            Events.Add(message + " " + data.Int32 + " to " + target.LiveId);
            data.Handled = true;
            return 7;
        }
    }
}
