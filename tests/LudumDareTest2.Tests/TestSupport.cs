using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalrolor;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Dalrolor.World;
using LudumDareTest2;
using LudumDareTest2.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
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

        /// <summary>
        /// The mouse the next frames see; HandMouse gives it to the game's MouseInputSystem.
        /// </summary>
        public MouseState Mouse { get; set; }

        /// <summary>
        /// One frame of the game with the mouse at pixel (x, y).
        /// </summary>
        public void Frame(int x, int y, bool pressed)
        {
            Mouse = new MouseState(x, y, 0, pressed ? ButtonState.Pressed : ButtonState.Released,
                ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Step();
        }

        /// <summary>
        /// The player's moves: "x,y" clicks the piece in that cell (and waits for its turn),
        /// "x,y>u,v" presses on it, moves to the middle of cell (u, v) and lets go.
        /// </summary>
        public void MakeMoves(string moves)
        {
            foreach (string move in moves.Split(' '))
            {
                int[] cells = move.Split(',', '>').Select(int.Parse).ToArray();
                Frame(32 * cells[0] + 16, 32 * cells[1] + 16, true);
                if (cells.Length == 4)
                    Frame(32 * cells[2] + 16, 32 * cells[3] + 16, true);
                Frame(32 * cells[cells.Length - 2] + 16, 32 * cells[cells.Length - 1] + 16, false);
                for (int i = 0; cells.Length == 2 && i < 30; i++)
                {
                    Frame(0, 0, false);
                }
            }
        }
    }

    /// <summary>
    /// A script the game runs in Update after MouseInputSystem has read the real mouse and before
    /// it acts on it: it hands the system the test's mouse instead.
    /// </summary>
    class HandMouse : IEntityScript
    {
        private readonly TestGame game;

        public HandMouse(TestGame game)
        {
            this.game = game;
        }

        public ScriptFlags ScriptFlags { get { return ScriptFlags.InvokeOnUpdate; } }

        public void Update(Entity e, GameTime gameTime)
        {
            typeof(MouseInputSystem).GetField("currentMouseState", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(game.Get<MouseInputSystem>("mouseInputSystem"), game.Mouse);
        }

        public int SendMessage(Entity target, Message message, ref MessageData data, object sender) { return 0; }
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
            EntityManager.Main.Scripts.RegisterScript("HandMouse".DalrolorId(), new HandMouse(Game));
            Entity hand = EntityManager.Main.AllocateForGeneratedContent(new EntityTemplate("HandMouse", new Component[0]), Game1.UIObjectOwner);
            hand.SendMessage(Message.AddScript, "HandMouse".DalrolorId(), null);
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
