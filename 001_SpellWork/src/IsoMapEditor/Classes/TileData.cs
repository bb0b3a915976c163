/*
 * Holds one tile's image file, animation layout, drawing offset, size and flags as read by the XNA
 * content serializer; optional fields left out of the data keep whatever the constructor set.
 */
using Microsoft.Xna.Framework.Content;

namespace IsoMapEditor.Classes
{
    public class TileData
    {
        public string filename;
        public int frames;
        public int orientations;
        public int animationSpeed;

        [ContentSerializer(Optional = true)]
        public int animationRows;
        public int ox, oy;
        public bool passable;

        [ContentSerializer(Optional = true)]
        public bool tall;
        [ContentSerializer(Optional = true)]
        public bool ceiling;
        public int width;
        public int height;

        [ContentSerializer(Optional = true)]
        public int layer;
        [ContentSerializer(Optional = true)]
        public int id;

        public TileData()
        {
            // Gives an omitted animationRows the value 1 instead of 0.
            animationRows = 1;
        }
    }
}
