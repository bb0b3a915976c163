/*
 * Selectable window that lays out the parties side by side in one row, one column per party. Each
 * party gets a panel showing its name, gold, character count, and up to five characters with face,
 * name, class and level. Party returns the highlighted party, or null when Index is -1. Assigning
 * Parties swaps the list, sets the column count, makes a new render target and refreshes.
 * ItemCount reports one item per party.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowPartySelect : WindowSelectable
    {

        List<Party> parties;
        public Party Party
        {
            get
            {
                if (Index > -1)
                    return parties[Index];
                else
                    return null;
            }
        }
        public List<Party> Parties { set {
            parties = value;
            // One column per party keeps everything on a single row: four parties need four
            // columns, and the row index i / columns stays 0.
            columns = parties.Count;
            // NewRenderTarget runs before Refresh, so the redraw goes to the newly made target.
            NewRenderTarget();
            Refresh();
        } }

        protected Texture2D skinSelectedPanel;

        public WindowPartySelect(Game game, int x, int y, List<Party> parties)
            : base(game, x, y, 960, 300, 240, 300, parties.Count, 1, 0)
        {
            this.parties = parties;
            hideCursor = true;
            HideIndicatorWhenNotActive();
            indicatorSize = 24;
            title = "TEAMS";
        }
        protected override void LoadContent()
        {
            base.LoadContent();

            skinSelectedPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/selected");
        }

        protected override void DrawItemOnContents(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, int i)
        {
            // This is the item's position within the contents. With columnWidth 240, item 2 starts
            // at x = 480. The panel leaves the first indicatorSize pixels of each column free.
            int ix = (i % columns) * columnWidth;
            int iy = (i / columns) * rowHeight;

            // Disabled parties use the selected-panel skin at depth 0.5. Other parties are blue
            // only when the window is active and the item is the current index, and brown
            // otherwise.
            if (disabledItems[i])
                DrawFrame(spriteBatch, new Rectangle(ix + indicatorSize, iy, columnWidth - indicatorSize, rowHeight), skinSelectedPanel, 0.5f);
            else
                DrawFrame(spriteBatch, new Rectangle(ix + indicatorSize, iy, columnWidth - indicatorSize, rowHeight), Active && i == Index ? skinTransparentBluePanel : skinTransparentBrownPanel, 0.05f);

            Party party = parties[i];

            // Party name
            Rectangle rect = new Rectangle(ix + indicatorSize + 12, iy + 12, columnWidth - indicatorSize - 24, 24);
            DrawText(spriteBatch, font, party.name, rect, textColor, textBorderColor, 0.1f);

            // Gp
            rect = new Rectangle(ix + indicatorSize + 12, iy + 12 + 24, 30, 24);
            DrawText(spriteBatch, font, "GP", rect, Color.Gold, textBorderColor, 0.1f);

            // Gold
            rect = new Rectangle(ix + indicatorSize + 12 + 30, iy + 12 + 24, 160, 24);
            DrawText(spriteBatch, numbersFont, party.gold.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);

            // Characters
            rect = new Rectangle(ix + indicatorSize + 12, iy + 12 + 48, 100, 24);
            DrawText(spriteBatch, systemFont, "CHARACTERS", rect, systemColor, systemBorderColor, 0.1f);

            // # of them
            rect = new Rectangle(ix + indicatorSize + 12 + 100, iy + 12 + 48, 90, 24);
            // The count includes every character, while the faces below stop at five.
            DrawText(spriteBatch, numbersFont, party.characters.Count.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);

            // Character faces
            for (int ic = 0; ic < party.characters.Count && ic < 5; ic++)
            {
                
                Character c = party.characters[ic];

                Rectangle faceRect = new Rectangle(24, 0, 40, 40); // width of 40 to put in a 40x40 square
                Rectangle nameRect = new Rectangle(66, 0, 118, 20);
                Rectangle classRect = new Rectangle(66, 20, 110, 16);
                Rectangle lvlTextRect = new Rectangle(178, 20, 16, 16);
                Rectangle lvlRect = new Rectangle(194, 20, 20, 16);

                // Each character row starts 86 pixels below the item top (36 + 50) and steps down
                // 40 pixels, so the third character (ic = 2) sits at 166. ix resets to the
                // column's x plus 12, without the indicator offset, so the face lands at column x
                // + 36.
                iy = (i / columns) * rowHeight + 36 ;
                ix = ((i % columns) * columnWidth) + 12;
                iy += 50 + ic * 40;

                // face
                rect = new Rectangle(ix + faceRect.X, iy + faceRect.Y, faceRect.Width, faceRect.Height);
                // The whole face texture is scaled into the 40x40 square, whatever its size.
                Rectangle sourceRect = new Rectangle(0, 0, c.Face.Width, c.Face.Height);
                spriteBatch.Draw(c.Face, rect, sourceRect, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

                // name
                rect = new Rectangle(ix + nameRect.X, iy + nameRect.Y, nameRect.Width, nameRect.Height);
                DrawText(spriteBatch, font, c.name, rect, textColor, textBorderColor, 0.1f);

                // class
                rect = new Rectangle(ix + classRect.X, iy + classRect.Y, classRect.Width, classRect.Height);
                DrawText(spriteBatch, font, c.characterClass.name, rect, textColor, textBorderColor, 0.1f);

                // Lv
                rect = new Rectangle(ix + lvlTextRect.X, iy + lvlTextRect.Y, lvlTextRect.Width, lvlTextRect.Height);
                DrawText(spriteBatch, font, "Lv", rect, systemColor, systemBorderColor, 0.1f);

                // level
                rect = new Rectangle(ix + lvlRect.X, iy + lvlRect.Y, lvlRect.Width, lvlRect.Height);
                DrawText(spriteBatch, numbersFont, c.level.ToString(), rect, textColor, textBorderColor, 0.1f, TextAlign.Right);
            }
        }

        protected override int ItemCount()
        {
            return parties.Count;
        }
    }
}
