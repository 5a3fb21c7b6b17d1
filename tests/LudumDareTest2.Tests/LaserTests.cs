using System.Threading;
using LudumDareTest2.Systems;
using Xunit;

namespace LudumDareTest2.Tests
{
    /// <summary>
    /// The beam rules of LaserSystem, on boards the game loads and runs.
    /// </summary>
    [Collection("Game")]
    public class LaserTests
    {
        private readonly GameFixture fixture;

        public LaserTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        private Board Load(params string[] lines)
        {
            var board = new Board(fixture.Game, lines);
            fixture.Game.Step();
            return board;
        }

        [Theory]
        [InlineData("Left", "down")]   // enters the face it points to, leaves by the side face
        [InlineData("Up", "up")]       // enters the side face, leaves by the face it points to
        [InlineData("Right", "on")]    // the back: the beam passes straight through
        public void MirrorTurnsBeamsEnteringItsTwoFaces(string mirror, string expected)
        {
            using (var board = Load("Mirror", "L Laser Right", "M Mirror " + mirror,
                "u LaserReceptor Down", "d LaserReceptor Up", "s LaserReceptor Left", "", "",
                "  u", "L M s", "  d"))
            {
                Assert.Equal(expected == "up", board.Lit(2, 0));
                Assert.Equal(expected == "down", board.Lit(2, 2));
                Assert.Equal(expected == "on", board.Lit(4, 1));
            }
        }

        [Fact]
        public void BeamInAClosedLoopOfMirrorsIsTracedOnce()
        {
            // The beam passes straight through the back of A; then B, C, D and A turn it round and
            // round.
            using (var board = new Board(fixture.Game, "Loop", "L Laser Right", "A Mirror Down", "B Mirror Left",
                "C Mirror Up", "D Mirror Right", "", "", "LA  B", "", "", " D  C"))
            {
                var trace = new Thread(() => fixture.Game.Get<LaserSystem>("laserSystem").ProcessEntities()) { IsBackground = true };
                trace.Start();
                Assert.True(trace.Join(10000));
            }
        }

        [Fact]
        public void FilterKeepsItsChannelsOnlyAlongItsAxis()
        {
            using (var along = Load("Filter", "L Laser Right", "F LaserFilter Right R", "r LaserReceptor Left R", "", "", "LFr"))
            {
                Assert.True(along.Lit(2, 0));
            }
            using (var across = Load("Filter", "L Laser Right", "F LaserFilter Down R", "r LaserReceptor Left R", "", "", "LFr"))
            {
                Assert.False(across.Lit(2, 0));
            }
        }

        [Fact]
        public void BrickTakesAwayItsFullChannels()
        {
            using (var green = Load("Brick", "L Laser Right", "B Brick Right G", "r LaserReceptor Left RB", "", "", "LBr"))
            {
                Assert.True(green.Lit(2, 0));
            }
            using (var white = Load("Brick", "L Laser Right", "B Brick", "r LaserReceptor Left", "", "", "LBr"))
            {
                Assert.False(white.Lit(2, 0));
            }
        }

        [Fact]
        public void ReceptorTakesOnlyBeamsItFacesAndOnlyItsExactColour()
        {
            // The red and the green beams meet at the mirror and both reach the yellow receptor;
            // the first receptor faces away and lets them through.
            using (var board = Load("Receptor", "R Laser Right R", "G Laser Down G", "M Mirror Right",
                "a LaserReceptor Right", "y LaserReceptor Left RG", "", "",
                "  G", "R May"))
            {
                Assert.True(board.Lit(4, 1));
                Assert.False(board.Lit(3, 1));
            }
            using (var white = Load("Receptor", "L Laser Right", "r LaserReceptor Left R", "", "", "Lr"))
            {
                Assert.False(white.Lit(1, 0));
            }
        }
    }
}
