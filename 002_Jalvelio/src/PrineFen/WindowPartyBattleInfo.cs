/*
 * Shows a party's characters as a selectable list, with a header that holds the party name, an
 * alliance flag and an icon for who controls the party. The PartyBattleInfo setter swaps in new
 * data, resets the row count and selection, and redraws. Header and item drawing are overrides
 * that the WindowSelectable base calls. The base also asks ItemCount, which counts characters the
 * same way the constructor and setter do, so a missing party gives an empty list.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrineFen
{
    /*
   * This class is a derived window class that lists the characters of a party,
   * showing which of them are selected for battle, along with the party name,
   * its alliance flag and who controls it.
  */
    class WindowPartyBattleInfo : WindowSelectable
    {
        PartyBattleInfo partyBattleInfo;
        public PartyBattleInfo PartyBattleInfo { set
            {
                partyBattleInfo = value;
                // The row count comes from the new party before NewRenderTarget and Refresh run,
                // so both see the new size. A null party gives zero rows.
                rows = (partyBattleInfo.party != null ? partyBattleInfo.party.characters.Count : 0);
                // Index is reset only when a party exists, so an empty window keeps its old Index.
                if (partyBattleInfo.party != null)
                    Index = 0;
                NewRenderTarget();
                Refresh();
            } }

        /// <summary>
        /// Reads the character at the current Index straight from the party list.
        /// </summary>
        public Character Character { get { return partyBattleInfo.party.characters[Index]; } }

        public WindowPartyBattleInfo(Game game, int x, int y, PartyBattleInfo slotInfo):base(game, x, y, 180, 264, 
            180, 48, 1, ((slotInfo.party != null) ? slotInfo.party.characters.Count:0), 72)
        {
            partyBattleInfo = slotInfo;
            indicatorSize = 24;
            HideCursor();
            HideIndicatorWhenNotActive();
            // The window starts with the cursor hidden and opacity 0, and the indicator shows only
            // while the window is active.
            Opacity = 0;
        }


        protected override void LoadContent()
        {
            base.LoadContent();
            allianceFlags = new Texture2D[4];
            // Loads four flags, so allianceId must be 0 to 3 when the header indexes this array.
            for(int i = 0; i < 4; i++)
                allianceFlags[i] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-" + (i + 1) + "-small");
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            //Draw the partyBattleInfo.party name (not the character name)
            if(partyBattleInfo.party != null)
            {
                Rectangle destRegion = new Rectangle(12, 12, 100, 24);
                DrawText(spriteBatch, font, partyBattleInfo.party.name, destRegion,
                    textColor, textBorderColor, 0.1f);

                Color drawColor = Color.White;
                Rectangle allianceDestRegion = new Rectangle(135, 0, 45, 60);
                // Every flag is drawn using the size of the first texture, which assumes all four
                // are the same size.
                Rectangle sourceRegion = new Rectangle(0, 0, allianceFlags[0].Width, allianceFlags[0].Height);
                spriteBatch.Draw(allianceFlags[partyBattleInfo.allianceId], allianceDestRegion, sourceRegion, drawColor, 0f,
                        Vector2.Zero, SpriteEffects.None, 0.1f);

                // This box (x 114 to 150) overlaps the flag box (x 135 to 180). Its depth of 0.15
                // against the flag's 0.1 decides which one shows in the overlap.
                Rectangle partyControlDestRegion = new Rectangle(114, 0, 36, 36);
                // Any partyControl value not listed here draws no control icon.
                switch(partyBattleInfo.party.partyControl)
                {
                    case PartyControl.Player1:
                        spriteBatch.Draw(local[0], partyControlDestRegion, local[0].Bounds, drawColor, 0f,
                            Vector2.Zero, SpriteEffects.None, 0.15f);
                        break;
                    case PartyControl.Player2:
                        spriteBatch.Draw(local[1], partyControlDestRegion, local[1].Bounds, drawColor, 0f,
                            Vector2.Zero, SpriteEffects.None, 0.15f);
                        break;
                    case PartyControl.Player3:
                        spriteBatch.Draw(local[2], partyControlDestRegion, local[2].Bounds, drawColor, 0f,
                            Vector2.Zero, SpriteEffects.None, 0.15f);
                        break;
                    case PartyControl.Player4:
                        spriteBatch.Draw(local[3], partyControlDestRegion, local[3].Bounds, drawColor, 0f,
                            Vector2.Zero, SpriteEffects.None, 0.15f);
                        break;
                    case PartyControl.AI:
                        spriteBatch.Draw(AI, partyControlDestRegion, AI.Bounds, drawColor, 0f,
                            Vector2.Zero, SpriteEffects.None, 0.15f);
                        break;
                }
            }
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            Character character = partyBattleInfo.party.characters[i];
            // Turns the flat index into a grid cell. With one column, item 2 is at column 0, row
            // 2, so y = 2 × rowHeight.
            int col = i % columns;
            int row = i / columns;
            Color drawColor;
            int x = (col * columnWidth);
            int y = (row * rowHeight);
            Rectangle destRegion = new Rectangle(x + 24, y, 40, 40);
            Rectangle textRegion = new Rectangle(x + 66, y + 2, 108, 18);
            Rectangle textRegion2 = new Rectangle(x + 66, y + 22, 108, 16);

            //draw character face
            drawColor = Color.White;
            // Characters not selected for battle get a half-transparent face (alpha 128 instead of
            // 255).
            drawColor.A = (character.selectedForBattle)?(byte)255:(byte)128;
            Rectangle srcRegion = new Rectangle(0, 0, character.Face.Width, character.Face.Height);
            spriteBatch.Draw(character.Face, destRegion, srcRegion, drawColor, 0f,Vector2.Zero, SpriteEffects.None, 0.1f);

            //draw character name and stats
            drawColor = (character.selectedForBattle) ? textColor : disabledColor128;
            DrawText(spriteBatch, font, character.name, textRegion, drawColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, font, character.characterClass.name + " Lv." + character.level, textRegion2, drawColor, textBorderColor, 0.1f);
        }

        protected override int ItemCount()
        {
            // Returns zero when there is no party, which matches the row count set in the
            // constructor and setter.
            if (partyBattleInfo.party != null)
                return partyBattleInfo.party.characters.Count;
            return 0;
        }
    }
}
