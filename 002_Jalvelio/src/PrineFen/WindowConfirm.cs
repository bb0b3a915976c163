/*
 * A confirmation window that starts hidden and shows a message above a single row of choices. Each
 * string in the text list is drawn centered on its own row in the header area, and each option is
 * drawn centered in its own equal-width column below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
    class WindowConfirm : WindowSelectable
    {
        List<string> text;
        List<string> options;
        public List<string> Text
        {
            set
            {
                text = value;
                Refresh();
            }
        }
        private int textMargin = 4;

        /// <summary>
        /// Height is one 30-pixel row per text line plus one for the options, and the options split
        /// the width evenly. For example, width 300 with two lines and three options gives height
        /// 90 and 100-pixel columns.
        /// </summary>
        public WindowConfirm(Game game, int x, int y, int width, List<string> text, List<string> options)
            : base(game, x, y, width, (text.Count + 1)*30,
                width / options.Count, 30,
                options.Count, 1, text.Count * 30)
        {
            // Both lists are copied, so later changes to the caller's lists don't reach the
            // window.
            this.text = new List<string>(text);
            this.options = new List<string>(options);

            Visible = false;

            Z += 10000;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            skinBackground = Game.Content.Load<Texture2D>(
                "Resources/HUD/Windows/wndw_half_bg_vertical_light");
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            base.DrawOnHeaderContents(spriteBatch);
            for (int i = 0; i < text.Count; i++)
            {
                Rectangle textRect = new Rectangle(0, i * rowHeight, innerWidth, rowHeight);
                DrawText(spriteBatch, font, text[i], textRect, textColor, textBorderColor, .1f, 
                    TextAlign.Center);
            }
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // The column is i % columns and the row is i / columns.
            int x = (i % columns) * columnWidth;
            int y = (i / columns) * rowHeight;

            Color c = (IsItemEnabled(i) ? textColor : disabledColor);
            // The text area starts past the indicator and margin so the label doesn't overlap the
            // indicator.
            Rectangle rect = new Rectangle(x + indicatorSize + textMargin, y,
                columnWidth - (indicatorSize + textMargin), rowHeight);
            DrawText(spriteBatch, font, options[i], rect, c, textBorderColor, .1f, 
                TextAlign.Center);
        }

        protected override int ItemCount()
        {
            return options.Count;
        }
    }
}
