/*
 * Shows the party's funds as a gold "GP" label with the amount right-aligned beside it, titled
 * FUNDS. Setting Gold redraws only when the amount really changes, so setting it every frame costs
 * nothing extra.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
    public class WindowGold : Window
    {
        private int gold;
        public int Gold {
            set {
                if (value != gold) {
                    gold = value;
                    Refresh ();
                }
            }
        }
        public WindowGold(Game game, int x, int y, int gold) : base(game, x, y, 104, 24)
        {
            this.title = "FUNDS";
            this.gold = gold;
        }
        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The 104-pixel content width is split: the label takes 4 to 28 and the number 32 to
            // 100.
            Rectangle rectangle = new Rectangle (4, 0, 24, 24);
            DrawText(spriteBatch, systemFont, "GP", rectangle, Microsoft.Xna.Framework.Color.Gold, textBorderColor, 0.1f);

            rectangle = new Rectangle (32, 0, 68, 24);
            // The shared string builder is cleared before each use so the old amount is not kept.
            sb.Length = 0;
            sb.AppendNumber(gold);
            DrawText (spriteBatch, numbersFont, sb.ToString(), rectangle, textColor, textBorderColor, 0.1f, TextAlign.Right);
        }
    }
}
