using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrolor;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using LudumDareTest2.Systems;
using Microsoft.Xna.Framework;
using Xunit;

namespace LudumDareTest2.Tests
{
    /// <summary>
    /// The game itself: Game1 as Program starts it, stepped frame by frame.
    /// </summary>
    [Collection("Game")]
    [TestCaseOrderer("LudumDareTest2.Tests.ByName", "LudumDareTest2.Tests")]
    public class GameTests
    {
        private readonly TestGame game;

        public GameTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        private string State { get { return game.Get<object>("screenState").ToString(); } }

        private int Level { get { return game.Get<LevelLoader>("levelLoader").LevelNumber; } }

        /// <summary>
        /// Opens the level as a click on its button does and waits for the dissolves to end.
        /// </summary>
        private void Play(int level)
        {
            game.OpenToLevel(level);
            for (int i = 0; i < 600 && !(State == "InGame" && Level == level); i++)
            {
                game.Step();
            }
            Assert.Equal("InGame", State);
        }

        private static List<int> LevelPieces()
        {
            var liveIds = new List<int>();
            EntityManager.Main.EnumerateEntitiesOwnedBy(Game1.LevelObjectOwner, liveIds, EntityEnumeration.Shallow);
            return liveIds;
        }

        private static int PartitionSize(EntitySystem system)
        {
            return (int)typeof(EntitySystem).GetField("partitionIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(system);
        }

        private static Entity PieceAt(int x, int y)
        {
            return LevelPieces().Select(EntityManager.Main.GetEntityByLiveId)
                .Single(e => Board.Placement(e).Position == new Vector3(x, y, 0));
        }

        [Fact]
        public void OpeningALevelMakesEveryMapCharacterALivePieceAndClosingFreesThem()
        {
            Play(1);
            var level1 = LevelFile.Read(1);
            List<int> pieces = LevelPieces();
            Assert.Equal(level1.Cells.Count, pieces.Count);
            var systems = SystemManager.Main.EnumerateSystems();
            Assert.Equal(pieces.Count, PartitionSize(systems.OfType<RenderSystem>().Single()));
            Assert.Equal(pieces.Count, PartitionSize(systems.OfType<LaserSystem>().Single()));
            Assert.Equal(pieces.Count, PartitionSize(systems.OfType<WinningSystem>().Single()));
            Assert.Equal(level1.Cells.Count(c => c.Template == "Mirror" || c.Template == "LaserFilter"),
                PartitionSize(systems.OfType<MouseInputSystem>().Single()));
            Assert.Equal(level1.Entangled.Count, PartitionSize(systems.OfType<EntanglementSystem>().Single()));

            var uniqueIds = pieces.Select(id => EntityManager.Main.GetEntityByLiveId(id).UniqueId).ToList();
            Play(2);
            Assert.All(uniqueIds, id => Assert.Null(EntityManager.Main.GetEntityByUniqueId(id)));
            Assert.Equal(LevelFile.Read(2).Cells.Count, LevelPieces().Count);
        }

        private void RunUntil(string state, float seconds = 10)
        {
            for (int i = 0; i < seconds * 60 && State != state; i++)
            {
                game.Step();
            }
            Assert.Equal(state, State);
        }

        [Fact]
        public void LightingEveryReceptorWinsTheLevelAndTheLastOneEndsOnTheTitle()
        {
            Play(1);
            // Level 1's mirror turned to face up sends the beam into the receptor above it.
            Board.Placement(PieceAt(6, 4)).IntegerOrientation = 3;
            game.Run(0.9f);
            Assert.Equal("InGame", State);
            RunUntil("Closing", 0.3f);
            Assert.True(game.Get<LevelUI>("levelUI").SuccessfulLevel >= 1);
            RunUntil("InGame");
            Assert.Equal(2, Level);

            Play(Game1.NumberOfLevels);
            game.Get<WinningSystem>("winningSystem").Won = true;
            RunUntil("Title");
            Assert.True(game.Get<bool>("showWinningMessage"));
        }

        [Fact]
        public void BarOpensUnlockedLevelsAndProgressIsKept()
        {
            if (State != "Title")
            {
                // Past the last level the game goes back to the title.
                game.OpenToLevel(Game1.NumberOfLevels + 1);
                RunUntil("Title");
            }
            var levelUI = game.Get<LevelUI>("levelUI");
            levelUI.SetSuccessfulLevel(3);
            int solved = levelUI.SuccessfulLevel;
            Assert.Equal(solved, new LevelUI(game.Get<Microsoft.Xna.Framework.Graphics.SpriteFont>("spriteFont"), game.Content, 480, game).SuccessfulLevel);

            game.OpenToLevel(-1);
            RunUntil("InGame");
            Assert.Equal(System.Math.Min(solved + 1, Game1.NumberOfLevels), Level);
            Play(2);
        }

        /// <summary>
        /// Records every update it is run for.
        /// </summary>
        private class CountingScript : IEntityScript
        {
            public int Updates;
            public ScriptFlags ScriptFlags { get { return ScriptFlags.InvokeOnUpdate; } }
            public void Update(Entity e, GameTime gameTime) { Updates++; }
            public int SendMessage(Entity target, Message message, ref MessageData data, object sender) { return 0; }
        }

        [Fact]
        public void ExpiryAndScriptMessagesReachTheirSystems()
        {
            var template = new EntityTemplate("GameTestsTimed", new Component[] { new Placement(), new Expiry { ExpireAbsoluteTime = uint.MaxValue } });
            Entity entity = EntityManager.Main.AllocateForGeneratedContent(template, Game1.UIObjectObject);
            var script = new CountingScript();
            EntityManager.Main.Scripts.RegisterScript("CountingScript".DalrolorId(), script);

            entity.SendMessage(Message.AddScript, "CountingScript".DalrolorId(), null);
            game.Run(0.5f);
            Assert.InRange(script.Updates, 25, 35);
            Assert.NotNull(EntityManager.Main.GetEntityByUniqueId(entity.UniqueId));

            entity.SendMessage(Message.SetSecondsForExpiry, 1, null);
            game.Run(0.8f);
            Assert.NotNull(EntityManager.Main.GetEntityByUniqueId(entity.UniqueId));
            game.Run(0.8f);
            Assert.Null(EntityManager.Main.GetEntityByUniqueId(entity.UniqueId));
        }
    }

    /// <summary>
    /// Runs a class's tests in the order of their names: the game's progress only grows.
    /// </summary>
    public class ByName : Xunit.Sdk.ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : Xunit.Abstractions.ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name);
        }
    }

    /// <summary>
    /// A level file read the way the level format is written: legend, entanglements, map.
    /// </summary>
    class LevelFile
    {
        public class Cell
        {
            public char Char;
            public int X, Y;
            public string Template;
            public string Direction;
            public string Colour;
        }

        public string Name;
        public List<Cell> Cells = new List<Cell>();
        public HashSet<char> Entangled = new HashSet<char>();
        public List<string[]> Links = new List<string[]>();

        public static LevelFile Read(int number)
        {
            var file = new LevelFile();
            var lines = File.ReadAllLines("Level" + number + ".txt");
            file.Name = lines[0];
            var legend = new Dictionary<char, string[]>();
            int i = 1;
            for (; lines[i].Length > 0; i++)
            {
                legend[lines[i][0]] = lines[i].Substring(2).Split(' ');
            }
            for (i++; lines[i].Length > 0; i++)
            {
                string[] parts = lines[i].Split(' ');
                file.Links.Add(parts);
                file.Entangled.Add(parts[1][0]);
                file.Entangled.Add(parts[2][0]);
            }
            for (int y = 0; ++i < lines.Length; y++)
            {
                for (int x = 0; x < lines[i].Length; x++)
                {
                    if (lines[i][x] == ' ')
                        continue;
                    string[] l = legend[lines[i][x]];
                    file.Cells.Add(new Cell { Char = lines[i][x], X = x, Y = y, Template = l[0],
                        Direction = l.Length > 1 ? l[1] : "Right", Colour = l.Length > 2 ? l[2] : "RGB" });
                }
            }
            return file;
        }
    }
}
