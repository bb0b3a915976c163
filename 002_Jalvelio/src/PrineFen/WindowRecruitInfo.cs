/*
 * Draws a fixed-layout detail panel for one character. It shows a portrait, an info block (face,
 * name, class, level and UP), three stat panels and an elemental affinity grid. Each stat row
 * shows the total, the part that comes from rank bonuses and a letter rank. A right-hand column
 * shows either equipment, or skills plus status-resistance icons. The character's attack skills
 * are looked up in the game database whenever a character is assigned, and DrawOnContents reads
 * that list together with live character values on every draw. LoadContent must run before drawing
 * so the walk and jump icons exist, and SwitchDetails toggles the right-hand column between its
 * two views.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrineFen
{
    /// <summary>
    /// Window sized 27 by 13 tiles, split into three 9-tile columns: portrait and info on the left,
    /// stat panels in the middle, and elements plus the switchable view on the right.
    /// </summary>
    class WindowRecruitInfo : Window
    {
        /// <summary>
        /// Selects what fills the upper ten tiles of the right column: the equipment list, or the
        /// skill list stacked above the status-resistance grid.
        /// </summary>
        enum StatusViewMode { Equipment, Skills }

        private Character character;
        /// <summary>
        /// Assigning a character rebuilds the cached skill list and calls Refresh, but only when a
        /// different reference is assigned. Reassigning the same character therefore keeps the old
        /// list even if its skills have changed since.
        /// </summary>
        public Character Character
        {
            get { return character; }
            set
            {
                // The value must not be null, because its SkillIds are read straight after the
                // assignment.
                if (character != value)
                {
                    character = value;
                    // A new list replaces the old one, and only Attack-category skill ids are
                    // resolved, in the order SkillIds returns them.
                    skills = new List<ValsaRel.SkillData>();
                    for (int i = 0; i < character.SkillIds(ValsaRel.SkillCategory.Attack).Count; i++)
                    {
                        skills.Add(((Jalvelio)Game).db.SkillData(character.SkillIds(ValsaRel.SkillCategory.Attack)[i]));
                    }

                    Refresh();
                }
            }
        }

        private Party party;

        private Texture2D walk;
        private Texture2D jump;
        /// <summary>
        /// Skill data resolved from the database for the current character; DrawOnContents shows
        /// the first five entries at most.
        /// </summary>
        private List<ValsaRel.SkillData> skills;
        /// <summary>
        /// Starts as Equipment in the constructor and changes only through SwitchDetails.
        /// </summary>
        private StatusViewMode statusViewMode;

        /// <summary>
        /// Builds the skill list the same way the Character setter does, but without calling
        /// Refresh, and opens in the equipment view.
        /// </summary>
        public WindowRecruitInfo(Game game, int x, int y, Character character, Party party) : base(game, x, y, 27 * Window.TILE, 13 * Window.TILE)
        {
            this.party = party;

            this.character = character;
            skills = new List<ValsaRel.SkillData>();
            for (int i = 0; i < character.SkillIds(ValsaRel.SkillCategory.Attack).Count; i++)
            {
                skills.Add(((Jalvelio)Game).db.SkillData(character.SkillIds(ValsaRel.SkillCategory.Attack)[i]));
            }

            statusViewMode = StatusViewMode.Equipment;
        }

        protected override void LoadContent()
        {
            // The base class loads its content first. The two icons are then loaded here because
            // the movement panel draws them on every frame.
            base.LoadContent();

            walk = Game.Content.Load<Texture2D>("Resources/Pictures/walk");
            jump = Game.Content.Load<Texture2D>("Resources/Pictures/jump");
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The portrait fills the left column below the three-tile info block. Every frame
            // begins 2 pixels down, so the panels line up with the top margin.
            Rectangle portraitDrawFrame = new Rectangle(0, 2 + TILE * 3, TILE * 9, TILE * 10);

            Rectangle drawFrameInfo = new Rectangle(0, 2, TILE * 9, TILE * 3);
            Rectangle drawFrameStatsMove = new Rectangle(TILE * 9, 2, TILE * 9, TILE * 3);
            Rectangle drawFrameStatsLife = new Rectangle(TILE * 9, 2 + TILE * 3, TILE * 9, TILE * 3);
            Rectangle drawFrameStatsBattle = new Rectangle(TILE * 9, 2 + TILE * 6, TILE * 9, TILE * 7);
            Rectangle drawFrameSkills = new Rectangle(TILE * 18, 2, TILE * 9, TILE * 6);
            Rectangle drawFrameStates = new Rectangle(TILE * 18, 2 + TILE * 6, TILE * 9, TILE * 4);
            Rectangle drawFrameElements = new Rectangle(TILE * 18, 2 + TILE * 10, TILE * 9, TILE * 3);
            // Takes the same space as the skills frame and the states frame together (6 + 4
            // tiles), which is why only one of the two layouts is framed below.
            Rectangle drawFrameEquipment = new Rectangle(TILE * 18, 2, TILE * 9, TILE * 10);

            // The whole portrait texture is stretched into the frame, whatever its own size.
            spriteBatch.Draw(character.characterClass.portrait, portraitDrawFrame, character.characterClass.portrait.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);

            DrawFrame(spriteBatch, drawFrameInfo, skinTransparentBrownPanel);
            DrawFrame(spriteBatch, drawFrameStatsLife, skinTransparentBrownPanel);
            DrawFrame(spriteBatch, drawFrameStatsMove, skinTransparentBrownPanel);
            DrawFrame(spriteBatch, drawFrameStatsBattle, skinTransparentBrownPanel);
            DrawFrame(spriteBatch, drawFrameElements, skinTransparentBrownPanel);
            if (statusViewMode == StatusViewMode.Equipment)
            {
                DrawFrame(spriteBatch, drawFrameEquipment, skinTransparentBrownPanel);
            }
            else
            {
                DrawFrame(spriteBatch, drawFrameSkills, skinTransparentBrownPanel);
                DrawFrame(spriteBatch, drawFrameStates, skinTransparentBrownPanel);
            }

            #region Stat Status Ranks
            // Indices are shared by stats, rankBonusStats, ranks and GameValues.STAT_SHORT_NAMES:
            // 0–1 go to the life panel, 2–7 to the battle panel, 8 (speed) to the movement panel,
            // and 9–10 (walk range, jump) are shown beside icons.
            int[] stats = new int[] { character.MaxHP, character.MaxMP, character.Strength, character.Intelligence, character.Accuracy, character.Dexterity, character.Vitality, character.Resist, character.Speed, character.WalkRange, character.Jump };
            // Scales each current stat by the rank bonus's share of class base plus bonus. For
            // example, base 40, bonus 10 and current 100 gives 10 × 100 / 50 = 20 shown as the
            // bonus. The two trailing zeros keep walk range and jump without a bonus.
            float[] rankBonusStats = new float[] { (character.maxHpRankBonus) * character.MaxHP / (character.characterClass.maxHp + character.maxHpRankBonus),
                    (character.maxMpRankBonus) * character.MaxMP / (character.characterClass.maxMp + character.maxMpRankBonus),
                    (character.strengthRankBonus) * character.Strength / (character.characterClass.strength + character.strengthRankBonus),
                    (character.intelligenceRankBonus) * character.Intelligence / (character.characterClass.intelligence + character.intelligenceRankBonus),
                    (character.accuracyRankBonus) * character.Accuracy / (character.characterClass.accuracy + character.accuracyRankBonus),
                    (character.dexterityRankBonus) * character.Dexterity / (character.characterClass.dexterity + character.dexterityRankBonus),
                    (character.vitalityRankBonus) * character.Vitality / (character.characterClass.vitality + character.vitalityRankBonus),
                    (character.resistRankBonus) * character.Resist / (character.characterClass.resist + character.resistRankBonus),
                    (character.speedRankBonus) * character.Speed / (character.characterClass.speed + character.speedRankBonus), 0f, 0f};
            // The two empty ranks pair with walk range and jump, which are never looked up in
            // colorFromRank.
            string[] ranks = new string[] { character.characterClass.maxHpRank, character.characterClass.maxMpRank, character.characterClass.strengthRank, character.characterClass.intelligenceRank, character.characterClass.accuracyRank, character.characterClass.dexterityRank, character.characterClass.vitalityRank, character.characterClass.resistRank, character.characterClass.speedRank, "", "" };
            // The indexer is used for lookups, so every rank shown (indices 0–8) must be one of
            // the five letters A–E.
            Dictionary<string, Color> colorFromRank = new Dictionary<string, Color>();
            colorFromRank.Add("A", Color.Tomato);
            colorFromRank.Add("B", Color.PaleGreen);
            colorFromRank.Add("C", Color.LightBlue);
            colorFromRank.Add("D", Color.Thistle);
            colorFromRank.Add("E", Color.DarkViolet);

            int statsRankX = drawFrameStatsLife.X + 12;
            int statsRankY = drawFrameStatsLife.Y + 12;

            Rectangle statsRankLabel = new Rectangle(statsRankX - 12, statsRankY - 14, 8 * 15, 14);
            DrawText(spriteBatch, systemFont, "Life Stats", statsRankLabel, systemColor, textBorderColor, 0.1f);
            // The bonus and number frames both start 60 pixels in. The 40-pixel bonus box ends
            // well before the 96-pixel number box, so a right-aligned "+20" sits just left of the
            // total, and the rank column follows at 156.
            Rectangle statRankDrawFrameShort = new Rectangle(statsRankX, statsRankY + 2, 60, 18);
            Rectangle statRankDrawFrameBonus = new Rectangle(statsRankX + 60, statsRankY, 40, 18);
            Rectangle statRankDrawFrameNumber = new Rectangle(statsRankX + 60, statsRankY, 48 * 2, 24);
            Rectangle statRankDrawFrameRank = new Rectangle(statsRankX + 60 * 2 + 36, statsRankY, 36, 24);
            // Only HP and MP (indices 0 and 1) belong to the life panel.
            for (int i = 0; i < 2; i++)
            {
                DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], statRankDrawFrameShort, systemColor, systemBorderColor, 0.1f);
                Color textColorBonus = textColor;
                // The bonus is shown only when it is at least 1 after truncation, so a fractional
                // bonus leaves the row without a "+" value.
                if ((int)rankBonusStats[i] > 0)
                {
                    // Tints the bonus text by the bonus's share of the total. With a share of 0.2,
                    // blue drops by 800 × 0.2 = 160 and green by 1200 × (0.2 − 0.15) = 60. Green
                    // stays unchanged until the share passes 0.15.
                    textColorBonus.B -= (byte)(800f * rankBonusStats[i] / stats[i]);
                    textColorBonus.G -= (byte)(1200f * Math.Max(0, rankBonusStats[i] / stats[i] - 0.15));
                    DrawText(spriteBatch, numbersFont, "+" + ((int)rankBonusStats[i]).ToString(), statRankDrawFrameBonus, textColorBonus, textBorderColor, 0.1f, TextAlign.Right);
                }
                DrawText(spriteBatch, numbersFont, stats[i].ToString(), statRankDrawFrameNumber, textColor, textBorderColor, 0.1f, TextAlign.Right);
                Color textColorRank = colorFromRank[ranks[i]];
                DrawText(spriteBatch, font, ranks[i], statRankDrawFrameRank, textColorRank, textBorderColor, 0.1f, TextAlign.Right);

                // Each row is 24 pixels tall, and all four boxes move together so a row's parts
                // stay aligned.
                statRankDrawFrameShort.Y += 24;
                statRankDrawFrameBonus.Y += 24;
                statRankDrawFrameNumber.Y += 24;
                statRankDrawFrameRank.Y += 24;
            }
            #endregion

            #region Move Stats
            int statsMoveX = drawFrameStatsMove.X + 12;
            int statsMoveY = drawFrameStatsMove.Y + 12;

            Rectangle statsMoveLabel = new Rectangle(statsMoveX - 12, statsMoveY - 14, 8 * 15, 14);
            DrawText(spriteBatch, systemFont, "Movement Stats", statsMoveLabel, systemColor, textBorderColor, 0.1f);

            Rectangle movementIcon = new Rectangle(statsMoveX, statsMoveY, 24, 24);
            Rectangle moveNumber;
            Rectangle jumpIcon;
            Rectangle jumpNumber;
            moveNumber = new Rectangle(statsMoveX + 24 + 2, statsMoveY, 18, 24);
            jumpIcon = new Rectangle(statsMoveX + 54, statsMoveY, 24, 24);
            jumpNumber = new Rectangle(statsMoveX + 54 + 24 + 2, statsMoveY, 18, 24);
            spriteBatch.Draw(walk, movementIcon, walk.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            // stats[9] is walk range and stats[10] is jump, each drawn next to its icon in its own
            // color.
            DrawText(spriteBatch, numbersFont, stats[9].ToString(), moveNumber, Color.LightGoldenrodYellow, textBorderColor, 0.1f, TextAlign.Right);
            spriteBatch.Draw(jump, jumpIcon, jump.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, numbersFont, stats[10].ToString(), jumpNumber, Color.LightSteelBlue, textBorderColor, 0.1f, TextAlign.Right);

            // The speed row sits one 24-pixel row below the walk and jump icons. In this panel the
            // speed total also uses the tinted color, not only the bonus.
            Rectangle statMDrawFrameShort = new Rectangle(statsMoveX, statsMoveY + 24 + 2, 60, 18);
            Rectangle statMDrawFrameBonus = new Rectangle(statsMoveX + 60, statsMoveY + 24, 40, 18);
            Rectangle statMDrawFrameNumber = new Rectangle(statsMoveX + 60, statsMoveY + 24, 48 * 2, 24);
            Rectangle statMDrawFrameRank = new Rectangle(statsMoveX + 60 * 2 + 36, statsMoveY + 24, 36, 24);
            DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[8], statMDrawFrameShort, systemColor, systemBorderColor, 0.1f);
            Color textColor2 = textColor;
            if ((int)rankBonusStats[8] > 0)
            {
                textColor2.B -= (byte)(800f * rankBonusStats[8] / stats[8]);
                textColor2.G -= (byte)(1200f * Math.Max(0, rankBonusStats[8] / stats[8] - 0.15));
                DrawText(spriteBatch, numbersFont, "+" + ((int)rankBonusStats[8]).ToString(), statMDrawFrameBonus, textColor2, textBorderColor, 0.1f, TextAlign.Right);
            }
            DrawText(spriteBatch, numbersFont, stats[8].ToString(), statMDrawFrameNumber, textColor2, textBorderColor, 0.1f, TextAlign.Right);
            Color textColor3 = colorFromRank[ranks[8]];
            DrawText(spriteBatch, font, ranks[8], statMDrawFrameRank, textColor3, textBorderColor, 0.1f, TextAlign.Right);
            #endregion

            #region Battle Stats
            int statsPhyX = drawFrameStatsBattle.X + 12;
            int statsPhyY = drawFrameStatsBattle.Y + 12;

            Rectangle statsPhyLabel = new Rectangle(statsPhyX - 12, statsPhyY - 14, 8 * 15, 14);
            DrawText(spriteBatch, systemFont, "Battle Stats", statsPhyLabel, systemColor, textBorderColor, 0.1f);
            Rectangle statPDrawFrameShort = new Rectangle(statsPhyX, statsPhyY + 2, 60, 18);
            Rectangle statPDrawFrameBonus = new Rectangle(statsPhyX + 60, statsPhyY, 40, 18);
            Rectangle statPDrawFrameNumber = new Rectangle(statsPhyX + 60, statsPhyY, 48 * 2, 24);
            Rectangle statPDrawFrameRank = new Rectangle(statsPhyX + 60 * 2 + 36, statsPhyY, 36, 24);
            // Indices 2 through 7 give six rows of 24 pixels inside the seven-tile battle frame.
            // As in the movement panel, the tinted color is used for the total as well.
            for (int i = 2; i < 8; i++)
            {
                DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], statPDrawFrameShort, systemColor, systemBorderColor, 0.1f);
                Color textColor3p = textColor;
                if ((int)rankBonusStats[i] > 0)
                {
                    textColor3p.B -= (byte)(800f * rankBonusStats[i] / stats[i]);
                    textColor3p.G -= (byte)(1200f * Math.Max(0, rankBonusStats[i] / stats[i] - 0.15));
                    DrawText(spriteBatch, numbersFont, "+" + ((int)rankBonusStats[i]).ToString(), statPDrawFrameBonus, textColor3p, textBorderColor, 0.1f, TextAlign.Right);
                }
                DrawText(spriteBatch, numbersFont, stats[i].ToString(), statPDrawFrameNumber, textColor3p, textBorderColor, 0.1f, TextAlign.Right);
                // The same color variable is reused for the rank letter once the number has been
                // drawn.
                textColor3p = colorFromRank[ranks[i]];
                DrawText(spriteBatch, font, ranks[i], statPDrawFrameRank, textColor3p, textBorderColor, 0.1f, TextAlign.Right);

                statPDrawFrameShort.Y += 24;
                statPDrawFrameBonus.Y += 24;
                statPDrawFrameNumber.Y += 24;
                statPDrawFrameRank.Y += 24;
            }
            #endregion

            #region Recruit Stats
            int infoX = drawFrameInfo.X + 12;
            int infoY = drawFrameInfo.Y + 12;

            Rectangle infoLabel = new Rectangle(infoX - 12, infoY - 14, 8 * 15, 14);
            DrawText(spriteBatch, systemFont, "Info", infoLabel, systemColor, textBorderColor, 0.1f);
            Rectangle infoFace = new Rectangle(infoX, infoY, 48, 48);
            Rectangle infoName = new Rectangle(infoX + 48 + 4, infoY, 8 * 15, 24);
            Rectangle infoClass = new Rectangle(infoX + 48 + 4, infoY + 24, 8 * 12, 18);
            Rectangle infoLvLabel = new Rectangle(infoX + 48 + 4 + 8 * 12 + 4, infoY + 24, 16, 18);
            Rectangle infoLv = new Rectangle(infoX + 48 + 4 + 8 * 12 + 4 + 16, infoY + 24, 20, 18);
            Rectangle infoUpLabel = new Rectangle(infoX + 48 + 4, infoY + 24 * 2 - 6, 36, 16);
            Rectangle infoUp = new Rectangle(infoX + 48 + 4 + 36 + 2, infoY + 24 * 2 - 6, 98, 16);
            // The source rectangle covers the whole face texture, so the face is scaled down to a
            // 48-pixel square.
            Rectangle faceSource = new Rectangle(0, 0, character.Face.Width, character.Face.Height);
            spriteBatch.Draw(character.Face, infoFace, faceSource, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, character.name, infoName, textColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, font, character.characterClass.name, infoClass, Color.Silver, textBorderColor, 0.1f);
            DrawText(spriteBatch, font, "Lv", infoLvLabel, systemColor, textBorderColor, 0.1f);
            DrawText(spriteBatch, numbersFont, character.level.ToString(), infoLv, textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, "UP", infoUpLabel, Color.Khaki, textBorderColor, 0.1f);
            // The shared builder is emptied before appending, so text from any earlier use does
            // not prefix the UP value.
            sb.Length = 0;
            sb.AppendNumber(character.up);
            DrawText(spriteBatch, numbersFont, sb.ToString(), infoUp, textColor, textBorderColor, 0.1f, TextAlign.Right);
            #endregion

            #region Element Elements
            int statsElementsX = drawFrameElements.X + 12;
            int statsElementsY = drawFrameElements.Y + 12;

            Rectangle statsElementsLabel = new Rectangle(statsElementsX - 12, statsElementsY - 14, 8 * 15, 14);
            DrawText(spriteBatch, systemFont, "Elemental Affinity", statsElementsLabel, systemColor, textBorderColor, 0.1f);
            int counter = 0;
            // Every element in the database gets a cell, in database order, in a grid four cells
            // wide.
            foreach (var element in ((Jalvelio)Game).db.elements)
            {
                // Cells are 48 pixels apart across and 24 down. For example, the sixth element
                // (counter 5) goes to column 1 of row 1, at x + 48, y + 24.
                int drawElementX = statsElementsX + (counter % 4) * 48;
                int drawElementY = statsElementsY + (counter / 4) * 24;
                Rectangle elementIcon = new Rectangle(drawElementX, drawElementY, 24, 24);
                Rectangle elementNumber = new Rectangle(drawElementX + 24, drawElementY, 16 + 4, 24);
                spriteBatch.Draw(element.icon, elementIcon, element.icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                elementNumber = new Rectangle(drawElementX + 24, drawElementY, 16 + 4 + 2, 16);
                // The factor is drawn as its absolute value, so the sign is shown only by color:
                // light green when negative, white otherwise.
                Color elementNumberColor = character.ElementalDamageFactor(element.element) >= 0 ? Color.White : Color.LightGreen;
                DrawText(spriteBatch, numbersFont, Math.Abs(character.ElementalDamageFactor(element.element)).ToString(), elementNumber, elementNumberColor, textBorderColor, 0.1f, TextAlign.Right);
                counter++;
            }
            #endregion

            if (statusViewMode == StatusViewMode.Skills)
            {
                #region States Stats
                int statsStatesX = drawFrameStates.X + 12;
                int statsStatesY = drawFrameStates.Y + 12;

                Rectangle statsStatesLabel = new Rectangle(statsStatesX - 12, statsStatesY - 14, 180, 14);
                DrawText(spriteBatch, systemFont, "Status Ailment Resistance", statsStatesLabel, systemColor, textBorderColor, 0.1f);
                // The element counter is reused and reset here, so the states grid starts at its
                // own first cell.
                counter = 0;
                foreach (var state in ((Jalvelio)Game).db.states)
                {
                    int drawStateX = statsStatesX + (counter % 4) * 48;
                    int drawStateY = statsStatesY + (counter / 4) * 24;
                    Rectangle stateIcon = new Rectangle(drawStateX, drawStateY, 24, 24);
                    Rectangle stateIconRect = new Rectangle(0, 0, state.icon.Width, state.icon.Height);
                    Rectangle stateDefIcon = new Rectangle(drawStateX + 24, drawStateY, 20, 24);
                    spriteBatch.Draw(state.icon, stateIcon, stateIconRect, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                    // The value returned by StateResistance indexes stateDefIcons directly. The
                    // source rectangle is taken from entry 0, so every entry is drawn as if it had
                    // that entry's size.
                    spriteBatch.Draw(stateDefIcons[character.StateResistance(state.id)], stateDefIcon, stateDefIcons[0].Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                    counter++;
                }
                #endregion

                #region Skill Stats
                int statsSkillX = drawFrameSkills.X + 12;
                int statsSkillY = drawFrameSkills.Y + 12;

                Rectangle statsSkillLabel = new Rectangle(statsSkillX - 12, statsSkillY - 14, 8 * 15, 14);
                DrawText(spriteBatch, systemFont, "Skills", statsSkillLabel, systemColor, textBorderColor, 0.1f);
                // Only the first five skills are listed, one per 24-pixel row inside the six-tile
                // skills frame. Any further skills are not shown.
                for (int i = 0; i < Math.Min(5, skills.Count); i++)
                {
                    var skill = skills[i];
                    Rectangle skillIcon = new Rectangle(statsSkillX, statsSkillY, 24, 24);
                    Rectangle skillLabel = new Rectangle(statsSkillX + 24 + 2, statsSkillY, 16 * 9 + 2, 24);
                    Rectangle skillIconRect = new Rectangle(0, 0, skill.icon.Width, skill.icon.Height);
                    spriteBatch.Draw(skill.icon, skillIcon, skillIconRect, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                    DrawText(spriteBatch, font, skill.name, skillLabel, textColor, textBorderColor, 0.1f);
                    statsSkillY += 24;
                }
                #endregion
            }
            else
            {
                #region Equipment Slots
                int statsEquipX = drawFrameEquipment.X + 12;
                int statsEquipY = drawFrameEquipment.Y + 12;

                Rectangle statsEquipLabel = new Rectangle(statsEquipX - 12, statsEquipY - 14, 8 * 15, 14);
                DrawText(spriteBatch, systemFont, "Equipment", statsEquipLabel, systemColor, textBorderColor, 0.1f);
                // One row per equipment slot, in slot order.
                for (int i = 0; i < character.equipmentSlots.Count; i++)
                {
                    EquipmentItem equipment = character.equipmentSlots[i].equippedObject;
                    Rectangle equippedIcon = new Rectangle(statsEquipX, statsEquipY, 24, 24);
                    Rectangle equippedNameRectangle = new Rectangle(statsEquipX + 24 + 2, statsEquipY, 8 * 24 + 2, 24);
                    // An empty slot draws nothing, but the row position still advances below, so
                    // each slot keeps a fixed row.
                    if (equipment != null)
                    {
                        string equippedName = equipment.Name();
                        spriteBatch.Draw(equipment.Icon, equippedIcon, equipment.Icon.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                        DrawText(spriteBatch, font, equippedName, equippedNameRectangle, textColor, textBorderColor, 0.1f);
                    }
                    statsEquipY += 24;
                }
                #endregion
            }
        }

        /// <summary>
        /// Toggles between the two right-column views, plays the select sound and calls Refresh
        /// after the change, as the Character setter does.
        /// </summary>
        public void SwitchDetails()
        {
            if (statusViewMode == StatusViewMode.Equipment)
            {
                statusViewMode = StatusViewMode.Skills;
            }
            else
            {
                statusViewMode = StatusViewMode.Equipment;
            }
            // The sound effect is loaded through the content manager on each call and then played.
            SoundEffect sfx = this.Game.Content.Load<SoundEffect>("Resources/Sounds/Select");
            sfx.Play();
            Refresh();
        }
    }
}
