using Xunit;

namespace LudumDareTest2.Tests
{
    /// <summary>
    /// The ten level files the game ships, loaded and played by the game.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture fixture;

        public LevelTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// One way to solve each level, as the player's moves: "x,y" clicks the piece in that cell,
        /// "x,y>u,v" drags it to another cell.
        /// </summary>
        internal static readonly string[] Solutions =
        {
            "6,4",
            "9,5 9,5>8,7",
            "5,2 5,2>1,2",
            "6,2 6,2 8,7>9,4",
            "9,7 9,3>4,6 4,7>4,8",
            "4,8 4,8>12,3 10,3>2,3 11,7>3,3",
            "5,3 5,3 5,3 5,3>9,1 5,5>9,4 11,8>3,7",
            "2,8 2,8 2,8 5,10 2,8>10,6 4,4>4,1 5,10>4,6",
            "5,3 5,3>2,4 11,7>13,7 4,6>2,2 12,6>12,7",
            "3,7 3,7 8,8 8,8 3,7>5,3 2,1>14,9 8,8>14,7",
        };

        [Fact]
        public void EveryLevelStartsUnsolvedAndIsSolvedByItsMoves()
        {
            for (int number = 1; number <= Game1.NumberOfLevels; number++)
            {
                using (var board = new Board(fixture.Game, number))
                {
                    fixture.Game.Step();
                    Assert.False(Board.Solved(), "Level " + number + " is solved at its start");
                    fixture.Game.MakeMoves(Solutions[number - 1]);
                    Assert.True(Board.Solved(), "Level " + number + " is not solved by its moves");
                }
            }
        }
    }
}
