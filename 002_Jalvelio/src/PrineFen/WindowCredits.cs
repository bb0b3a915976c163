/*
 * Shows a fixed list of lines centred, one per 30-pixel row, in a window whose height is the line
 * count times 30; the list is copied when the window is built, so later changes to the caller's
 * list are not shown.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
    class WindowCredits : Window
    {
        List<string> text;
        public WindowCredits(Game game, int x, int y, int width, List<string> text) : base(game, x, y, width, text.Count * 30)
        {
            this.text = new List<string> (text);
        }
        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            for (int i = 0; i < text.Count; ++i) {
                Rectangle rectangle = new Rectangle (0, i * 30, innerWidth, 30);
                DrawText (spriteBatch, font, text[i], rectangle, textColor, textBorderColor, 0.1f, TextAlign.Center);
            }
        }
    }
}
