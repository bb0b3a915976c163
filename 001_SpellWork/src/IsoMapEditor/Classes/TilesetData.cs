/*
 * Groups tile definitions under a tileset name and id, with a lookup of a tile by its id.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace IsoMapEditor.Classes
{
    public class TilesetData
    {
        public List<TileData> tiles;
        public string name;
        public int id;

        public TilesetData()
        {

        }

        /// <summary>
        /// Linear scan that returns the first tile whose id matches, or null; expects tiles to be
        /// non-null.
        /// </summary>
        public TileData Tile(int id)
        {
            for (var a = 0; a < tiles.Count; a++)
            {
                if (this.tiles[a].id == id) return tiles[a];
            }

            return null;
        }
    }
}
