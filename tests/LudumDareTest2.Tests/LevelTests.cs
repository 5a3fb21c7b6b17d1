using System.Collections.Generic;
using System.Linq;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Xunit;

namespace LudumDareTest2.Tests
{
    /// <summary>
    /// The ten level files the game ships, loaded through LevelLoader.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture fixture;

        public LevelTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        private static readonly Dictionary<string, LaserEffect> Effects = new Dictionary<string, LaserEffect>
        {
            { "Brick", LaserEffect.Vanish }, { "Mirror", LaserEffect.Deflector }, { "Laser", LaserEffect.Source },
            { "LaserFilter", LaserEffect.Filter }, { "LaserReceptor", LaserEffect.Receptor },
        };

        private static readonly string[] Directions = { "Right", "Down", "Left", "Up" };

        [Fact]
        public void EveryLevelPlacesThePiecesItsMapShows()
        {
            for (int number = 1; number <= Game1.NumberOfLevels; number++)
            {
                LevelFile file = LevelFile.Read(number);
                using (var board = new Board(fixture.Game, number))
                {
                    Assert.Equal(file.Name, board.Loader.LevelName);
                    Assert.Equal(new Rectangle(0, 0, file.Cells.Max(c => c.X) + 1, file.Cells.Max(c => c.Y) + 1), board.Laser.Grid);
                    Assert.InRange(board.Laser.Grid.Width, 1, 25);
                    Assert.InRange(board.Laser.Grid.Height, 1, 14);

                    var entities = new List<int>();
                    EntityManager.Main.EnumerateEntitiesOwnedBy(Game1.LevelObjectOwner, entities, EntityEnumeration.Shallow);
                    Assert.Equal(file.Cells.Count, entities.Count);
                    foreach (LevelFile.Cell cell in file.Cells)
                    {
                        Entity entity = board.At(cell.X, cell.Y);
                        var laser = (LaserInteractive)entity.GetComponent(ComponentTypeIds.LaserInteractive);
                        Assert.Equal(Effects[cell.Template], laser.LaserEffect);
                        Assert.Equal(90 * System.Array.IndexOf(Directions, cell.Direction), Board.Placement(entity).OrientationAngle);
                        Assert.Equal(new Color(cell.Colour.Contains('R') ? 255 : 0, cell.Colour.Contains('G') ? 255 : 0, cell.Colour.Contains('B') ? 255 : 0), laser.Color);
                        Assert.Equal(file.Entangled.Contains(cell.Char), entity.GetComponent(ComponentTypeIds.Entanglement) != null);
                    }
                    foreach (string[] link in file.Links)
                    {
                        LevelFile.Cell a = file.Cells.Single(c => c.Char == link[1][0]), b = file.Cells.Single(c => c.Char == link[2][0]);
                        var entanglement = (Entanglement)board.At(a.X, a.Y).GetComponent(ComponentTypeIds.Entanglement);
                        int partner = board.At(b.X, b.Y).UniqueId;
                        Assert.Equal(link.Contains("Position"), entanglement.UniqueIdOfPairPosition == partner);
                        Assert.Equal(link.Contains("Orientation"), entanglement.UniqueIdOfPairOrientation == partner);
                    }
                }
            }
        }

        /// <summary>
        /// One way to solve each level, as the player's moves: "x,y" clicks the piece in that cell,
        /// "x,y>u,v" drags it to another cell.
        /// </summary>
        private static readonly string[] Solutions =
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
                var receptors = LevelFile.Read(number).Cells.Where(c => c.Template == "LaserReceptor").ToList();
                using (var board = new Board(fixture.Game, number))
                {
                    board.Frame(0, 0, false);
                    Assert.False(receptors.All(r => board.Lit(r.X, r.Y)), "Level " + number + " is solved at its start");
                    foreach (string move in Solutions[number - 1].Split(' '))
                    {
                        int[] cells = move.Split(',', '>').Select(int.Parse).ToArray();
                        if (cells.Length == 2)
                            board.Click(cells[0], cells[1]);
                        else
                            board.Drag(cells[0], cells[1], cells[2], cells[3]);
                    }
                    board.Frame(0, 0, false);
                    Assert.True(receptors.All(r => board.Lit(r.X, r.Y)), "Level " + number + " is not solved by its moves");
                }
            }
        }
    }
}
