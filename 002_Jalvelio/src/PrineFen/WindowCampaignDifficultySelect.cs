/*
 * Draws a three-entry difficulty list, where each entry is a framed panel with the fixed labels
 * "Level" and "Conditions" on the left and the difficulty name and its two condition lines on the
 * right. The constructor, the switch in DrawItemOnContents and ItemCount all assume exactly three
 * rows, so they must change together.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
    class WindowCampaignDifficultySelect : WindowSelectable
    {
        const int COLUMN_WIDTH = 600;
        const int ROW_HEIGHT = 84;

        /// <summary>
        /// The height is ROW_HEIGHT * 3 = 252, which fits exactly three 84-pixel rows. The cursor
        /// is hidden because the panel colour marks the chosen entry instead.
        /// </summary>
        public WindowCampaignDifficultySelect(Game game, int x, int y) : base(game, x, y, COLUMN_WIDTH, ROW_HEIGHT * 3, COLUMN_WIDTH, ROW_HEIGHT, 1, 3, 0)
        {
            title = "SELECT DIFFICULTY";
            hideCursor = true;
        }


        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Position comes from the item index; for example, if ColumnCount is 1, item 2 lands
            // at x 0 and y 2 * 84 = 168.
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);
            // The frame is inset by indicatorSize on the left, and it turns blue only when the
            // window is Active and this item is the current Index.
            DrawFrame(spriteBatch, new Rectangle(x + indicatorSize, y, columnWidth - indicatorSize, rowHeight), (Active && i == Index) ? skinTransparentBluePanel : skinTransparentBrownPanel);

					// The two left-hand labels sit 24 pixels apart, in a 120-pixel-wide column.
					Rectangle r1 = new Rectangle(x + indicatorSize + 6, y + 8, 120, 18);
                    Rectangle r2 = new Rectangle(x + indicatorSize + 6, y + 8 + 24, 120, 18);

					DrawText(spriteBatch, systemFont, "Level", r1, systemColor, Window.textBorderColor);
                    DrawText(spriteBatch, systemFont, "Conditions", r2, systemColor, Window.textBorderColor);
                    // The right-hand column starts 120 pixels further in and takes the remaining
                    // width, with text lines at offsets 6, 30 and 54, so the last one ends at 78,
                    // inside the 84-pixel row.
                    Rectangle r3 = new Rectangle(x + indicatorSize + 6 + 120, y + 6, columnWidth - indicatorSize - 6 - 120, 24);
                    Rectangle r4 = new Rectangle(x + indicatorSize + 6 + 120, y + 6 + 24, columnWidth - indicatorSize - 6 - 120, 24);
                    Rectangle r5 = new Rectangle(x + indicatorSize + 6 + 120, y + 6 + 48, columnWidth - indicatorSize - 6 - 120, 24);
                    // Only indices 0 to 2 get text, which matches ItemCount; any other index would
                    // draw just the frame and the labels.
                    switch (i)
                    {
                        case 0:
                            // The name takes the selected colour whenever i equals Index, even
                            // while the window is inactive, unlike the frame.
                            DrawText(spriteBatch, font, "EASY", r3, (i == Index) ? selectedTextColor : textColor, textBorderColor);
                            DrawText(spriteBatch, font, "Enemy levels are fixed.", r4, textColor, textBorderColor);
                            DrawText(spriteBatch, font, "Low ambush probability.", r5, textColor, textBorderColor);
                            break;
                        case 1:
                            DrawText(spriteBatch, font, "MEDIUM", r3, (i == Index) ? selectedTextColor : textColor, textBorderColor);
                            DrawText(spriteBatch, font, "Enemy levels grow with time.", r4, textColor, textBorderColor);
                            DrawText(spriteBatch, font, "Medium ambush probability.", r5, textColor, textBorderColor);
                            break;
                        case 2:
                            DrawText(spriteBatch, font, "HARD", r3, (i == Index) ? selectedTextColor : textColor, textBorderColor);
                            DrawText(spriteBatch, font, "Enemy levels grow with time. High ambush probability.", r4, textColor, textBorderColor);
                            DrawText(spriteBatch, font, "Permanent death.", r5, textColor, textBorderColor);
                            break;
                    }
        }


        /// <summary>
        /// This count must stay in step with the three switch cases and the constructor's height.
        /// </summary>
        protected override int ItemCount()
        {
            return 3;
        }

    }
}
