/*
 * Pairs a texture with a text string as one value, both set together through the constructor.
 */
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    public struct CommandHelp
    {
        public Texture2D Image;
        public string Text;

        public CommandHelp(Texture2D image, string text)
        {
            Image = image;
            Text = text;
        }
    }
}
