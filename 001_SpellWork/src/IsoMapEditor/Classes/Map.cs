/*
 * Plain data for a stored map: its size, tileset, validation flag and one flat array of MapTile
 * entries giving each entry's cell, height, tile, spawn alliance and orientation.
 */
namespace IsoMapEditor.Classes
{
    public class Map
    {
        public int id;
        public string name;
        public bool validated;
        public int tilesetId;
        public int width;
        public int height;
        public MapTile[] maptiles; // index y * width + x

        public Map()
        {

        }
    }

    public class MapTile
    {
        public int X;
        public int Y;
        public int Height;
        public int TileId;
        public int TeamId; // -1: no spawn point, else the alliance spawning here
        public int Orientation;

        public MapTile()
        {

        }

        /// <summary>
        /// Height, TileId, TeamId and Orientation stay 0, and GameMap reads TeamId 0 as a spawn
        /// point for alliance 0, so an entry without a spawn point needs TeamId -1.
        /// </summary>
        public MapTile(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
