/*
 * Asks whether to recruit a character, showing the funds passed in and the recruit's cost in a
 * header above two choices, Confirm at index 0 and Cancel at index 1. Funds and recruit are fixed
 * at construction, so other values need a new window.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace PrineFen
{
    class WindowConfirmRecruit : WindowSelectable
    {
        Character recruit;
        int gold;
        Texture2D rankIcon;
        int textMargin = 4;
        public WindowConfirmRecruit(Game game, int x, int y, Character recruit, int gold)
            : base(game, x, y, 240, 140, 240, 30, 1, 2, 52)
        {
            this.recruit = recruit;
            this.gold = gold;
            Z += 10000;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            rankIcon = Game.Content.Load<Texture2D>("Resources/Pictures/star");
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            // Two header rows of 24 px, each split into a 60 px label, a 156 px right-aligned
            // number and a 24 px "GP" tag; 60 + 156 + 24 = 240, the window width passed to the
            // base.
            Rectangle rect11 = new Rectangle(0, 0, 60, 24);
            Rectangle rect12 = new Rectangle(60, 0, 156, 24);
            Rectangle rect13 = new Rectangle(216, 0, 24, 24);

            Rectangle rect21 = new Rectangle(0, 24, 60, 24);
            Rectangle rect22 = new Rectangle(60, 24, 156, 24);
            Rectangle rect23 = new Rectangle(216, 24, 24, 24);

            DrawText(spriteBatch, systemFont, "Funds", rect11, systemColor, systemBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(gold);
            DrawText(spriteBatch, numbersFont, sb.ToString(), rect12, textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, "GP", rect13, Color.Gold, textBorderColor, 0.1f, TextAlign.Right);

            DrawText(spriteBatch, systemFont, "Cost", rect21, systemColor, systemBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(recruit.Cost);
            DrawText(spriteBatch, numbersFont, sb.ToString(), rect22, textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, "GP", rect23, Color.Gold, textBorderColor, 0.1f, TextAlign.Right);

            // The line at y 48 sits just under the two 24 px rows.
            DrawHLine(spriteBatch, 48);
        }
        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int x = columnWidth * (i % columns);
            int y = rowHeight * (i / columns);
            // Only index 0 reads "Confirm"; any other index reads "Cancel", and ItemCount keeps
            // the indexes at 0 and 1.
            string text = i == 0 ? "Confirm" : "Cancel";
            
            // The text starts past the indicator and textMargin, and its width loses those plus
            // cursorLeftMargin.
            Rectangle rect = new Rectangle(x + indicatorSize + textMargin, y, columnWidth - indicatorSize - textMargin - cursorLeftMargin, rowHeight - cursorBottomMargin);
            DrawText(spriteBatch, font, text, rect, textColor, textBorderColor, 0.1f);
        }

        protected override int ItemCount()
        {
            return 2;
        }
    }
}
