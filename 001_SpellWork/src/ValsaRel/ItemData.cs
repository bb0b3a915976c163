/*
 * Describes an item with a name, icon file name, description and price.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class ItemData
    {
        public int id;
        public string name;
        public string iconName;
        /// <summary>
        /// Not serialized; stays null until code assigns it.
        /// </summary>
        [ContentSerializerIgnore]
        public Texture2D icon;
        public string description;
        public int price;

        public ItemData()
        {

        }
    }
}
