/*
 * Shows the end-of-battle results window: one 300-pixel column per alliance, or a single column
 * for the first alliance in a campaign battle. The constructor sizes the window to match and hides
 * it. LoadContent loads four shield textures and a banner. Every DrawOnContents call rebuilds the
 * whole layout for each column it draws. The column shows a panel, the alliance shield and a
 * header, then one row per party with its control icon, name and points shown as GUP. Below these
 * come gold and a prize list, taken from the winner or loser fields of the battle options
 * depending on whether the alliance was defeated. The banner is drawn only for an alliance that
 * was not defeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


using ValsaRel;

namespace PrineFen
{
    class WindowResults : Window
    {
        private List<Alliance> alliances;
        private BattleOptions options;

        private List<Texture2D> AllianceShields;
        private Texture2D banner;

        /// <summary>
        /// The window sits at (24, 24) and is 504 tall; its width uses the same rule as the draw
        /// loop, so three alliances outside a campaign give 900 pixels while a campaign always
        /// gives 300.
        /// </summary>
        public WindowResults(Game game,
                             List<Alliance> alliances,
                             BattleOptions options)
            : base(game,
                   24, 24,
                   (options.battleType == BattleType.Campaign) ? 300 : 300 * alliances.Count,
                   504)
        {
            this.alliances = alliances;
            this.options = options;
            // Starts hidden, so something else has to make the window visible once results are
            // ready.
            Visible = false;

            AllianceShields = new List<Texture2D>();
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // The order of these four loads matters, because the shield is picked by alliance.id:
            // id 0 gets symbol-1 and id 3 gets symbol-4. An id outside 0 to 3 throws when drawing.
            AllianceShields.Add
                (Game.Content.Load<Texture2D>("Resources/Pictures/symbol-1"));
            AllianceShields.Add
                (Game.Content.Load<Texture2D>("Resources/Pictures/symbol-2"));
            AllianceShields.Add
                (Game.Content.Load<Texture2D>("Resources/Pictures/symbol-3"));
            AllianceShields.Add
                (Game.Content.Load<Texture2D>("Resources/Pictures/symbol-4"));

            banner = Game.Content.Load<Texture2D>
                ("Resources/Pictures/banner_red");

        }

        protected override void DrawOnContents(SpriteBatch spriteBatch,
                                               GameTime gameTime)
        {
            // The prize list and gold start empty on every call and are then replaced for each
            // alliance drawn.
            List<Prize> prizes = new List<Prize>();
            int gold = 0;

            int allianceOffset = 0;

            ValsaRel.EquipmentItemData equipment;

            //Draw all the alliances
            for (int i = 0;
                 i < ((options.battleType == BattleType.Campaign) ? 1 : alliances.Count);
                 i++)
            {
                Alliance alliance = alliances[i];
                // Every rectangle is shifted right by allianceOffset, so in the second column the
                // shield starts at x 390 and the party header at x 312.
                Rectangle rect = new Rectangle(allianceOffset, 0, 300, 600);
                Rectangle shieldRect = new Rectangle(allianceOffset + 90,
                                                     0, 120, 160);

                Rectangle bannerRect = new Rectangle(allianceOffset + 30,
                                                     80, 240, 80);

                Rectangle textRect = new Rectangle(allianceOffset + 12,
                                                   172, 212, 32);
                Rectangle numberRect = new Rectangle(allianceOffset + 224,
                                                     172, 64, 32);

                Rectangle prizeRect = new Rectangle(allianceOffset + 12,
                                                    376, 276, 32);
                Rectangle gpRect = new Rectangle(allianceOffset + 12,
                                                 408, 36, 32);
                Rectangle gpNumRect = new Rectangle(allianceOffset + 52,
                                                    408, 200, 32);


                Rectangle itemTextRect = new Rectangle(allianceOffset + 12,
                                                       440, 276, 32);

                DrawFrame(spriteBatch, rect, skinTransparentBrownPanel);

                //Draw shield
                spriteBatch.Draw(AllianceShields[alliance.id], shieldRect,
                                 new Rectangle(0, 0,
                                               AllianceShields[alliance.id].Width,
                                               AllianceShields[alliance.id].Height),
                                 Color.White, 0f,
                                 Vector2.Zero, SpriteEffects.None, 0.1f);

                DrawText(spriteBatch, font, "PARTIES",
                         textRect,
                         systemColor, textBorderColor,
                         0.1f, TextAlign.Left);
                DrawText(spriteBatch, font, "GUP",
                         numberRect,
                         Color.Khaki, textBorderColor,
                         0.1f, TextAlign.Left);

                // Party rows start one row below the header at y 172, so the first party sits at y
                // 204, the next at 236, and so on, 32 pixels apart.
                int yOffset = 32;
                //Draw parties
                foreach (Party party in alliance.parties)
                {
                    Rectangle partyTextRect = new Rectangle(textRect.X,
                                                            textRect.Y + yOffset,
                                                            32, 32);
                    // Each controller type gets its own icon; a control value not listed here
                    // draws no icon, but the name and GUP are still written.
                    switch (party.partyControl)
                    {
                        case PartyControl.Player1:
                            spriteBatch.Draw(local[0],
                                             partyTextRect,
                                             new Rectangle(0,
                                                           0,
                                                           local[0].Width,
                                                           local[0].Height),
                                             Color.White,
                                             0f, Vector2.Zero,
                                             SpriteEffects.None, z + 0.1f);
                            break;
                        case PartyControl.Player2:
                            spriteBatch.Draw(local[1],
                                             partyTextRect,
                                             new Rectangle(0,
                                                           0,
                                                           local[1].Width,
                                                           local[1].Height),
                                             Color.White,
                                             0f, Vector2.Zero,
                                             SpriteEffects.None, z + 0.1f);
                            break;
                        case PartyControl.Player3:
                            spriteBatch.Draw(local[2],
                                             partyTextRect,
                                             new Rectangle(0,
                                                           0,
                                                           local[2].Width,
                                                           local[2].Height),
                                             Color.White,
                                             0f, Vector2.Zero,
                                             SpriteEffects.None, z + 0.1f);
                            break;
                        case PartyControl.Player4:
                            spriteBatch.Draw(local[3],
                                             partyTextRect,
                                             new Rectangle(0,
                                                           0,
                                                           local[3].Width,
                                                           local[3].Height),
                                             Color.White,
                                             0f, Vector2.Zero,
                                             SpriteEffects.None, z + 0.1f);
                            break;
                        case PartyControl.AI:
                            spriteBatch.Draw(AI, partyTextRect,
                                             new Rectangle(0, 0,
                                                           AI.Width, AI.Height),
                                             Color.White,
                                             0f, Vector2.Zero,
                                             SpriteEffects.None, z + 0.1f);
                            break;
                    }

                    // The party name is placed 34 pixels right of the icon, in the remaining width
                    // of the text column.
                    partyTextRect = new Rectangle(textRect.X + 34,
                                          textRect.Y + yOffset,
                                          178, 32);
                    DrawText(spriteBatch, font,
                             party.name,
                             partyTextRect,
                             textColor, textBorderColor,
                             0.1f);
                    partyTextRect = new Rectangle(numberRect.X,
                                          numberRect.Y + yOffset,
                                          numberRect.Width, numberRect.Height);
                    // sb is cleared first so the digits from the previous party's number are not
                    // carried over.
                    sb.Length = 0;
                    // The party's battle points are divided by POINTS_TO_GUP_RATIO to show them as
                    // GUP.
                    sb.Append(party.battlePoints / GameValues.POINTS_TO_GUP_RATIO);
                    DrawText(spriteBatch, numbersFont, sb.ToString(),
                             partyTextRect,
                             textColor, textBorderColor,
                             0.1f, TextAlign.Left);
                    yOffset += 32;
                }
                DrawText(spriteBatch, font, "TREASURES",
                         prizeRect,
                         systemColor, textBorderColor,
                         0.1f, TextAlign.Center);

                // A defeated alliance shows the losers' prizes and gold and gets no banner; any
                // other alliance gets the banner and the winners' prizes and gold.
                if (alliance.IsDefeated() == true)
                {
                    prizes = options.losersPrizes;
                    gold = options.losersGold;
                }
                else
                {
                    spriteBatch.Draw(banner, bannerRect,
                                     new Rectangle(0, 0,
                                                   banner.Width,
                                                   banner.Height),
                                     Color.White, 0f, Vector2.Zero,
                                     SpriteEffects.None, 0.2f);
                    prizes = options.winnerPrizes;
                    gold = options.winnersGold;
                }
                DrawText(spriteBatch, font, "GP",
                         gpRect,
                         Color.Gold, Color.Black,
                         0.1f);
                DrawText(spriteBatch, numbersFont, gold.ToString(),
                         gpNumRect,
                         textColor, textBorderColor,
                         0.1f);

                // Reused for the prize rows, which start at y 440 and step down 32 pixels per
                // prize: 440, 472, 504.
                yOffset = 0;
                foreach (Prize prize in prizes)
                {
                    // Any equipment type other than Weapon is looked up as protection data.
                    if (prize.equipmentType == EquipmentType.Weapon)
                    {
                        // The item's icon and name come from the game's database by equipment id;
                        // this cast requires Game to be a Jalvelio.
                        equipment = ((Jalvelio)Game).db.WeaponData(prize.equipmentId);
                    }
                    else
                    {
                        equipment = ((Jalvelio)Game).db.ProtectionData(prize.equipmentId);
                    }
                    Rectangle prizeItemIconRect = new Rectangle(itemTextRect.X,
                                                                itemTextRect.Y + yOffset,
                                                                32, 32);
                    Rectangle prizeItemNameRect = new Rectangle(itemTextRect.X + 40,
                                                                itemTextRect.Y + yOffset,
                                                                200, 32);
                    spriteBatch.Draw(equipment.icon, prizeItemIconRect,
                                             new Rectangle(0, 0,
                                                           equipment.icon.Width,
                                                           equipment.icon.Height),
                                             Color.White,
                                             0f, Vector2.Zero,
                                             SpriteEffects.None, 0.1f);
                    DrawText(spriteBatch, font,
                             equipment.name,
                             prizeItemNameRect,
                             textColor, textBorderColor,
                             0.1f);
                    yOffset += 32;
                }

                // Moves to the next 300-pixel column, the same width that each alliance adds in
                // the constructor.
                allianceOffset += 300;
            }
        }
    }
}
