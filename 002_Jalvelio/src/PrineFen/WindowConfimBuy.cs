/*
 * Shows a two-option purchase dialog for an equipment item: a header with the funds and the item
 * price, then the Buy and Buy-and-equip choices. The constructor disables the second choice when
 * there is no character or the character can't equip the item. Item drawing greys out disabled
 * choices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
    class WindowConfimBuy : WindowSelectable
    {

        private ValsaRel.EquipmentItemData equipmentObjectData;
        private Character character;
        private int gold;
        private int textMargin = 4;

        public WindowConfimBuy(Game game, int x, int y, ValsaRel.EquipmentItemData equipmentObjectData, Character character, int gold) : base(game, x, y, 240, 100, 240, 24, 1, 2, 52)
        {
            this.equipmentObjectData = equipmentObjectData;
            this.character = character;
            this.gold = gold;
            // A temporary Weapon or Protection is built from the item data only to ask CanEquip.
            // Any type other than Weapon is cast to protection data.
            if (equipmentObjectData.type == ValsaRel.EquipmentType.Weapon)
            {
                Weapon ownedEquipment = new Weapon((ValsaRel.WeaponData)equipmentObjectData, game);

                if (character == null || !character.CanEquip(ownedEquipment))
                {
                    DisableItem(1);
                }
            }
            else
            {
                Protection ownedEquipment = new Protection((ValsaRel.ProtectionData)equipmentObjectData, game);

                if (character == null || !character.CanEquip(ownedEquipment))
                {
                    DisableItem(1);
                }
            }

            this.Z += 10000;

        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            // Two 24-pixel rows share one layout: a 60-pixel label, a 156-pixel right-aligned
            // number and a 24-pixel GP tag, 240 pixels in all. The line at y 48 sits under both
            // rows.
            Rectangle fundsLabelRect = new Rectangle(0, 0, 60, 24);
            Rectangle gpRect = new Rectangle(60, 0, 156, 24);
            Rectangle fundsGpLabelRect = new Rectangle(216, 0, 24, 24);

            Rectangle costLabelRect = new Rectangle(0, 24, 60, 24);
            Rectangle costRect = new Rectangle(60, 24, 156, 24);
            Rectangle costGpLabelRect = new Rectangle(216, 24, 24, 24);

            DrawText(spriteBatch, systemFont, "Funds", fundsLabelRect, systemColor, systemBorderColor, 0.1f);
            // Setting the length to zero reuses the shared builder for each number.
            sb.Length = 0;
            sb.AppendNumber(gold);
            DrawText(spriteBatch, numbersFont, sb.ToString(), gpRect, textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, "GP", fundsGpLabelRect, Color.Gold, textBorderColor, 0.1f, TextAlign.Right);

            DrawText(spriteBatch, systemFont, "Cost", costLabelRect, systemColor, systemBorderColor, 0.1f);
            sb.Length = 0;
            sb.AppendNumber(equipmentObjectData.price);
            DrawText(spriteBatch, numbersFont, sb.ToString(), costRect, textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, systemFont, "GP", costGpLabelRect, Color.Gold, textBorderColor, 0.1f, TextAlign.Right);

            DrawHLine(spriteBatch, 48);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            
            // Items are laid out row by row; for example, with one column, item 1 lands at x 0 and
            // y equal to rowHeight.
            int x = i % columns * columnWidth;
            int y = i / columns * rowHeight;
            string label;
            if (i == 0)
            {
                label = "Buy";
            }
            else
            {
                // With no character the label ends after "to ", but the constructor has already
                // disabled that option.
                label = "Buy and equip to " + (character != null ? character.name : "");
            }

            Rectangle rect = new Rectangle(x + indicatorSize + textMargin, y, columnWidth - indicatorSize - textMargin - cursorLeftMargin, rowHeight - cursorBottomMargin);
            Color color = IsItemEnabled(i) ? textColor : disabledColor;
            DrawText(spriteBatch, font, label, rect, color, textBorderColor, 0.1f);
        }

        /// <summary>
        /// Fixed at two to match the two labels drawn above.
        /// </summary>
        protected override int ItemCount()
        {
            return 2;
        }
    }
}
