/*
 * Draws a fixed-layout status panel for one character inside a 240 by 416 window, and can
 * highlight stats that a selected skill boosts. The Character and Skill setters swap the shown
 * data and call Refresh only when the value changes. LoadContent fetches the walk and jump icons.
 * DrawOnContents paints six brown frames stacked top to bottom, then fills them with text and
 * images. The frames are drawn even while no character is set, but their contents are skipped.
 * Stat values come straight from the character; the skill only decides whether a value is drawn in
 * light green.
 */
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
    class WindowCharacterStatusSkillsShop : Window
    {
        /// <summary>
        /// Shown character; while null, only the empty frames are drawn.
        /// </summary>
        private Character character;
        /// <summary>
        /// Optional skill; when null, every bonus entry in the stat table is 0, so no value is
        /// highlighted.
        /// </summary>
        private SkillData skill;
        /// <summary>
        /// Icons beside the walk and jump counts; LoadContent must run before the first draw with a
        /// character, since both are drawn unconditionally.
        /// </summary>
        private Texture2D walk;
        private Texture2D jump;

        /// <summary>
        /// Write-only; assigning the same reference again skips Refresh, while any different value,
        /// including null, triggers it.
        /// </summary>
        public Character Character
        {
            set
            {
                if (this.character != value)
                {
                    this.character = value;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Uses the same change check as Character; the skill only affects the highlight colour of
        /// statData rows 2 to 8.
        /// </summary>
        public SkillData Skill
        {
            set
            {
                if (this.skill != value)
                {
                    this.skill = value;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Stores the initial character without calling Refresh; the window size is fixed at 240 by
        /// 416.
        /// </summary>
        public WindowCharacterStatusSkillsShop(Game game, int x, int y, Character character)
            : base(game, x, y, 240, 416)
        {
            this.character = character;
            this.title = "STATUS";
        }

        /// <summary>
        /// base.LoadContent runs first, then both icons are loaded through the game's content
        /// manager.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            walk = Game.Content.Load<Texture2D>("Resources/Pictures/walk");
            jump = Game.Content.Load<Texture2D>("Resources/Pictures/jump");
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Below the info frame, the other frames tile down to 416: life at 96–144, movement at
            // 144–192, battle at 192–296, attack/defense at 296–368 and weapon at 368–416, so
            // attack/defense sits above weapon even though it is declared after it.
            Rectangle infoFrame = new Rectangle(0, 0, 10 * Window.TILE, 4 * Window.TILE);
            Rectangle lifeStatsFrame = new Rectangle(0, 96, 240, 48);
            Rectangle movementStatsFrame = new Rectangle(0, 144, 240, 48);
            Rectangle battleStatsFrame = new Rectangle(0, 192, 240, 104);
            Rectangle weaponFrame = new Rectangle(0, 368, 240, 48);
            Rectangle attackDefenseFrame = new Rectangle(0, 296, 240, 72);

            DrawFrame(spriteBatch, infoFrame, this.skinTransparentBrownPanel);
            DrawFrame(spriteBatch, lifeStatsFrame, this.skinTransparentBrownPanel);
            DrawFrame(spriteBatch, movementStatsFrame, this.skinTransparentBrownPanel);
            DrawFrame(spriteBatch, battleStatsFrame, this.skinTransparentBrownPanel);
            DrawFrame(spriteBatch, weaponFrame, this.skinTransparentBrownPanel);
            DrawFrame(spriteBatch, attackDefenseFrame, this.skinTransparentBrownPanel);

            // The frames are drawn before this check so that an empty window still shows its
            // layout.
            if (this.character == null)
                return;

            // Each row holds a stat value. Rows 2 to 8 also hold the selected skill's matching
            // field as a second entry; rows 0, 1, 9 and 10 have one entry only, so only rows 2 to
            // 8 may be read at [1]. Rows 0 to 8 must stay in the order of
            // GameValues.STAT_SHORT_NAMES, which supplies the labels by the same index.
            int[][] statData = new int[11][] {
				new int[] {this.character.MaxHP}, 
				new int[] {this.character.MaxMP},
				new int[] {this.character.Strength, this.skill != null ? this.skill.strenghtF : 0},
				new int[] {this.character.Intelligence, this.skill != null ? this.skill.mindF : 0},
				new int[] {this.character.Accuracy, this.skill != null ? this.skill.accuracyF : 0}, 
				new int[] {this.character.Dexterity, this.skill != null ? this.skill.dexterityF : 0},
                new int[] {this.character.Vitality, this.skill != null ? this.skill.vitalityF : 0},
				new int[] {this.character.Resist, this.skill != null ? this.skill.resistF : 0}, 
                new int[] {this.character.Speed, this.skill != null ? this.skill.speedF : 0},
				new int[] {this.character.WalkRange}, 
				new int[] {this.character.Jump}
            };

            // Section headers sit 2 pixels above their frame's top edge, at y 94, 142 and 190
            // against frames starting at 96, 144 and 192.
            Rectangle rectLifeHeader = new Rectangle(0, 94, 120, 14);
            DrawText(spriteBatch, systemFont, "Life Stats", rectLifeHeader, this.systemColor, Window.textBorderColor, 0.1f);

            // Each loop draws one row: index 0 in the left column here, then index 1 at x 132 in
            // the next loop. Labels are 2 pixels lower and 6 pixels shorter than their value
            // boxes, so both share a centre line.
            Rectangle rect1 = new Rectangle(12, 110, 48, 18);
            Rectangle rect2 = new Rectangle(60, 108, 48, 24);
            for (int i = 0; i < 1; i++)
            {
                DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], rect1, this.systemColor, this.systemBorderColor, 0.1f);
                DrawText(spriteBatch, numbersFont, statData[i][0].ToString(), rect2, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
                rect1.Y += 24;
                rect2.Y += 24;
            }
            rect1 = new Rectangle(132, 110, 48, 18);
            rect2 = new Rectangle(180, 108, 48, 24);
            for (int i = 1; i < 2; i++)
            {
                DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], rect1, this.systemColor, this.systemBorderColor, 0.1f);
                DrawText(spriteBatch, numbersFont, statData[i][0].ToString(), rect2, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
                rect1.Y += 24;
                rect2.Y += 24;
            }

            Rectangle rectMovementHeader = new Rectangle(0, 142, 120, 14);
            DrawText(spriteBatch, systemFont, "Movement Stats", rectMovementHeader, this.systemColor, Window.textBorderColor, 0.1f);

            // Walk and jump show icons instead of name labels: each 24-pixel icon is followed by
            // an 18-pixel right-aligned number from statData rows 9 and 10.
            Rectangle rectWalkIcon = new Rectangle(12, 156, 24, 24);
            Rectangle rectWalkText = new Rectangle(38, 156, 18, 24);
            Rectangle rectJumpIcon = new Rectangle(66, 156, 24, 24);
            Rectangle rectJumpText = new Rectangle(92, 156, 18, 24);
            spriteBatch.Draw(this.walk, rectWalkIcon, this.walk.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, numbersFont, statData[9][0].ToString(), rectWalkText, Color.LightGoldenrodYellow, Window.textBorderColor, 0.1f, TextAlign.Right);
            spriteBatch.Draw(this.jump, rectJumpIcon, this.jump.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, numbersFont, statData[10][0].ToString(), rectJumpText, Color.LightSteelBlue, Window.textBorderColor, 0.1f, TextAlign.Right);

            // Index 8 sits in the right half of the movement frame and, unlike walk and jump, can
            // be highlighted by a skill bonus.
            Rectangle rect9Name = new Rectangle(132, 158, 60, 18);
            Rectangle rect9Value = new Rectangle(192, 156, 36, 24);
            DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[8], rect9Name, this.systemColor, this.systemBorderColor, 0.1f);
            // A bonus field above 0 turns the value light green; zero or negative keeps the normal
            // text colour.
            DrawText(spriteBatch, numbersFont, statData[8][0].ToString(), rect9Value, statData[8][1] > 0 ? Color.LightGreen : Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

            Rectangle rectBattleHeader = new Rectangle(0, 190, 120, 14);
            DrawText(spriteBatch, systemFont, "Battle Stats", rectBattleHeader, this.systemColor, Window.textBorderColor, 0.1f);

            // Battle stats use two columns of three rows, indices 2–4 at x 12 and 5–7 at x 132,
            // each row 24 pixels below the last, so the rows land at y 206, 230 and 254 inside the
            // frame spanning 192 to 296.
            rect1 = new Rectangle(12, 206, 60, 18);
            rect2 = new Rectangle(72, 204, 36, 24);
            for (int i = 2; i < 5; i++)
            {
                DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], rect1, this.systemColor, this.systemBorderColor, 0.1f);
                DrawText(spriteBatch, numbersFont, statData[i][0].ToString(), rect2, statData[i][1] > 0 ? Color.LightGreen : Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
                rect1.Y += 24;
                rect2.Y += 24;
            }
            rect1 = new Rectangle(132, 206, 60, 18);
            rect2 = new Rectangle(192, 204, 36, 24);
            for (int i = 5; i < 8; i++)
            {
                DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], rect1, this.systemColor, this.systemBorderColor, 0.1f);
                DrawText(spriteBatch, numbersFont, statData[i][0].ToString(), rect2, statData[i][1] > 0 ? Color.LightGreen : Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
                rect1.Y += 24;
                rect2.Y += 24;
            }

            int xOrigin, yOrigin;
            Rectangle infoHeader, faceRect, nameRect, classRect;
            Rectangle levelLabel, levelValue, upLabel, upValue;

            // Later blocks are placed from a frame corner plus a 12-pixel inset. Each header is
            // pulled back to the frame edge and 14 pixels above the inset, which puts the info
            // header at y -2.
            xOrigin = infoFrame.X + 12;
            yOrigin = infoFrame.Y + 12;

            infoHeader = new Rectangle(xOrigin - 12, yOrigin - 14, 120, 14);
            faceRect = new Rectangle(xOrigin, yOrigin, 72, 72);
            nameRect = new Rectangle(xOrigin + 84, yOrigin, 120, 24);
            classRect = new Rectangle(xOrigin + 84, yOrigin + 24, 120, 18);

            levelLabel = new Rectangle(xOrigin + 4, yOrigin + 48, 24, 24);
            levelValue = new Rectangle(xOrigin + 30, yOrigin + 48, 40, 24);
            upLabel = new Rectangle(xOrigin + 84, yOrigin + 48, 36, 24);
            upValue = new Rectangle(xOrigin + 84 + 38, yOrigin + 48, 96, 24);

            DrawText(spriteBatch, systemFont, "Info", infoHeader, this.systemColor, Window.textBorderColor, 0.1f);
            // The source covers the whole face texture, so it is scaled into the 72 by 72 box
            // whatever its size.
            Rectangle faceSource = new Rectangle(0, 0, this.character.Face.Width, this.character.Face.Height);
            spriteBatch.Draw(this.character.Face, faceRect, faceSource, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, this.character.name, nameRect, Window.textColor, Window.textBorderColor, 0.1f);
            DrawText(spriteBatch, font, this.character.characterClass.name, classRect, Window.textColor, Window.textBorderColor, 0.1f);
            // The level label and value use depth 0.15 rather than the 0.1 used elsewhere.
            DrawText(spriteBatch, systemFont, "Lv", levelLabel, this.systemColor, Window.textBorderColor, 0.15f);
            DrawText(spriteBatch, numbersFont, this.character.level.ToString(), levelValue, Window.textColor, Window.textBorderColor, 0.15f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, "UP", upLabel, Color.Khaki, Window.textBorderColor, 0.1f);
            DrawText(spriteBatch, numbersFont, this.character.up.ToString(), upValue, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

            // ATK and EVA stack 24 pixels apart in the left column; their boxes are rebuilt from a
            // second origin rather than shifted.
            xOrigin = attackDefenseFrame.X + 12;
            yOrigin = attackDefenseFrame.Y + 12;
            Rectangle aspectHeader = new Rectangle(xOrigin - 12, yOrigin - 14, 120, 14);
            DrawText(spriteBatch, systemFont, "Attack/Defense", aspectHeader, this.systemColor, Window.textBorderColor, 0.1f);
            Rectangle defaultLabel = new Rectangle(xOrigin, yOrigin + 2, 60, 18);
            Rectangle defaultValue = new Rectangle(xOrigin + 60, yOrigin, 36, 24);
            DrawText(spriteBatch, systemFont, "ATK", defaultLabel, this.systemColor, this.systemBorderColor, 0.1f);
            DrawText(spriteBatch, numbersFont, this.character.Attack.ToString(), defaultValue, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

            xOrigin = attackDefenseFrame.X + 12;
            yOrigin = attackDefenseFrame.Y + 36;
            defaultLabel = new Rectangle(xOrigin, yOrigin + 2, 60, 18);
            defaultValue = new Rectangle(xOrigin + 60, yOrigin, 36, 24);
            DrawText(spriteBatch, systemFont, "EVA", defaultLabel, this.systemColor, this.systemBorderColor, 0.1f);
            DrawText(spriteBatch, numbersFont, this.character.Evasion.ToString(), defaultValue, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);

            // The right column starts 132 pixels into the frame (144 minus the 12 inset), matching
            // x 132 in the other right-hand columns.
            xOrigin = attackDefenseFrame.X - 12 + 144;
            yOrigin = attackDefenseFrame.Y + 12;
            Rectangle textRect;
            Rectangle valueRect;
            textRect = new Rectangle(xOrigin, yOrigin + 2, 60, 18);
            valueRect = new Rectangle(xOrigin + 60, yOrigin, 36, 24);

            // The name and value arrays are parallel, and the loop moves both boxes down 24 pixels
            // per entry.
            string[] strings = { "P-DEF", "M-DEF" };
            int[] values = { this.character.PDef, this.character.MDef };
            for (int i = 0; i < strings.Length; i++)
            {
                DrawText(spriteBatch, systemFont, strings[i], textRect, this.systemColor, this.systemBorderColor, 0.1f);
                DrawText(spriteBatch, numbersFont, values[i].ToString(), valueRect, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
                textRect.Y += 24;
                valueRect.Y += 24;
            }

            xOrigin = weaponFrame.X + 12;
            yOrigin = weaponFrame.Y + 12;
            Rectangle weaponHeader = new Rectangle(xOrigin - 12, yOrigin - 14, 120, 14);
            DrawText(spriteBatch, systemFont, "Weapon", weaponHeader, this.systemColor, Window.textBorderColor, 0.1f);
            Rectangle iconRect = new Rectangle(xOrigin, yOrigin, 24, 24);
            // The name starts 28 pixels past the inset, leaving a 4-pixel gap after the 24-pixel
            // icon; at 188 wide it ends at x 228, inside the 240-pixel frame.
            Rectangle nameWeaponRect = new Rectangle(xOrigin + 24 + 4, yOrigin, 188, 24);
            spriteBatch.Draw(this.character.Weapon.Icon, iconRect, this.character.Weapon.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, this.font, this.character.Weapon.Name(), nameWeaponRect, Window.textColor, Window.textBorderColor, 0.1f);
        }
    }
}
