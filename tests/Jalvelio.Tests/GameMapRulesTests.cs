using System;
using System.Collections.Generic;
using System.Linq;
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework;
using PrineFen;
using ValsaRel;
using Xunit;

namespace JalvelioTests
{
    // The rules the battle and its AI ask of GameMap, on a small map built here:
    // tile 0 is open ground, tile 1 a tall wall that nobody can cross or see through.
    [Collection("Game")]
    public class GameMapRulesTests
    {
        const int Ground = 0, Wall = 1;
        readonly GameFixture fixture;

        public GameMapRulesTests(GameFixture fixture) { this.fixture = fixture; }

        // rows of '.' (ground, height 0), '#' (wall), or a digit (ground of that height)
        GameMap MakeMap(params string[] rows)
        {
            var tileset = new TilesetData { id = 0, name = "test", tiles = new List<TileData>
            {
                new TileData { id = Ground, filename = "ground.png", frames = 1, orientations = 1, passable = true, width = 1, height = 1 },
                new TileData { id = Wall, filename = "wall.png", frames = 1, orientations = 1, passable = false, tall = true, width = 1, height = 1 },
            } };
            int width = rows[0].Length, height = rows.Length;
            var map = new Map { id = 1, name = "test", tilesetId = 0, width = width, height = height, maptiles = new MapTile[width * height] };
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    char c = rows[y][x];
                    // The tiles are stored row by row at y * width + x. A digit gives its height,
                    // so '3' - '0' = 3. TeamId -1 puts no team's start on any tile.
                    map.maptiles[y * width + x] = new MapTile(x, y) { TileId = c == '#' ? Wall : Ground, Height = char.IsDigit(c) ? c - '0' : 0, TeamId = -1 };
                }
            return new GameMap(fixture.Game, map, tileset, null);
        }

        Character MakeFighter()
        {
            var db = fixture.Game.db;
            var character = db.GenerateRecruit(new HTRandom(7), 900, 0, 1, 0);
            var party = new Party(new HTRandom(7), fixture.Game);
            party.AddCharacter(character);
            new Alliance { id = 0, parties = new List<Party>() }.AddParty(party);
            return character;
        }

        /// <summary>
        /// Distance is counted in steps, |dx| + |dy|, so (0,0) to (1,1) is 2 steps.
        /// </summary>
        [Theory]
        [InlineData(1, 1, 0, 0, 1, 0, true)]    // adjacent
        [InlineData(1, 1, 0, 0, 2, 0, false)]   // beyond the maximum
        [InlineData(2, 3, 0, 0, 1, 1, true)]    // within [min, max] (diagonal tile = 2 steps)
        [InlineData(2, 3, 0, 0, 1, 0, false)]   // closer than the minimum
        public void AttackRangeCountsStepsWithinTheWeaponsRange(int min, int max, int fx, int fy, int tx, int ty, bool ok)
        {
            var weapon = new WeaponData { minRange = min, maxRange = max };
            Assert.Equal(ok, GameMap.AttackRangeCheckOk(weapon, new Point(fx, fy), new Point(tx, ty)));
        }

        [Fact]
        public void AttackHeightAndLineOfSight()
        {
            var fighter = MakeFighter();
            // The jump adds to the upward reach only for a fighter with a jump attack.
            int up = fighter.MaxAttackHeight + (fighter.HasJumpAttack ? fighter.Jump : 0);
            int down = fighter.MinAttackHeight;
            // The heights are written into the map as single digits, so up + 1 must stay at 9 or
            // less.
            Assert.InRange(up, 0, 8);
            Assert.InRange(down, 0, 8);
            var map = MakeMap(
                "." + up + (up + 1) + ".",
                "....",
                ".#..",
                "....");
            // (1,0) is exactly at the reach and (2,0) one above it. Together they pin the limit as
            // inclusive.
            Assert.True(map.AttackHeightCheckOk(fighter, new Point(0, 0), new Point(1, 0)));
            Assert.False(map.AttackHeightCheckOk(fighter, new Point(0, 0), new Point(2, 0)));
            // looking down: from the raised tile to the ground
            Assert.Equal(up + 1 <= down, map.AttackHeightCheckOk(fighter, new Point(2, 0), new Point(3, 0)));

            // the wall at (1,2) blocks the straight line (1,1)-(1,3), not (0,1)-(0,3) beside it
            Assert.False(map.AttackObstacleCheckOk(new Point(1, 1), new Point(1, 3)));
            // The open column beside the wall shows that only the tile on the line blocks it.
            Assert.True(map.AttackObstacleCheckOk(new Point(0, 1), new Point(0, 3)));
        }

        [Fact]
        public void PathGoesAroundAWallAndIsEmptyWhenWalledIn()
        {
            var fighter = MakeFighter();
            var map = MakeMap(
                ".....",
                ".###.",
                ".....",
                "##...",
                ".#...");
            // The wall in row 1 covers x 1 to 3, so the shortest way round goes by column 0 or
            // column 4.
            var path = map.PathFromTo(fighter, new Point(2, 0), new Point(2, 2), new Point(-1, -1), new List<Point>());
            // around the wall: 2 + 2 + 2 steps, start and end included
            Assert.Equal(7, path.Count);
            Assert.Equal(new Point(2, 0), path.First());
            Assert.Equal(new Point(2, 2), path.Last());
            for (int i = 1; i < path.Count; i++)
            {
                // Each move is one orthogonal step onto a walkable tile; there are no diagonal
                // moves.
                Assert.Equal(1, Math.Abs(path[i - 1].X - path[i].X) + Math.Abs(path[i - 1].Y - path[i].Y));
                Assert.True(map.IsPositionWalkable(path[i]));
            }

            // (0,4) is shut in by walls and the map's edges
            Assert.Empty(map.PathFromTo(fighter, new Point(0, 4), new Point(2, 2), new Point(-1, -1), new List<Point>()));
        }

        [Fact]
        public void ReachableTilesStopAtAHeightStepBeyondTheJump()
        {
            var fighter = MakeFighter();
            int jump = fighter.Jump;
            // The upper bound keeps jump + 1 a single digit in the map rows.
            Assert.InRange(jump, 1, 8);
            var map = MakeMap(
                "." + jump + ".",
                "...",
                (jump + 1) + "..");
            // A reach of 1 from the centre takes in the four neighbours, including one raised by
            // exactly the jump, and nothing diagonal.
            var reachable = map.GetPointsWithinDistance(fighter, new Point(1, 1), new Point(-1, -1), new List<Point>(), 1);
            Assert.Contains(new Point(1, 0), reachable);    // a step up of exactly the jump
            Assert.Contains(new Point(0, 1), reachable);
            Assert.DoesNotContain(new Point(0, 0), reachable);    // two steps away

            // From (0,1), the tile (0,2) lies jump + 1 higher and is refused. (1,2) is at ground
            // level and can be reached around it.
            reachable = map.GetPointsWithinDistance(fighter, new Point(0, 1), new Point(-1, -1), new List<Point>(), 3);
            Assert.DoesNotContain(new Point(0, 2), reachable);    // one step beyond the jump
            Assert.Contains(new Point(1, 2), reachable);
        }

        // The battle's camera jumps to its target at Instant speed, then keeps it when it goes Fast.
        [Fact]
        public void TheCameraStaysOnItsTargetWhenItsSpeedChangesAfterAnInstantMove()
        {
            // The test supplies two frames of 16 ms each.
            var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
            var camera = new Camera(new Point(640, 360), new Point(0, 0)) { speed = CameraSpeed.Instant };
            camera.TargetLocation = new Point(400, 200);
            camera.Update(frame);
            // Changing the speed after the instant jump must not move the camera away from the
            // target it has reached.
            camera.speed = CameraSpeed.Fast;
            camera.Update(frame);
            Assert.Equal(new Point(400, 200), camera.PointedLocation);
        }
    }
}
