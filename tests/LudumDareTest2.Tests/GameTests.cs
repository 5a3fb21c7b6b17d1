/*
 * Drives the shared fixture game through its screens: opening levels, winning them, unlocking
 * progress and timed entity behaviour. Each frame is advanced by TestGame.Step at a fixed 1/60 s.
 * State and Level read Game1's private screenState and levelLoader through TestGame.Get, and the
 * loops step until the wanted state shows or the frame budget runs out. One game and its saved
 * progress serve every test, so ByName fixes their order.
 */
using System.Collections.Generic;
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
        /// <summary>
        /// The fixture's single game, whose state carries over from test to test.
        /// </summary>
        private readonly TestGame game;

        public GameTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        /// <summary>
        /// The name of the screen state, such as "Title", "InGame" or "Closing", as compared
        /// throughout.
        /// </summary>
        private string State { get { return game.Get<object>("screenState").ToString(); } }

        private int Level { get { return game.Get<LevelLoader>("levelLoader").LevelNumber; } }

        /// <summary>
        /// Opens the level as a click on its button does and waits for the dissolves to end.
        /// </summary>
        private void Play(int level)
        {
            // 600 frames at 1/60 s is 10 seconds. The loop also needs the loader's number to equal
            // the level asked for, not just any InGame state.
            game.OpenToLevel(level);
            for (int i = 0; i < 600 && !(State == "InGame" && Level == level); i++)
            {
                game.Step();
            }
            Assert.Equal("InGame", State);
        }

        private static int PartitionSize(EntitySystem system)
        {
            // partitionIndex is how many entities the system currently matches, as ProbeSystem's
            // LiveIds also uses it; EntitySystem keeps it private, so reflection reads it.
            return (int)typeof(EntitySystem).GetField("partitionIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(system);
        }

        [Fact]
        public void OpeningALevelMakesEveryMapCharacterALivePieceAndClosingFreesThem()
        {
            Play(1);
            // Level1.txt: 33 pieces, one of them a mirror, none entangled.
            List<int> pieces = Board.Pieces();
            Assert.Equal(33, pieces.Count);
            var systems = SystemManager.Main.EnumerateSystems();
            // Every piece is drawn, traced and checked for winning; only the one mirror is in
            // MouseInputSystem, and no piece is entangled.
            Assert.Equal(33, PartitionSize(systems.OfType<RenderSystem>().Single()));
            Assert.Equal(33, PartitionSize(systems.OfType<LaserSystem>().Single()));
            Assert.Equal(33, PartitionSize(systems.OfType<WinningSystem>().Single()));
            Assert.Equal(1, PartitionSize(systems.OfType<MouseInputSystem>().Single()));
            Assert.Equal(0, PartitionSize(systems.OfType<EntanglementSystem>().Single()));
            // The camera's culling box is the 800 by 600 pixel box it shows, half a pixel in.
            BoundingBox box = game.Get<Camera>("camera").BoundingBox;
            // Each corner must be within 0.001 of the expected point.
            Assert.InRange(Vector3.Distance(new Vector3(0.5f, 0.5f, -1), box.Min), 0, 0.001f);
            Assert.InRange(Vector3.Distance(new Vector3(800.5f, 600.5f, 0), box.Max), 0, 0.001f);

            // Unique ids are kept here because live ids can be handed out again once level 2
            // loads.
            var uniqueIds = pieces.Select(id => EntityManager.Main.GetEntityByLiveId(id).UniqueId).ToList();
            Play(2);
            Assert.All(uniqueIds, id => Assert.Null(EntityManager.Main.GetEntityByUniqueId(id)));
            Assert.Equal(49, Board.Pieces().Count);
        }

        private void RunUntil(string state, float seconds = 10)
        {
            // The loop runs seconds * 60 frames: the default 10 gives 600, and 1.5 gives 90.
            for (int i = 0; i < seconds * 60 && State != state; i++)
            {
                game.Step();
            }
            Assert.Equal(state, State);
        }

        [Fact]
        public void LightingEveryReceptorWinsTheLevelAndTheLastOneEndsOnTheTitle()
        {
            var levelUI = game.Get<LevelUI>("levelUI");
            // Progress is set to 0 through the private field, so a value left by an earlier test,
            // such as the 3 set in the Bar test, does not decide what SuccessfulLevel reads below.
            Board.Set(levelUI, "successfulLevel", 0);
            Play(1);
            game.MakeMoves(LevelTests.Solutions[0]);
            // The receptor must keep its light for a second.
            Assert.Equal("InGame", State);
            // Within 90 frames the level closes and progress reaches 1; after that the game opens
            // level 2 by itself.
            RunUntil("Closing", 1.5f);
            Assert.Equal(1, levelUI.SuccessfulLevel);
            RunUntil("InGame");
            Assert.Equal(2, Level);

            Play(Game1.NumberOfLevels);
            // The winning message stays off until the last level is solved; then the game returns
            // to the title with the message on and every level counted as solved.
            Assert.False(game.Get<bool>("showWinningMessage"));
            game.MakeMoves(LevelTests.Solutions[Game1.NumberOfLevels - 1]);
            RunUntil("Title");
            Assert.True(game.Get<bool>("showWinningMessage"));
            Assert.Equal(Game1.NumberOfLevels, levelUI.SuccessfulLevel);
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
            // The game started with no save to load, and its save is still written.
            var levelUI = game.Get<LevelUI>("levelUI");
            // The value is read back rather than assumed to be 3. A second LevelUI built from the
            // game's font and content reports the same number, which shows that the progress
            // reached the save it loads.
            levelUI.SetSuccessfulLevel(3);
            int solved = levelUI.SuccessfulLevel;
            Assert.Equal(solved, new LevelUI(game.Get<Microsoft.Xna.Framework.Graphics.SpriteFont>("spriteFont"), game.Content, 480, game).SuccessfulLevel);

            // -1 opens the level after the last solved one, capped at the last level: with 3
            // solved, that is level 4.
            game.OpenToLevel(-1);
            RunUntil("InGame");
            Assert.Equal(System.Math.Min(solved + 1, Game1.NumberOfLevels), Level);
            // An earlier, unlocked level can still be opened afterwards.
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
            // An expiry time of uint.MaxValue keeps the entity alive until SetSecondsForExpiry
            // gives it a real one.
            var template = new EntityTemplate("GameTestsTimed", new Component[] { new Placement(), new Expiry { ExpireAbsoluteTime = uint.MaxValue } });
            Entity entity = EntityManager.Main.AllocateForGeneratedContent(template, Game1.UIObjectOwner);
            var script = new CountingScript();
            EntityManager.Main.Scripts.RegisterScript("CountingScript".DalrolorId(), script);

            entity.SendMessage(Message.AddScript, "CountingScript".DalrolorId(), null);
            // Run(0.5f) steps about 30 frames; float accumulation in its loop can add one, hence
            // the range.
            game.Run(0.5f);
            Assert.InRange(script.Updates, 25, 35);
            Assert.NotNull(EntityManager.Main.GetEntityByUniqueId(entity.UniqueId));

            // With expiry set to 1 second, the entity is still alive after 0.8 s and gone after
            // 1.6 s.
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
            // Sorted by method name, so BarOpens runs before ExpiryAnd, LightingEvery and
            // OpeningALevel.
            return testCases.OrderBy(t => t.TestMethod.Method.Name);
        }
    }
}
