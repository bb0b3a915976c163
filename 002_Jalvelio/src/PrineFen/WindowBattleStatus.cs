/*
 * Draws the battle HUD as a column of alliance blocks. Each block shows a flag and its parties,
 * and each party shows its character panels four to a row, with face, level, name, HP and MP
 * numbers and bars, and a state icon. LoadContent must run before any drawing, because every
 * texture and the status font are loaded there. Drawing runs DrawOnContents → DrawAllianceBox →
 * DrawPartyBox → DrawCharacterBox, and each level returns the extra height it used so the caller
 * can push later blocks down. DrawContents then copies the rendered contents to the screen, faded
 * by the visibility transition.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    internal class WindowBattleStatus : Window
    {
        /// <summary>
        /// Layout boxes are offsets from the block that contains them rather than screen positions;
        /// for example, a character's HP box starts 42 px right and 18 px down from that
        /// character's panel origin.
        /// </summary>
        public Rectangle allianceBox = new Rectangle(0, 0, 554, 70);
        public Rectangle allianceSymbolBox = new Rectangle(0, 0, 54, 70);
        public Rectangle partyBox = new Rectangle(56, 0, 368, 68);
        public Rectangle partyNameBox = new Rectangle(16, 0, 184, 14);
        public Rectangle partyTypeBox = new Rectangle(0, 0, 14, 14);
        public Rectangle characterBox = new Rectangle(0, 16, 90, 54);
        public Rectangle characterNameBox = new Rectangle(2, 2, 86, 16);
        public Rectangle characterHPBox = new Rectangle(42, 18, 46, 18);
        public Rectangle characterMPBox = new Rectangle(42, 36, 46, 16);
        public Rectangle characterStateBox = new Rectangle(14, 22, 20, 20);
        public Rectangle characterFaceBox = new Rectangle(2, 18, 32, 32);
        public Rectangle characterLevelBox = new Rectangle(10, 34, 24, 16);

        /// <summary>
        /// Vertical gaps added between stacked alliance blocks, party blocks and character rows.
        /// </summary>
        public const int ALLIANCE_DOWN_MARGIN = 2;
        public const int PARTY_DOWN_MARGIN = 2;
        public const int ACTOR_RIGHT_MARGIN = 2;
        public const int ACTOR_DOWN_MARGIN = 2;

        private List<Alliance> alliances;
        private Texture2D[] characterBoxBGs;
        private Texture2D activeBattlerCharacterBoxBG;
        private Texture2D targetedCharacterBoxBG;
        private Texture2D barHP, barMP, barBG;
        private List<Texture2D> AllianceFlags;
        protected SpriteFont battleStatusFont;

        public WindowBattleStatus(Game game, int x, int y, List<Alliance> alliances)
            : base(game, x, y, 554, 640)
        {
            // The alliances are copied into a private list, so SortAlliances reorders this
            // window's copy and leaves the caller's list unchanged.
            this.alliances = new List<Alliance>();
            this.alliances.AddRange(alliances);
            backOpacity = 0;
            skinOpacity = 0;

            AllianceFlags = new List<Texture2D>();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // Four panel backgrounds, indexed by alliance id in DrawCharacterBoxBG, so alliance
            // ids must be 0 to 3.
            this.characterBoxBGs = new Texture2D[4];
            for (int i = 0; i < 4; i++)
            {
                this.characterBoxBGs[i] = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0012_2_3_panel_blue_1");
            }
            this.activeBattlerCharacterBoxBG = Game.Content.Load<Texture2D>("Resources/HUD/Panels/active_battler_panel");
            this.targetedCharacterBoxBG = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0012_2_3_panel_blue_1");
            barHP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_hp");
            barMP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_mp");
            barBG = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_bg");

            // The flags are added in order so that list index equals alliance id; an id outside 0
            // to 3 throws when DrawAllianceBox indexes the list.
            AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-1-small"));
            AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-2-small"));
            AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-3-small"));
            AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-4-small"));

            // Indexed by Player1 to Player4 in DrawPartyBox, giving entries 0 to 3.
            local = new Texture2D[4];
            local[0] = Game.Content.Load<Texture2D>("Resources/Pictures/local-14");
            local[1] = Game.Content.Load<Texture2D>("Resources/Pictures/local-14");
            local[2] = Game.Content.Load<Texture2D>("Resources/Pictures/local-14");
            local[3] = Game.Content.Load<Texture2D>("Resources/Pictures/local-14");
            this.remote = Game.Content.Load<Texture2D>("Resources/Pictures/remote-14");
            this.AI = Game.Content.Load<Texture2D>("Resources/Pictures/AI-14");

            battleStatusFont = Game.Content.Load<SpriteFont>("Resources/Fonts/Beta54ImageFont");
        }

        protected override void CheckRefreshContents(GameTime gameTime)
        {
            base.CheckRefreshContents(gameTime);
            // Refresh is called on every check after the base logic runs, not only when something
            // changes.
            Refresh();
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            int y1 = 0;

            for (int i = 0; i < alliances.Count; i++)
            {
                int x = 0;
                // Each alliance moves down one fixed 72 px step (70 + 2) plus the extra height
                // returned by earlier alliances. For example, if alliance 0 returns 70, alliance 1
                // starts at 72 + 70 = 142.
                int y = i * (allianceBox.Height + ALLIANCE_DOWN_MARGIN) + y1;
                y1 += DrawAllianceBox(spriteBatch, alliances[i], x, y);
            }
        }

        public void SortAlliances()
        {
            // Sorting changes only the top-to-bottom draw order, using the Alliance.SortByTotalHP
            // comparison.
            alliances.Sort(Alliance.SortByTotalHP);
        }

        private int DrawAllianceBox(SpriteBatch spriteBatch, Alliance alliance, int x, int y)
        {
            int y2 = 0;

            Rectangle destRect = new Rectangle(x + allianceSymbolBox.X, y + allianceSymbolBox.Y, allianceSymbolBox.Width, allianceSymbolBox.Height);
            // The flag is stretched from its full bounds into the 54×70 symbol box.
            spriteBatch.Draw(AllianceFlags[alliance.id], destRect, AllianceFlags[alliance.id].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.000002f);

            for (int i = 0; i < alliance.parties.Count; i++)
            {
                int x1 = x + partyBox.X;
                // Parties sit 56 px right of the flag. Each party moves down 70 px (68 + 2) per
                // index, plus the extra row height returned by earlier parties.
                int y1 = y + partyBox.Y + i * (partyBox.Height + PARTY_DOWN_MARGIN) + y2;
                y2 += DrawPartyBox(spriteBatch, alliance.parties[i], x1, y1);
            }

            // Returns the height used beyond the caller's own 72 px step. With two single-row
            // parties this gives 1 × 70 + 0 = 70; an alliance with no parties gives -70.
            return (alliance.parties.Count - 1) * (partyBox.Height + PARTY_DOWN_MARGIN) + y2;
        }

        private int DrawPartyBox(SpriteBatch spriteBatch, Party party, int x, int y)
        {
            Rectangle destRect;

            // Picks the 14×14 control icon for the party. A control value without a case here
            // draws no icon, but the party name is still drawn.
            switch (party.partyControl)
            {
                case PartyControl.Player1:
                    destRect = new Rectangle(x + partyTypeBox.X, y + partyTypeBox.Y, partyTypeBox.Width, partyTypeBox.Height);
                    spriteBatch.Draw(local[0], destRect, local[0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.1f);
                    break;
                case PartyControl.Player2:
                    destRect = new Rectangle(x + partyTypeBox.X, y + partyTypeBox.Y, partyTypeBox.Width, partyTypeBox.Height);
                    spriteBatch.Draw(local[1], destRect, local[1].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.1f);
                    break;
                case PartyControl.Player3:
                    destRect = new Rectangle(x + partyTypeBox.X, y + partyTypeBox.Y, partyTypeBox.Width, partyTypeBox.Height);
                    spriteBatch.Draw(local[2], destRect, local[2].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.1f);
                    break;
                case PartyControl.Player4:
                    destRect = new Rectangle(x + partyTypeBox.X, y + partyTypeBox.Y, partyTypeBox.Width, partyTypeBox.Height);
                    spriteBatch.Draw(local[3], destRect, local[3].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.1f);
                    break;
                case PartyControl.AI:
                    destRect = new Rectangle(x + partyTypeBox.X, y + partyTypeBox.Y, partyTypeBox.Width, partyTypeBox.Height);
                    spriteBatch.Draw(AI, destRect, AI.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.1f);
                    break;
            }

            destRect = new Rectangle(x + partyNameBox.X, y + partyNameBox.Y, partyNameBox.Width, partyNameBox.Height);
            DrawText(spriteBatch, font, party.name, destRect, textColor, textBorderColor, 0.1f);

            for (int j = 0; j < party.characters.Count; j++)
            {
                // Characters fill four 90 px columns, and index j goes to column j % 4 and row j /
                // 4. For example, j = 5 is column 1 of row 1, at x + 90 and y + 16 + 56.
                int x1 = x + characterBox.X + ((j % 4) * characterBox.Width);
                int y1 = y + characterBox.Y + ((j / 4) * (characterBox.Height + ACTOR_DOWN_MARGIN));
                DrawCharacterBox(spriteBatch, party.characters[j], x1, y1);
            }

            // Returns only the height of rows after the first. Five characters give (4 / 4) × 56 =
            // 56, and four characters give 0. Zero characters also give 0, because C# integer
            // division truncates toward zero.
            return (party.characters.Count - 1) / 4 * (characterBox.Height + ACTOR_DOWN_MARGIN);
        }

        private void DrawCharacterBox(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            // Every part is placed from the same panel origin (x, y) and uses its own sub-box
            // offset.
            DrawCharacterBoxBG(spriteBatch, character, x, y);
            DrawCharacterFace(spriteBatch, character, x, y);
            DrawCharacterLevel(spriteBatch, character, x, y);
            DrawCharacterName(spriteBatch, character, x, y);
            DrawCharacterHP(spriteBatch, character, x, y);
            DrawCharacterMP(spriteBatch, character, x, y);
            DrawCharacterState(spriteBatch, character, x, y);
        }

        private void DrawCharacterBoxBG(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            int allianceID = character.party.alliance.id;
            Rectangle destRect = new Rectangle(x, y, characterBox.Width, characterBox.Height);
            // Dead characters are drawn with the dimmed disabledColor64 tint instead of white.
            Color color = character.IsDead ? disabledColor64 : Color.White;

            // The active battler gets its own background instead of the alliance-colored one.
            if (character.IsActiveBattler)
            {
                spriteBatch.Draw(this.activeBattlerCharacterBoxBG, destRect, this.activeBattlerCharacterBoxBG.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, 0.000001f);
            }
            else
            {
                spriteBatch.Draw(this.characterBoxBGs[allianceID], destRect, this.characterBoxBGs[allianceID].Bounds, color, 0, Vector2.Zero, SpriteEffects.None, 0.000001f);
            }

            if (character.targeted)
            {
                // The overlay's alpha follows the oscillator, so the highlight pulses: an
                // oscillator of -1 gives alpha 0 and 1 gives 255. Its layer depth of 0.0000015
                // lies between the background (0.000001) and the face (0.000002).
                color.A = (byte)(255 * ((1 + oscillator) / 2));
                spriteBatch.Draw(this.targetedCharacterBoxBG, destRect, this.targetedCharacterBoxBG.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, 0.0000015f);
            }
        }

        private void DrawCharacterFace(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            // The whole face texture is scaled to fit the 32×32 face box.
            Rectangle sourceRect = new Rectangle(0, 0, character.Face.Width, character.Face.Height);
            Rectangle destRect = new Rectangle(x + characterFaceBox.X, y + characterFaceBox.Y, characterFaceBox.Width, characterFaceBox.Height);
            Color color = character.IsDead ? disabledColor64 : Color.White;
            spriteBatch.Draw(character.Face, destRect, sourceRect, color, 0, Vector2.Zero, SpriteEffects.None, 0.000002f);
        }

        private void DrawCharacterLevel(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            Rectangle destRect = new Rectangle(x + characterLevelBox.X, y + characterLevelBox.Y, characterLevelBox.Width, characterLevelBox.Height);
            // Living characters show their level in yellow, right-aligned in the level box.
            Color color = character.IsDead ? disabledColor64 : Color.Yellow;

            sb.Length = 0;
            sb.AppendNumber(character.level);
            DrawText(spriteBatch, battleStatusFont, sb.ToString(), destRect, color, textBorderColor, 0.1f, TextAlign.Right);
        }

        private void DrawCharacterName(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            Rectangle destRect = new Rectangle(x + characterNameBox.X, y + characterNameBox.Y, characterNameBox.Width, characterNameBox.Height);
            Color color = character.IsDead ? disabledColor128 : textColor;
            DrawText(spriteBatch, font, character.name, destRect, color, textBorderColor, 0.1f);
        }

        private void DrawCharacterHP(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            // The text area is two pixels shorter than the HP box, which gives 46×16 at offset
            // (42, 18).
            Rectangle rect = new Rectangle(x + characterHPBox.X, y + characterHPBox.Y, characterHPBox.Width, characterHPBox.Height - 2);
            Color color = character.IsDead ? disabledColor128 : Color.Orange;

            // Draw the numbers

            sb.Length = 0;
            sb.AppendNumber(character.HP);
            DrawText(spriteBatch, battleStatusFont, sb.ToString(), rect, color, textBorderColor, 0.1f, TextAlign.Right);

            // Draw the HP bar
            if (character.IsAlive)
            {
                Rectangle barSourceRect = this.barHP.Bounds;
                // The source rectangle is cut to the HP fraction, so the bar is cropped rather
                // than squashed. With HP 30 of 60, half of the bar texture is used.
                barSourceRect.Width = (int)(barSourceRect.Width * ((float)character.HP / (float)character.MaxHP));

                // The bar takes the lower half of the 18 px box: its height is 9 and it moves down
                // 9, overlapping the bottom of the number text.
                rect.Height = characterHPBox.Height / 2;
                rect.Y += rect.Height;                
                spriteBatch.Draw(this.barBG, rect, this.barBG.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.04f);           
                // The destination width is scaled by the same fraction; 30 of 60 HP gives 46 × 0.5
                // = 23 px, drawn over the full-width background bar.
                rect.Width = (int)(rect.Width * ((float)character.HP / (float)character.MaxHP));
                spriteBatch.Draw(this.barHP, rect, barSourceRect, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.05f);
            }
        }

        private void DrawCharacterMP(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            // Same layout as the HP box, but the MP box is 16 px tall, so the text area is 14 px
            // and the bar later gets height 8, offset down by 8.
            Rectangle rect = new Rectangle(x + characterMPBox.X, y + characterMPBox.Y, characterMPBox.Width, characterMPBox.Height - 2);
            Color color = character.IsDead ? disabledColor128 : Color.DeepSkyBlue;

            // Draw the numbers

            sb.Length = 0;
            sb.AppendNumber(character.MP);
            DrawText(spriteBatch, battleStatusFont, sb.ToString(), rect, color, textBorderColor, 0.1f, TextAlign.Right);

            // Draw the MP bar
            if (character.IsAlive)
            {
                Rectangle barSourceRect = this.barMP.Bounds;
                // As with HP, the MP bar texture is cropped to the MP fraction instead of
                // stretched.
                barSourceRect.Width = (int)(barSourceRect.Width * ((float)character.MP / (float)character.MaxMP));

                rect.Height = characterMPBox.Height / 2;
                rect.Y += rect.Height;
                spriteBatch.Draw(this.barBG, rect, this.barBG.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.04f);
                rect.Width = (int)(rect.Width * ((float)character.MP / (float)character.MaxMP));
                spriteBatch.Draw(this.barMP, rect, barSourceRect, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.05f);
            }
        }

        private void DrawCharacterState(SpriteBatch spriteBatch, Character character, int x, int y)
        {
            // When no state is active, nothing is drawn in the state box.
            if (character.battleStatus.ActiveStates().Count > 0)
            {
                // shownState is wrapped by the number of active states, so raising it cycles the
                // icon. With three states, shownState 4 shows state index 1.
                State state = character.battleStatus.ActiveStates()[character.shownState % character.battleStatus.ActiveStates().Count];
                Rectangle source = new Rectangle(0, 0, state.icon.Width, state.icon.Height);
                Rectangle dest = new Rectangle(x + characterStateBox.X, y + characterStateBox.Y, characterStateBox.Width, characterStateBox.Height);
                Color color = character.IsDead ? disabledColor64 : Color.White;
                spriteBatch.Draw(state.icon, dest, source, color, 0, Vector2.Zero, SpriteEffects.None, 0.000003f);
            }
        }

        protected override void DrawContents(SpriteBatch spriteBatch)
        {
            // The source is the inner area starting at contentsOffset, and the destination begins
            // inside the window borders.
            Rectangle source = new Rectangle(contentsOffset.X, contentsOffset.Y, innerWidth, innerHeight);
            double ratio = Math.Min(Math.Min(1, (double)480 / innerWidth), Math.Min(1, (double)600 / innerHeight));
            ratio = 1;
            Rectangle dest = new Rectangle(position.X + hBorderSize, position.Y + vBorderSize, (int)(innerWidth * ratio), (int)(innerHeight * ratio));

            // Nothing is drawn until a contents texture exists.
            if (contents == null) return;

            Color color = Color.White;
            // Alpha falls as the visibility transition rises. A transition value of 0 gives the
            // full contentsOpacity, and 1 gives 0.
            color.A = (byte)((1 - visibilityTransition.Value) * contentsOpacity);

            spriteBatch.Draw(contents, dest, source, color, 0, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
        }
    }
}
