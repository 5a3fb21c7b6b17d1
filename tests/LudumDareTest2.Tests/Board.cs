using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using LudumDareTest2.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LudumDareTest2.Tests
{
    /// <summary>
    /// A level written in the level format, loaded by the game's LevelLoader into the systems the
    /// puzzle runs on, built as Game1 builds them but in the test's own EntityManager. Frame runs
    /// them in Game1's order with the mouse the test gives.
    /// </summary>
    sealed class Board : IDisposable
    {
        private static int nextNumber = 900;
        private readonly EngineScope scope = new EngineScope();
        private readonly TimeSpan frame = TimeSpan.FromSeconds(1.0 / 60);

        public Board(Game1 game, params string[] lines)
            : this(game)
        {
            int number = nextNumber++;
            string path = "Level" + number + ".txt";
            File.WriteAllText(path, string.Join("\n", lines) + "\n");
            Loader.Load(number);
            File.Delete(path);
        }

        /// <summary>
        /// One of the game's own levels, Level(number).txt.
        /// </summary>
        public Board(Game1 game, int number)
            : this(game)
        {
            Loader.Load(number);
        }

        private Board(Game1 game)
        {
            var camera = new Camera("TheCamera", 800, 600);
            Mouse = new MouseInputSystem(null, camera, game);
            Laser = new LaserSystem(camera, game);
            Animation = new AnimationSystem();
            Entanglement = new EntanglementSystem(camera, game.Content, game);
            foreach (EntitySystem system in new EntitySystem[] { Mouse, Laser, Animation, Entanglement })
            {
                scope.Systems.AddSystem(system);
            }

            Loader = new LevelLoader(Laser, Entanglement);
        }

        public LevelLoader Loader { get; private set; }

        public MouseInputSystem Mouse { get; private set; }
        public LaserSystem Laser { get; private set; }
        public AnimationSystem Animation { get; private set; }
        public EntanglementSystem Entanglement { get; private set; }

        /// <summary>
        /// The level piece whose cell (its position rounded, as the beams see it) is (x, y).
        /// </summary>
        public Entity At(int x, int y)
        {
            var liveIds = new List<int>();
            EntityManager.Main.EnumerateEntitiesOwnedBy(Game1.LevelObjectOwner, liveIds, EntityEnumeration.Shallow);
            foreach (int liveId in liveIds)
            {
                Entity entity = EntityManager.Main.GetEntityByLiveId(liveId);
                Vector3 position = Placement(entity).Position;
                if ((int)(position.X + 0.5f) == x && (int)(position.Y + 0.5f) == y)
                    return entity;
            }
            return null;
        }

        public static Placement Placement(Entity entity)
        {
            return (Placement)entity.GetComponent(ComponentTypeIds.Placement);
        }

        public bool Lit(int x, int y)
        {
            return ((LaserInteractive)At(x, y).GetComponent(ComponentTypeIds.LaserInteractive)).MadeContact;
        }

        /// <summary>
        /// One frame with the mouse at pixel (x, y); the systems run in Game1's order.
        /// </summary>
        public void Frame(int x, int y, bool pressed)
        {
            var state = new MouseState(x, y, 0, pressed ? ButtonState.Pressed : ButtonState.Released,
                ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            var gameTime = new GameTime(TimeSpan.Zero, frame);
            Mouse.Update(gameTime);
            Set(Mouse, "currentMouseState", state);
            Animation.Update(gameTime);
            Mouse.ProcessEntities();
            Laser.ProcessEntities();
            Animation.ProcessEntities();
            Entanglement.ProcessEntities();
        }

        /// <summary>
        /// Presses on the piece in cell (x, y), moves to the middle of cell (toX, toY) and lets go.
        /// </summary>
        public void Drag(int x, int y, int toX, int toY)
        {
            Frame(32 * x + 16, 32 * y + 16, true);
            Frame(32 * toX + 16, 32 * toY + 16, true);
            Frame(32 * toX + 16, 32 * toY + 16, false);
        }

        public void Click(int x, int y)
        {
            Frame(32 * x + 16, 32 * y + 16, true);
            Frame(32 * x + 16, 32 * y + 16, false);
            for (int i = 0; i < 30; i++)
            {
                Frame(0, 0, false);
            }
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public void Dispose()
        {
            scope.Dispose();
        }
    }
}
