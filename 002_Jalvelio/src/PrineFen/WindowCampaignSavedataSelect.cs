/*
 * Lists five save slots, one per 80-pixel row in a single 600-pixel column, for a list of campaign
 * save data. Slots with an entry show the save time, team name, difficulty label and a preview of
 * the home location's first stage map; slots past the end of the list show an empty-slot label.
 * Setting the list or the current entry redraws the window, and a set on an empty slot adds to the
 * list.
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
using ValsaRel;

namespace PrineFen
{
    class WindowCampaignSavedataSelect : WindowSelectable
    {
        /// <summary>
        /// Row width and height; the window is sized for exactly five rows of these.
        /// </summary>
        const int COLUMN_WIDTH = 600;
        const int ROW_HEIGHT = 80;

        /// <summary>
        /// Boxes are relative to a row's top-left corner and are offset by the row position when
        /// drawn.
        /// </summary>
        Rectangle imageRect = new Rectangle(34, 2, 176, 76);
        Rectangle timeBox = new Rectangle(212, 2, 386, 26);
        Rectangle partyNameBox = new Rectangle(212, 32, 382, 26);
        Rectangle difficultyBox = new Rectangle(518, 32, 80, 26);

        Rectangle destRect;

        List<CampaignSavedata> campaignsSavedataList;

        /// <summary>
        /// Entry in the highlighted slot, or null when that slot lies past the end of the list.
        /// </summary>
        public CampaignSavedata CampaignSavedata {
            get {
                if (Index < campaignsSavedataList.Count) {
                    return campaignsSavedataList[Index];
                } else {
                    return null;
                }
            }
            set {
                // A filled slot is replaced in place; otherwise the value is added to the end,
                // e.g. with 2 entries and Index 4 it becomes entry 2 and is drawn in the third
                // row.
                if (Index < campaignsSavedataList.Count) {
                    campaignsSavedataList[Index] = value;
                } else {
                    campaignsSavedataList.Add(value);
                }
                Refresh();
            }
        }

        public List<CampaignSavedata> CampaignsSavedataList {
            set {
                campaignsSavedataList = value;
                Refresh();
            }
        }

        /// <summary>
        /// Five rows of 80 give a 400-pixel-high window; the final 0 is passed to the base class
        /// unchanged.
        /// </summary>
        public WindowCampaignSavedataSelect(Game game, int x, int y, List<CampaignSavedata> campaignsSavedataList) : base(game, x, y, COLUMN_WIDTH, ROW_HEIGHT * 5, COLUMN_WIDTH, ROW_HEIGHT, 1, 5, 0)
        {
            this.campaignsSavedataList = campaignsSavedataList;
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // With one column x is always 0 and y is 80 times i, e.g. slot 3 starts at y = 240.
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);

            // The frame is blue only for the highlighted slot while the window is active; text
            // highlighting follows Index even when inactive.
            DrawFrame(spriteBatch, new Rectangle(x + indicatorSize, y, columnWidth - indicatorSize, rowHeight), Active && i == Index ? skinTransparentBluePanel : skinTransparentBrownPanel);

            if (i < campaignsSavedataList.Count) {
                CampaignSavedata campaignSavedata = campaignsSavedataList[i];


                destRect = new Rectangle(timeBox.X + x, timeBox.Y + y, timeBox.Width, timeBox.Height);
                DrawText(spriteBatch, font, campaignSavedata.saveTime.ToString(), destRect, i == Index ? selectedTextColor : textColor, textBorderColor, 0.1f);

                destRect = new Rectangle(partyNameBox.X + x, partyNameBox.Y + y, partyNameBox.Width, partyNameBox.Height);
                DrawText(spriteBatch, font, campaignSavedata.party.name, destRect, i == Index ? selectedTextColor : textColor, textBorderColor, 0.1f);

                destRect = new Rectangle(difficultyBox.X + x, difficultyBox.Y + y, difficultyBox.Width, difficultyBox.Height);
                string[] difficultyText = { "EASY", "MEDIUM", "HARD" };
                // The difficulty value is used as an index into three labels: 0 EASY, 1 MEDIUM, 2
                // HARD.
                DrawText(spriteBatch, font, difficultyText[campaignSavedata.difficulty], destRect, i == Index ? selectedTextColor : textColor, textBorderColor, 0.1f);

                destRect = new Rectangle(imageRect.X + x, imageRect.Y + y, imageRect.Width, imageRect.Height);
                LocationData location = ((Jalvelio)Game).db.LocationData(campaignSavedata.homeLocationId);
                // The preview always uses the home location's first stage.
                StageData stage = location.stages[0];
                Texture2D preview = ((Jalvelio)Game).db.MapPreview(stage.mapId);
                spriteBatch.Draw(preview, destRect, preview.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
            } else {
                destRect = new Rectangle(timeBox.X + x, timeBox.Y + y, timeBox.Width, timeBox.Height);
                DrawText(spriteBatch, font, "<Empty slot>", destRect, i == Index ? selectedTextColor : textColor, textBorderColor, 0.1f);
            }
        }

        /// <summary>
        /// Fixed at five so empty slots are drawn too, whatever the list length.
        /// </summary>
        protected override int ItemCount()
        {
            return 5;
        }
    }
}
