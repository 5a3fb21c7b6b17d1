/*
 * Plays boards through TestGame's mouse frames, where cell (x, y) maps to pixel (32x+16, 32y+16),
 * the cell's middle, and HandMouse hands that mouse to MouseInputSystem. Each board is written in
 * the level format and freed at the end of its using block. After each move the tests check
 * positions, orientations, tints and which receptors are lit.
 */
using System.Collections.Generic;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using LudumDareTest2.Systems;
using Microsoft.Xna.Framework;
using Xunit;

namespace LudumDareTest2.Tests
{
    /// <summary>
    /// Playing with the mouse: the game's MouseInputSystem, AnimationSystem, EntanglementSystem
    /// and LaserSystem on boards the game loads and runs.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        private readonly TestGame game;

        public PlayTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void DraggedMirrorFollowsTheMouseAClickTurnsItAndAnOccupiedCellGreysItOut()
        {
            using (var board = new Board(game, "Drag", "L Laser Right", "M Mirror Right", "r LaserReceptor Up", "", "",
                "L    M", "", "  r"))
            {
                // In the grid text the laser is at (0,0), the mirror at (5,0) and the receptor at
                // (2,2).
                Entity mirror = board.At(5, 0);
                var mouse = game.Get<MouseInputSystem>("mouseInputSystem");
                // Pressing on the mirror's middle (176,16) and then holding over (80,16) drags it
                // to cell (2,0).
                game.Frame(5 * 32 + 16, 16, true);
                game.Frame(2 * 32 + 16, 16, true);
                Assert.Equal(new Vector3(2, 0, 0), Board.Placement(mirror).Position);
                // The vibration target is above zero while dragging, and letting go sets it back
                // to 0.
                Assert.True(Board.Get<float>(mouse, "vibrateVolumeTarget") > 0);
                game.Frame(2 * 32 + 16, 16, false);
                Assert.Equal(0, Board.Get<float>(mouse, "vibrateVolumeTarget"));
                // Facing Right, the mirror lets the beam pass through, so the receptor below stays
                // dark.
                Assert.False(board.Lit(2, 2));

                // Two clicks: two animated quarter turns, to facing left, which sends the beam down.
                game.MakeMoves("2,0");
                // After the first click and its 30 waiting frames the quarter turn is done: the
                // orientation is 1 and the Animation component has been removed.
                Assert.Equal(1, Board.Placement(mirror).IntegerOrientation);
                Assert.Null(mirror.GetComponent(ComponentTypeIds.Animation));
                game.MakeMoves("2,0");
                Assert.Equal(180, Board.Placement(mirror).OrientationAngle);
                Assert.True(board.Lit(2, 2));

                // Dropping the mirror on the laser's occupied cell tints it SlateGray, and the
                // beam no longer reaches the receptor.
                game.MakeMoves("2,0>0,0");
                var aspect = (Aspect)mirror.GetComponent(ComponentTypeIds.Aspect);
                Assert.Equal(Color.SlateGray, aspect.Tint);
                Assert.False(board.Lit(2, 2));
            }
        }

        [Fact]
        public void EntangledPartnersFollowWhicheverEndIsMovedOrTurned()
        {
            using (var board = new Board(game, "Entangle", "a Mirror Right", "b Mirror Right", "c LaserFilter Right", "d LaserFilter Right", "",
                "Entangle a b Orientation 1 Position HVF", "Entangle c d Position HF V", "",
                "a      b", "c", "", "", "", "       d"))
            {
                // The a and b pair is linked by orientation and position, the c and d pair by
                // position only.
                Entity a = board.At(0, 0), b = board.At(7, 0), c = board.At(0, 1), d = board.At(7, 5);

                // Moving a from (0,0) to (2,1) puts b at (2,4). Moving c to (3,2) puts d at (4,2),
                // and moving d on to (6,3) brings c to (1,3), so either end drives the other.
                game.MakeMoves("0,0>2,1");
                Assert.Equal(new Vector3(2, 4, 0), Board.Placement(b).Position);
                game.MakeMoves("0,1>3,2");
                Assert.Equal(new Vector3(4, 2, 0), Board.Placement(d).Position);
                game.MakeMoves("4,2>6,3");
                Assert.Equal(new Vector3(1, 3, 0), Board.Placement(c).Position);

                // Clicking a turns a to 90 and b to 180; clicking b then takes b to 270 and a to
                // 180.
                game.MakeMoves("2,1");
                Assert.Equal(90, Board.Placement(a).OrientationAngle);
                Assert.Equal(180, Board.Placement(b).OrientationAngle);
                game.MakeMoves("2,4");
                Assert.Equal(270, Board.Placement(b).OrientationAngle);
                Assert.Equal(180, Board.Placement(a).OrientationAngle);

                // Each end draws its links: a and b two each, c and d one each.
                Assert.Equal(12, Board.Get<List<Vector2>>(game.Get<EntanglementSystem>("entanglementSystem"), "linkPoints").Count);
            }
        }
    }
}
