/*
 * Draws a battle status panel for one character: name, alliance flag, face and level, HP and MP
 * bars with their values, walk, jump and speed, ten stats in two blocks, elemental affinities,
 * status-state gauges and equipped items with condition icons. Setting Character stores the
 * character and calls Refresh. LoadContent must run before drawing, because DrawOnContents reads
 * the textures and the three five-entry state icon arrays it fills. DrawOnContents draws the blue
 * frame first and stops there while no character is set. Layer depths place bar backgrounds (0.04)
 * under bar fills (0.05), and those under text and icons (0.1 to 0.15).
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using ValsaRel;

namespace PrineFen
{
    class WindowCharacterStatusBattleView : Window
    {
        /// <summary>
        /// Null until the Character setter runs; while null, DrawOnContents draws only the empty
        /// frame.
        /// </summary>
        private Character character = null;
        private Texture2D walk;
        private Texture2D jump;
        private Texture2D barHP;
        private Texture2D barMP;
        private Texture2D barBG;

        /// <summary>
        /// Each array gets five textures in LoadContent, so the indexes that GetStateFill,
        /// StateResistance and the turns formula produce must fall in 0 to 4.
        /// </summary>
        private Texture2D[] stateFillIcons;
        private Texture2D[] stateDefenseMiniIcons;
        private Texture2D[] stateTurnsIcons;

        /// <summary>
        /// Write-only; assigning a character also calls Refresh.
        /// </summary>
        public Character Character
        {
            set { character = value; Refresh(); }
        }

        /// <summary>
        /// Fixed size of 416 by 238 with both opacities at 0; the visible background comes from the
        /// DrawFrame call in DrawOnContents.
        /// </summary>
        public WindowCharacterStatusBattleView(Game game, int x, int y)
            : base(game, x, y, 416, 238)
        {
            title = "ACTIVE";
            skinOpacity = 0;
            backOpacity = 0;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            barHP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_hp");
            barMP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_mp");
            barBG = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_bg");
            walk = Game.Content.Load<Texture2D>("Resources/Pictures/walk");
            jump = Game.Content.Load<Texture2D>("Resources/Pictures/jump");

            // Loads assets named 0 to 4 in the StateFill folder; the array length decides how many
            // files are loaded.
            stateFillIcons = new Texture2D[5];
            for (int i = 0; i < stateFillIcons.Length; ++i)
                stateFillIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/StateFill/" + i);

            // These asset names carry a "d" prefix before the index, unlike the other two state
            // folders.
            stateDefenseMiniIcons = new Texture2D[5];
            for (int i = 0; i < stateDefenseMiniIcons.Length; ++i)
                stateDefenseMiniIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/StateDefense/d" + i);

            stateTurnsIcons = new Texture2D[5];
            for (int i = 0; i < stateTurnsIcons.Length; ++i)
                stateTurnsIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/StateTurns/" + i);
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The frame is drawn before the null check so an empty panel still shows when no
            // character is set.
            Rectangle rect = new Rectangle(0, 0, innerWidth, innerHeight);
            DrawFrame(spriteBatch, rect, skinBluePanel);
            if (character == null)
                return;

            // Header block at (12,12): a 24x24 flag with the name beside it, and the 48x48 face
            // below. The 20x20 level box covers the face's lower-right corner and is drawn at
            // depth 0.15, above the face.
            int ix = 12;
            int iy = 12;

            Rectangle dstParty = new Rectangle(ix, iy, 24, 24);
            Rectangle dstName = new Rectangle(ix + 26, iy, 96, 24);
            Rectangle dstFace = new Rectangle(ix, iy + 24, 48, 48);
            Rectangle dstLevel = new Rectangle(ix + 28, iy + 52, 20, 20);
            DrawText(spriteBatch, font, character.name, dstName, textColor, textBorderColor, 0.1f);
            // The flag is chosen by using the alliance id as an index into allianceFlags.
            spriteBatch.Draw(allianceFlags[character.party.alliance.id], dstParty, allianceFlags[character.party.alliance.id].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            spriteBatch.Draw(character.Face, dstFace, character.Face.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(character.level);
            DrawText(spriteBatch, numbersFont, sb.ToString(), dstLevel, textColor, textBorderColor, 0.15f, TextAlign.Right);

            // HP and MP cells are each 90 wide and share one row, with MP 102 px to the right of
            // HP.
            int x = 136;
            int y = 12;

            Rectangle dstHP = new Rectangle(x, y, 90, 24);
            Rectangle dstMP = new Rectangle(x + 102, y, 90, 24);

            // Each bar fills the lower half of its 24-high cell: height 12, moved down 10. The
            // source rectangle and the destination width are scaled by the same HP/MaxHP ratio, so
            // the texture is cropped, not squeezed. For example, HP 30 of 120 gives a destination
            // width of 90*0.25 = 22.5, truncated to 22, and the source keeps a quarter of the
            // texture width. Both divisions rely on MaxHP being above zero.
            Rectangle rectHP = dstHP;
            Rectangle rectMHP = barHP.Bounds;
            rectMHP.Width = (int)(rectMHP.Width * (float)character.HP / (float)character.MaxHP);
            rectHP.Height /= 2;
            rectHP.Y += 10;
            spriteBatch.Draw(barBG, rectHP, barBG.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.04f);
            rectHP.Width = (int)(rectHP.Width * (float)character.HP / (float)character.MaxHP);
            spriteBatch.Draw(barHP, rectHP, rectMHP, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.05f);
            // A dead character's HP and MP numbers are dimmed; otherwise HP is orange and MP deep
            // sky blue.
            Color textColorStatus = character.IsDead ? disabledColor128 : Color.Orange;
            sb.Length = 0;
            sb.AppendNumber(character.HP);
            DrawText(spriteBatch, numbersFont, sb.ToString(), dstHP, textColorStatus, textBorderColor, 0.1f, TextAlign.Right);

            // The MP bar uses the same crop-and-scale steps as HP, with MP/MaxMP.
            Rectangle rectMP = dstMP;
            Rectangle rectMMP = barMP.Bounds;
            rectMMP.Width = (int)(rectMMP.Width * (float)character.MP / (float)character.MaxMP);
            rectMP.Height /= 2;
            rectMP.Y += 10;
            spriteBatch.Draw(barBG, rectMP, barBG.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.04f);
            rectMP.Width = (int)(rectMP.Width * (float)character.MP / (float)character.MaxMP);
            spriteBatch.Draw(barMP, rectMP, rectMMP, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.05f);
            textColorStatus = character.IsDead ? disabledColor128 : Color.DeepSkyBlue;
            sb.Length = 0;
            sb.AppendNumber(character.MP);
            DrawText(spriteBatch, numbersFont, sb.ToString(), dstMP, textColorStatus, textBorderColor, 0.1f, TextAlign.Right);

            // These two arrays run in parallel. Entries 0 to 5 are base stats labelled with
            // STAT_SHORT_NAMES 2 to 7, and entries 6 to 9 use fixed labels. The loops below draw
            // them in the slices 0–2, 3–5, 6–7 and 8–9.
            int[] statValues = { character.Strength, character.Intelligence, character.Accuracy, character.Dexterity,
                                   character.Vitality, character.Resist, character.Attack, character.Evasion, character.PDef, character.MDef };
            string[] statNames = { GameValues.STAT_SHORT_NAMES[2], GameValues.STAT_SHORT_NAMES[3], GameValues.STAT_SHORT_NAMES[4], GameValues.STAT_SHORT_NAMES[5],
                                   GameValues.STAT_SHORT_NAMES[6], GameValues.STAT_SHORT_NAMES[7], "ATK", "EVA", "PDEF", "MDEF"};
            x = 12;
            y = 86;

            // This separator spans the full inner width, leaving a 12 px margin on each side.
            spriteBatch.Draw(pixel, new Rectangle(x, y, innerWidth - 2 * x, 1), new Rectangle(0, 0, 1, 1), systemColor, 0, Vector2.Zero, SpriteEffects.None, 0.15f);

            y += 2;

            // Walk and jump icons with their values sit in one row at y=88, which also holds speed
            // at x=114.
            Rectangle iconWalk = new Rectangle(x, y, 18, 18);
            Rectangle dstWalkValue = new Rectangle(x + 20, y, 18, 18);
            Rectangle iconJump = new Rectangle(x + 52, y, 18, 18);
            Rectangle dstJumpValue = new Rectangle(x + 72, y, 18, 18);

            spriteBatch.Draw(walk, iconWalk, walk.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            spriteBatch.Draw(jump, iconJump, jump.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(character.WalkRange);
            DrawText(spriteBatch, numbersFont, sb.ToString(), dstWalkValue, Color.LightGoldenrodYellow, textBorderColor, 0.1f, TextAlign.Right);
            sb.Length = 0;
            sb.AppendNumber(character.Jump);
            DrawText(spriteBatch, numbersFont, sb.ToString(), dstJumpValue, Color.LightSteelBlue, textBorderColor, 0.1f, TextAlign.Right);

            x = 114;
            Rectangle dstSpeedName = new Rectangle(x, y, 32, 18);
            Rectangle dstSpeed = new Rectangle(x + 36, y, 54, 18);
            DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[8], dstSpeedName, systemColor, systemBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(character.Speed);
            DrawText(spriteBatch, numbersFont, sb.ToString(), dstSpeed, textColor, textBorderColor, 0.1f, TextAlign.Right);

            // The base-stat block starts below a separator at y=144. It has two columns of three
            // rows, 18 px apart, so rows land at 146, 164 and 182.
            x = 12;
            y = 144;
            spriteBatch.Draw(pixel, new Rectangle(x, y, 192, 1), new Rectangle(0, 0, 1, 1), systemColor, 0, Vector2.Zero, SpriteEffects.None, 0.15f);

            y += 2;

            Rectangle dstStatName = new Rectangle(x, y, 32, 18);
            Rectangle dstStat = new Rectangle(x + 36, y, 54, 18);
            for (int i = 0; i < 3; ++i)
            {
                DrawText(spriteBatch, systemFont, statNames[i], dstStatName, systemColor, systemBorderColor, 0.1f);
                sb.Length = 0;
                sb.AppendNumber(statValues[i]);
                DrawText(spriteBatch, numbersFont, sb.ToString(), dstStat, textColor, textBorderColor, 0.1f, TextAlign.Right);

                dstStatName.Y += 18 ;
                dstStat.Y += 18;
            }

            x = 114;
            dstStatName = new Rectangle(x, y, 32, 18);
            dstStat = new Rectangle(x + 36, y, 54, 18);
            for (int i = 3; i < 6; ++i)
            {
                DrawText(spriteBatch, systemFont, statNames[i], dstStatName, systemColor, systemBorderColor, 0.1f);
                sb.Length = 0;
                sb.AppendNumber(statValues[i]);
                DrawText(spriteBatch, numbersFont, sb.ToString(), dstStat, textColor, textBorderColor, 0.1f, TextAlign.Right);

                dstStatName.Y += 18 ;
                dstStat.Y += 18;
            }

            // The derived-stat block is drawn above the base block. Its rows at 108 and 126 end
            // exactly at 144, where the base block's separator begins.
            x = 12;
            y = 106;
            spriteBatch.Draw(pixel, new Rectangle(x, y, 192, 1), new Rectangle(0, 0, 1, 1), systemColor, 0, Vector2.Zero, SpriteEffects.None, 0.15f);
            y = 108;
            dstStatName = new Rectangle(x, y, 32, 18);
            dstStat = new Rectangle(x + 36, y, 54, 18);
            for (int i = 6; i < 8; ++i)
            {
                DrawText(spriteBatch, systemFont, statNames[i], dstStatName, systemColor, systemBorderColor, 0.1f);
                sb.Length = 0;
                sb.AppendNumber(statValues[i]);
                DrawText(spriteBatch, numbersFont, sb.ToString(), dstStat, textColor, textBorderColor, 0.1f, TextAlign.Right);

                dstStatName.Y += 18;
                dstStat.Y += 18;
            }

            x = 114;
            dstStatName = new Rectangle(x, y, 32, 18);
            dstStat = new Rectangle(x + 36, y, 54, 18);
            for (int i = 8; i < 10; ++i)
            {
                DrawText(spriteBatch, systemFont, statNames[i], dstStatName, systemColor, systemBorderColor, 0.1f);
                sb.Length = 0;
                sb.AppendNumber(statValues[i]);
                DrawText(spriteBatch, numbersFont, sb.ToString(), dstStat, textColor, textBorderColor, 0.1f, TextAlign.Right);
  
                dstStatName.Y += 18;
                dstStat.Y += 18;
            }

            // Elements form a grid four wide, with 48 px cells and 24 px rows, starting at
            // (212,88). The fifth element (i2=4) lands at (212,112).
            x = 212;
            y = 88;
            int i2 = 0;

            foreach (ElementData ele in ((Jalvelio)Game).db.elements)
            {
                int itX = x + (i2 % 4) * 48;
                int itY = y + (i2 / 4) * 24;
                Rectangle dstIcon = new Rectangle(itX, itY, 24, 24);
                Rectangle dstText = new Rectangle(itX + 24, itY, 20, 24);

                spriteBatch.Draw(ele.icon, dstIcon, ele.icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                dstText = new Rectangle(itX + 24, itY, 22, 16);
                // The number shows the absolute affinity, so its sign appears only as colour:
                // light green when the damage factor is negative, white otherwise.
                Color aColor = character.ElementalDamageFactor(ele.element) >= 0 ? Color.White : Color.LightGreen;
                sb.Length = 0;
                sb.AppendNumber(Math.Abs(character.ElementalAffinity(ele.element)));
                DrawText(spriteBatch, numbersFont, sb.ToString(), dstText, aColor, textBorderColor, 0.1f, TextAlign.Right);
                ++i2;
            }

            // States use the same four-wide grid starting at y=138. Each cell has the state icon,
            // a gauge icon at its top right and a resistance mini icon below the gauge.
            x = 212;
            y = 136;
            i2 = 0;
            spriteBatch.Draw(pixel, new Rectangle(x, y, 192, 1), new Rectangle(0, 0, 1, 1), systemColor, 0, Vector2.Zero, SpriteEffects.None, 0.15f);
            y += 2;

            foreach (StateData state in ((Jalvelio)Game).db.states)
            {
                int itX = x + (i2 % 4) * 48;
                int itY = y + (i2 / 4) * 24;
                Rectangle dstIcon = new Rectangle(itX, itY, 24, 24);
                Rectangle dstFillIcon = new Rectangle(itX + 24, itY - 4, 20, 24);
                Rectangle dstDefenseIcon = new Rectangle(itX + 24, itY + 6, 20, 24);

                spriteBatch.Draw(state.icon, dstIcon, state.icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

                // An active state shows a remaining-turns icon with index 1 + duration - turns,
                // capped at 4. Duration 3 with 1 turn gives 3; duration 5 with 0 turns gives 6,
                // which is capped to 4. An inactive state shows its fill level instead.
                if (character.battleStatus.IsStateActive(state.id))
                {
                    State stateApplied = character.battleStatus.ActiveState(state.id);
                    spriteBatch.Draw(stateTurnsIcons[Math.Min(stateTurnsIcons.Length - 1, 1 + ((Jalvelio)Game).db.StateData(stateApplied.id).duration - stateApplied.turns)], dstFillIcon, stateTurnsIcons[0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                }
                else spriteBatch.Draw(stateFillIcons[character.battleStatus.GetStateFill(state.id)], dstFillIcon, stateFillIcons[0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

                // The resistance value is used directly as the index into the five defense mini
                // icons.
                spriteBatch.Draw(stateDefenseMiniIcons[character.StateResistance(state.id)], dstDefenseIcon, stateDefenseMiniIcons[0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                ++i2;
            }

            // The equipment row starts at y=200, with slots 24 px apart.
            x = 12;
            y = 198;
            spriteBatch.Draw(pixel, new Rectangle(x, y, 192, 1), new Rectangle(0, 0, 1, 1), systemColor, 0, Vector2.Zero, SpriteEffects.None, 0.15f);
            y += 2;

            foreach (EquipmentSlot eSlot in character.equipmentSlots)
            {
                Rectangle iconEq = new Rectangle(x, y, 24, 24);
                // The condition icon overlaps the lower part of the item icon and is drawn at
                // depth 0.15 so it stays on top.
                Rectangle dstEquipHealth = new Rectangle(x + 2, y + 12, 20, 20);
                if (eSlot.equippedObject != null)
                {
                    Rectangle iconEqRect = new Rectangle(0, 0, eSlot.equippedObject.Icon.Width, eSlot.equippedObject.Icon.Height);
                    spriteBatch.Draw(eSlot.equippedObject.Icon, iconEq, iconEqRect, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    spriteBatch.Draw(equipHealthIcons[eSlot.equippedObject.health], dstEquipHealth, equipHealthIcons[0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.15f);
                }
                // The position advances even for an empty slot, so each slot keeps a fixed column.
                x += 24;
            }
        }
    }
}
