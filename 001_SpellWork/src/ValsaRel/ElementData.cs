/*
 * Gives an element its display name and icon file name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class ElementData
    {
        public Element element;
        public string name;
        public string iconName;
        /// <summary>
        /// Not read from content; stays null until code assigns it.
        /// </summary>
        [ContentSerializerIgnore]
        public Texture2D icon;

        public ElementData()
        {

        }
    }
}
