using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;

namespace LudumDareTest2.Tests
{
    /// <summary>
    /// A level written in the level format, or one of the game's own, loaded by the fixture's Game1
    /// through its LevelLoader in place of the pieces it shows. The game's own Update plays it
    /// (TestGame.Frame, MakeMoves); its pieces are freed when it is disposed.
    /// </summary>
    sealed class Board : IDisposable
    {
        private static int nextNumber = 900;

        public Board(TestGame game, params string[] lines)
        {
            int number = nextNumber++;
            string path = "Level" + number + ".txt";
            File.WriteAllText(path, string.Join("\n", lines) + "\n");
            Load(game, number);
            File.Delete(path);
        }

        /// <summary>
        /// One of the game's own levels, Level(number).txt.
        /// </summary>
        public Board(TestGame game, int number)
        {
            Load(game, number);
        }

        private static void Load(TestGame game, int number)
        {
            EntityManager.Main.Free(Pieces(), EntityFreeOptions.Shallow);
            game.Get<LevelLoader>("levelLoader").Load(number);
        }

        /// <summary>
        /// The live ids of the level's pieces.
        /// </summary>
        public static List<int> Pieces()
        {
            var liveIds = new List<int>();
            EntityManager.Main.EnumerateEntitiesOwnedBy(Game1.LevelObjectOwner, liveIds, EntityEnumeration.Shallow);
            return liveIds;
        }

        /// <summary>
        /// True when every receptor of the level has its light.
        /// </summary>
        public static bool Solved()
        {
            var receptors = Pieces().Select(id => (LaserInteractive)EntityManager.Main.GetEntityByLiveId(id).GetComponent(ComponentTypeIds.LaserInteractive))
                .Where(laser => laser.LaserEffect == LaserEffect.Receptor).ToList();
            return receptors.Count > 0 && receptors.All(receptor => receptor.MadeContact);
        }

        /// <summary>
        /// The level piece whose cell (its position rounded, as the beams see it) is (x, y).
        /// </summary>
        public Entity At(int x, int y)
        {
            foreach (int liveId in Pieces())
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
            EntityManager.Main.Free(Pieces(), EntityFreeOptions.Shallow);
        }
    }
}
