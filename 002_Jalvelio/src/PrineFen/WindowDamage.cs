/*
 * Shows a 268 by 84 battle preview for one character. It draws the name, alliance flag, face, a
 * vertical HP gauge and current HP and MP, along with the HP and MP change carried by a Damage. It
 * also shows the hit chance, a counter marker, and icons for damaged equipment and inflicted
 * states. RefreshData stores the character and damage together and calls Refresh. DrawOnContents
 * always draws the blue panel and stops there while no character is set; past that point it reads
 * the damage as well, so a damage must have been supplied with the character.
 */
using System;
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
    class WindowDamage : Window
    {
        /// <summary>
        /// Set together with damage by RefreshData; while null, DrawOnContents stops after the
        /// panel.
        /// </summary>
        private Character character;
        /// <summary>
        /// Preview result read for the HP and MP change, hit chance, counter flag, equipment damage
        /// and inflicted states.
        /// </summary>
        private Damage damage;
        
        public WindowDamage(Game game, int x, int y) : base(game, x, y, 268, 84)
        {
            this.title = "ACTIVE";
            this.skinOpacity = 0;
            this.backOpacity = 0;
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The panel covers the whole inner area except 2 pixels at the bottom.
            Rectangle macroRect = new Rectangle(0, 0, this.innerWidth, this.innerHeight - 2);

            DrawFrame(spriteBatch, macroRect, this.skinBluePanel);
            
            if (this.character == null)
                return;

            Rectangle allianceRect = new Rectangle(12, 12, 18, 18);
            Rectangle nameRect = new Rectangle(32, 12, 64, 18);
            Rectangle faceRect = new Rectangle(32, 32, 42, 42);

            DrawText(spriteBatch, font, this.character.name, nameRect, Window.textColor, Window.textBorderColor, 0.1f);
            // The alliance id indexes both allianceFlags here and Alliance.allianceColors for the
            // gauge fill, so every id in use needs an entry in both.
            spriteBatch.Draw(allianceFlags[this.character.party.alliance.id], allianceRect, allianceFlags[this.character.party.alliance.id].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            spriteBatch.Draw(this.character.Face, faceRect, this.character.Face.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

            int xOrigin, yOrigin;
            int width, height;
            Rectangle hpBackRect, hpBackBorderRect, hpForeRect;

            // The HP gauge is a 6 by 42 vertical bar left of the face, built from four rectangles
            // at separate layer depths: a wheat outline (0.2), a black inside (0.3), a
            // half-transparent black shadow shifted 1 pixel down and right (0.1), and the
            // alliance-coloured fill (0.4).
            xOrigin = 18;
            yOrigin = 32;
            width = 6;
            height = 42;

            hpBackRect = new Rectangle(xOrigin, yOrigin, width, height);
            spriteBatch.Draw(pixel, hpBackRect, new Rectangle(0, 0, 1, 1), Color.Wheat, 0, Vector2.Zero, SpriteEffects.None, 0.2f);

            hpBackBorderRect = new Rectangle(xOrigin + 1, yOrigin + 1, width - 2, height - 2);
            spriteBatch.Draw(pixel, hpBackBorderRect, new Rectangle(0, 0, 1, 1), Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.3f);

            hpBackRect = new Rectangle(xOrigin + 1, yOrigin + 1, width, height);
            Color blackShadow = Color.Black;
            blackShadow.A = 128;
            spriteBatch.Draw(pixel, hpBackRect, new Rectangle(0, 0, 1, 1), blackShadow, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

            // Fill height scales 39 pixels (height minus 3) by HP over MaxHP in float, then
            // truncates: HP 50 of 100 gives 19.5, drawn as 19 pixels. The top edge stays fixed, so
            // lower HP shortens the bar from the bottom.
            hpForeRect = new Rectangle(xOrigin + 2, yOrigin + 2, width - 3, (int)((float)((height - 3) * this.character.HP) / this.character.MaxHP));
            spriteBatch.Draw(pixel, hpForeRect, new Rectangle(0, 0, 1, 1), Alliance.allianceColors[this.character.party.alliance.id], 0, Vector2.Zero, SpriteEffects.None, 0.4f);

            Rectangle damageHPRect;
            Rectangle damageMPRect;
            Rectangle damageCurrentHPRect;
            Rectangle damageCurrentMPRect;
            damageHPRect = new Rectangle(98, 12, 48, 18);
            damageCurrentHPRect = new Rectangle(148, 14, 40, 16);
            damageMPRect = new Rectangle(188, 12, 36, 18);
            damageCurrentMPRect = new Rectangle(228, 14, 30, 16);
            Color damageCurrentHPColor;
            Color damageCurrentMPColor;
            // A dead character's current HP and MP are drawn in disabledColor128 instead of orange
            // and light blue.
            if (this.character.IsDead)
                damageCurrentHPColor = disabledColor128;
            else
                damageCurrentHPColor = Color.Orange;
            DrawText(spriteBatch, this.numbersFont, this.character.HP.ToString(), damageCurrentHPRect, damageCurrentHPColor, Window.textBorderColor, 0.1f);
            if (this.character.IsDead)
                damageCurrentMPColor = disabledColor128;
            else
                damageCurrentMPColor = Color.LightBlue;
            DrawText(spriteBatch, this.numbersFont, this.character.MP.ToString(), damageCurrentMPRect, damageCurrentMPColor, Window.textBorderColor, 0.1f);
            Color damageHPColor;
            // Positive HP damage is drawn in white and negative in light green, both as absolute
            // values; zero shows a greyed 0000 placeholder instead.
            if (damage.HpDamage != 0)
            {
                damageHPColor = (damage.HpDamage > 0) ? Color.White : Color.LightGreen;
                DrawText(spriteBatch, this.numbersFont, Math.Abs(damage.HpDamage).ToString(), damageHPRect, damageHPColor, Window.textBorderColor, 0.1f, TextAlign.Right);
            }
            else
            {
                Color damageNoHPColor = disabledColor192;
                DrawText(spriteBatch, this.numbersFont, "0000", damageHPRect, damageNoHPColor, Window.textBorderColor, 0.1f, TextAlign.Right);
            }
            Color damageMPColor;
            // MP follows the same sign rule with sky blue and violet, and uses a three-digit 000
            // placeholder.
            if (damage.MpDamage != 0)
            {
                damageMPColor = (damage.MpDamage > 0) ? Color.SkyBlue : Color.Violet;
                DrawText(spriteBatch, this.numbersFont, Math.Abs(damage.MpDamage).ToString(), damageMPRect, damageMPColor, Window.textBorderColor, 0.1f, TextAlign.Right);
            }
            else
            {
                Color damageNoMPColor = disabledColor192;
                DrawText(spriteBatch, this.numbersFont, "000", damageMPRect, damageNoMPColor, Window.textBorderColor, 0.1f, TextAlign.Right);
            }

            Rectangle chanceRectLabel;
            Rectangle chanceRectValue;
            chanceRectLabel = new Rectangle(76, 32, 42, 12);
            chanceRectValue = new Rectangle(76, 44, 42, 18);
            Rectangle counterBackRect = new Rectangle(76, 62, 42, 12);
            Rectangle counterRect = new Rectangle(76, 63, 42, 11);
            DrawText(spriteBatch, this.font, "HIT", chanceRectLabel, Window.textColor, Window.textBorderColor, 0.2f);
            // The chance value is printed as stored, with a percent sign appended.
            DrawText(spriteBatch, this.numbersFont, damage.chance.ToString() + "%", chanceRectValue, Window.textColor, Window.textBorderColor, 0.2f, TextAlign.Right);
            // When counterattack is set, a solid red 42 by 12 strip under the HIT value backs the
            // COUNTER label.
            if (damage.counterattack)
            {
                spriteBatch.Draw(pixel, counterBackRect, new Rectangle(0, 0, 1, 1), new Color(255, 0, 0, 255), 0, Vector2.Zero, SpriteEffects.None, 0.15f);
                DrawText(spriteBatch, this.font, "COUNTER", counterRect, Window.textColor, Window.textBorderColor, 0.2f);
            }

            // Icons run left to right on one row from x 120 at y 50, with no wrapping. Each drawn
            // pair (item icon plus 24-pixel status icon) advances xOrigin by 50. Items with zero
            // damage take no space, and the states continue after the last drawn item.
            xOrigin = 120;
            yOrigin = 50;
            Rectangle iconRect;
            Rectangle statusRect;
            if (damage.WeaponDamage != 0)
            {
                iconRect = new Rectangle(xOrigin, yOrigin, 24, 24);
                statusRect = new Rectangle(xOrigin + 24, yOrigin, 24, 24);
                spriteBatch.Draw(this.character.Weapon.Icon, iconRect, this.character.Weapon.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                // The status icon is equipDmgIcons[health - 1][health - damage], each index
                // clamped at 0: health 3 with damage 1 picks [2][2], and damage 3 picks [2][0].
                // Every status icon uses equipDmgIcons[0][0]'s bounds as its source, so the whole
                // set relies on sharing one size.
                spriteBatch.Draw(equipDmgIcons[Math.Max(0, this.character.Weapon.health - 1)][Math.Max(0, this.character.Weapon.health - damage.WeaponDamage)], statusRect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                xOrigin += 50;
            }
            if (damage.ArmorDamage != 0)
            {
                iconRect = new Rectangle(xOrigin, yOrigin, 24, 24);
                statusRect = new Rectangle(xOrigin + 24, yOrigin, 24, 24);
                spriteBatch.Draw(this.character.Armor.Icon, iconRect, this.character.Armor.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                spriteBatch.Draw(equipDmgIcons[Math.Max(0, this.character.Armor.health - 1)][Math.Max(0, this.character.Armor.health - damage.ArmorDamage)], statusRect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                xOrigin += 50;
            }
            if (damage.ShieldDamage != 0)
            {
                iconRect = new Rectangle(xOrigin, yOrigin, 24, 24);
                statusRect = new Rectangle(xOrigin + 24, yOrigin, 24, 24);
                spriteBatch.Draw(this.character.Shield.Icon, iconRect, this.character.Shield.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                spriteBatch.Draw(equipDmgIcons[Math.Max(0, this.character.Shield.health - 1)][Math.Max(0, this.character.Shield.health - damage.ShieldDamage)], statusRect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                xOrigin += 50;
            }
            if (damage.HelmetDamage != 0)
            {
                iconRect = new Rectangle(xOrigin, yOrigin, 24, 24);
                statusRect = new Rectangle(xOrigin + 24, yOrigin, 24, 24);
                spriteBatch.Draw(this.character.Helmet.Icon, iconRect, this.character.Helmet.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                spriteBatch.Draw(equipDmgIcons[Math.Max(0, this.character.Helmet.health - 1)][Math.Max(0, this.character.Helmet.health - damage.HelmetDamage)], statusRect, equipDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                xOrigin += 50;
            }

            // yOrigin is reset to the same 50, so the states stay on the equipment row.
            yOrigin = 50;
            foreach (StateChange state in this.damage.inflictedStates)
            {
                iconRect = new Rectangle(xOrigin, yOrigin, 24, 24);
                statusRect = new Rectangle(xOrigin + 24, yOrigin, 24, 24);
                // The state's icon is fetched from the game's database by state id, which requires
                // Game to be a Jalvelio.
                spriteBatch.Draw(((Jalvelio)Game).db.StateData(state.id).icon, iconRect, ((Jalvelio)Game).db.StateData(state.id).icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                // The row is the state fill read from the character's battle status. The column is
                // state.fill - 1, capped at that row's last index: with 3 entries and fill 5, the
                // index is min(2, 4) = 2.
                spriteBatch.Draw(stateDmgIcons[this.character.battleStatus.GetStateFill(state.id)][Math.Min(stateDmgIcons[this.character.battleStatus.GetStateFill(state.id)].Count - 1, state.fill - 1)], statusRect, stateDmgIcons[0][0].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                xOrigin += 50;
            }
        }

        /// <summary>
        /// Replaces character and damage before a single Refresh, so a call never leaves a new
        /// character paired with the previous damage.
        /// </summary>
        public void RefreshData(Character character, Damage damage)
        {
            this.character = character;
            this.damage = damage;
            Refresh();
        }
    }
}
