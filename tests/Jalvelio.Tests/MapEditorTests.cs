using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using IsoMapEditor.Classes;
using Microsoft.Xna.Framework;
using PrineFen;
using Xunit;

namespace JalvelioTests
{
    /// <summary>
    /// This runs the real game in a child process through GameRun, so it does not use the shared
    /// fixture.
    /// </summary>
    public class MapEditorTests
    {
        // Presses are held one tick: under load a longer press repeats in the menus.
        const string ToEditor = @"
scene SceneTitle
wait 150
hold Start 1
scene SceneMainMenu
wait 60
hold Down 1
hold Down 1
hold Down 1
hold Down 1
wait 5
hold A 1
scene SceneMapEditor
wait 60
";
        // New, width 13 x height 12; tile window: Stone (id 2); on the map: raise the cursor's tile twice, place; save and leave.
        const string NewMap = ToEditor + @"
hold A 1
wait 20
hold Down 1
hold Right 1
wait 10
hold A 1
wait 30
hold Right 1
wait 10
hold A 1
wait 30
hold RB 1
wait 10
hold RB 1
wait 10
hold A 1
wait 20
hold B 1
wait 20
hold B 1
wait 60
hold B 1
wait 20
hold B 1
scene SceneMainMenu
wait 60
exit
";
        // Next start: Edit (enabled only with custom maps), open the first map, save it back;
        // then Copy the first built-in map (Meadow) and save it; leave.
        const string EditThenCopy = ToEditor + @"
hold Down 1
wait 10
hold A 1
wait 20
hold A 1
wait 40
hold B 1
wait 60
hold B 1
wait 20
hold Down 1
wait 10
hold A 1
wait 20
hold A 1
wait 40
hold B 1
wait 60
hold B 1
wait 20
hold B 1
scene SceneMainMenu
wait 60
exit
";

        /// <summary>
        /// The maps are read back with XmlSerializer, the same format the game saves them in.
        /// </summary>
        static List<Map> ReadMaps(GameRun run)
        {
            using (var reader = new StringReader(run.Read("maps.xml")))
                return (List<Map>)new XmlSerializer(typeof(List<Map>)).Deserialize(reader);
        }

        static void AssertEdited(Map map)
        {
            Assert.Equal(500, map.id);
            Assert.Equal(13, map.width);
            Assert.Equal(12, map.height);
            // The map is 13 wide, so its centre (6,6) is at index 6 * 13 + 6 = 84.
            MapTile cursor = map.maptiles[6 * map.width + 6];   // the cursor starts at the centre
            // Two raises give height 2. Stone has tile id 2.
            Assert.Equal(new[] { 6, 6, 2, 2 }, new[] { cursor.X, cursor.Y, cursor.Height, cursor.TileId });
            // Only the first width * height entries are the grid; any further tiles come after
            // them. Every grid tile except the cursor's must stay grass (1) at height 0.
            Assert.Equal(1, map.maptiles.Take(map.width * map.height).Count(t => t.Height != 0 || t.TileId != 1));
        }

        [Fact]
        public void NewMapIsSavedToMapsXmlAndEditedAndCopiedAfterTheNextStart()
        {
            var run = new GameRun();
            string output = run.Play(NewMap);
            Assert.DoesNotContain("not reached", output);
            Assert.Contains("exit: 0", output);
            // The first run saves exactly one map.
            AssertEdited(Assert.Single(ReadMaps(run)));

            output = run.Play(EditThenCopy);
            Assert.DoesNotContain("not reached", output);
            Assert.Contains("exit: 0", output);
            List<Map> maps = ReadMaps(run);
            // The edited map keeps the first place and id 500. The copy comes after it with id 501
            // and Meadow's name and size.
            Assert.Equal(2, maps.Count);
            AssertEdited(maps[0]);
            Assert.Equal(new object[] { 501, "Meadow", 10, 10 }, new object[] { maps[1].id, maps[1].name, maps[1].width, maps[1].height });
        }
    }

    // The editing rules, on a small map and tileset built here.
    [Collection("Game")]
    public class MapEditorRulesTests
    {
        readonly GameFixture fixture;

        public MapEditorRulesTests(GameFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// The ids are not contiguous (0, 1, 4). The rock lies on layer 1 and is two cells wide.
        /// </summary>
        static TilesetData Tileset()
        {
            // tileset 0's pictures; the rock here covers two cells
            return new TilesetData { id = 0, name = "test", tiles = new List<TileData>
            {
                new TileData { id = 0, filename = "Void.png", frames = 1, orientations = 1, width = 1, height = 1, layer = 0 },
                new TileData { id = 1, filename = "Grass.png", frames = 1, orientations = 1, passable = true, width = 1, height = 1, layer = 0 },
                new TileData { id = 4, filename = "Rock.png", frames = 1, orientations = 1, width = 2, height = 1, layer = 1 },
            } };
        }

        GameMap MakeMap(int width, int height, int startHeight)
        {
            var map = new Map { id = 500, name = "test", tilesetId = 0, width = width, height = height, maptiles = new MapTile[width * height] };
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    map.maptiles[y * width + x] = new MapTile(x, y) { TileId = 1, Height = startHeight, TeamId = -1 };
            return new GameMap(fixture.Game, map, Tileset(), null);
        }

        /// <summary>
        /// Heights stay within 0 to 30. A change past either bound leaves the value at that bound.
        /// </summary>
        [Theory]
        [InlineData(0, -1, 0)]     // not below the ground
        [InlineData(0, +1, 1)]
        [InlineData(29, +1, 30)]
        [InlineData(30, +1, 30)]   // not above the highest
        public void TerrainHeightStopsAtItsBounds(int start, int delta, int expected)
        {
            GameMap map = MakeMap(3, 3, start);
            map.SetTerrainHeight(new Point(1, 1), delta);
            Assert.Equal(expected, map.TerrainHeight(new Point(1, 1)));
            // UpdateMapData writes the height back into the map's tiles; index 1 * 3 + 1 = 4 is
            // the centre of a 3 x 3 map.
            Assert.Equal(expected, map.UpdateMapData().maptiles[1 * 3 + 1].Height);
        }

        // The editor places the selected piece (A) only when its whole turned footprint is on the map.
        [Theory]
        [InlineData(2, 1, 0, true)]    // covers (2,1),(3,1)
        [InlineData(3, 1, 0, false)]   // (4,1) is off the map
        [InlineData(3, 1, 2, true)]    // turned: covers (3,1),(2,1)
        [InlineData(0, 1, 2, false)]   // turned: (-1,1) is off the map
        [InlineData(1, 0, 1, false)]   // turned: (1,-1) is off the map
        public void PieceWhoseFootprintLeavesTheMapIsNotPlaced(int x, int y, int orientation, bool placed)
        {
            GameMap map = MakeMap(4, 3, 0);
            TilesetData tileset = Tileset();
            var editor = new SceneMapEditor(fixture.Game);
            Type type = typeof(SceneMapEditor);
            // WindowTileSelect is not public, so it is built through reflection from the game's
            // assembly.
            var tileWindow = Activator.CreateInstance(typeof(Jalvelio).Assembly.GetType("PrineFen.WindowTileSelect"), fixture.Game, 0, 0, tileset);
            ((GameComponent)tileWindow).Initialize();
            tileWindow.GetType().GetMethod("ChangeType").Invoke(tileWindow, null);   // the objects page: the rock
            // The editor's state lives in private fields. Setting them directly stands in for
            // cursor and window input.
            void Set(string field, object value) => type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, value);
            Set("gameMap", map);
            Set("tileSelectWindow", tileWindow);
            Set("currentTileset", tileset);
            Set("currentTile", new Point(x, y));
            Set("currentOrientation", orientation);

            // The editor asks AllPositionsInMap before SetMapObject; the same order is followed
            // here.
            bool fits = (bool)type.GetMethod("AllPositionsInMap", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, null);
            Assert.Equal(placed, fits);
            if (fits)
            {
                type.GetMethod("SetMapObject", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, null);
                // The ground tiles take the first 4 * 3 entries. The placed object must be the one
                // and only entry after them.
                MapTile rock = map.UpdateMapData().maptiles.Skip(4 * 3).Single();
                Assert.Equal(new[] { x, y, 4, orientation }, new[] { rock.X, rock.Y, rock.TileId, rock.Orientation });
            }
        }
    }
}
