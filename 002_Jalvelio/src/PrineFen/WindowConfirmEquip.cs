/*
 * A two-item confirm window offering Equip (item 0) and Switch (item 1). RefreshData stores the
 * equipment, the accessory slot and the two characters involved. Switch can only be chosen when a
 * second character is given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowConfirmEquip : WindowSelectable
    {
        private Character character1;
        private Character character2;

        private int accessorySlot;

        private EquipmentItem equipmentObject;

        int textMargin = 4;

        public WindowConfirmEquip(Game game, int x, int y) : base(game, x, y, 240, 96, 240, 24, 1, 2, 48)
        {
            Z += 10000;
        }

        public void RefreshData(EquipmentItem equipmentObject, int accessorySlot, Character character1, Character character2)
        {
            this.equipmentObject = equipmentObject;
            this.accessorySlot = accessorySlot;
            this.character1 = character1;
            this.character2 = character2;

            // This is checked again on every call, so passing null for character2 disables Switch
            // after an earlier enable.
            if (this.character2 == null)
                DisableItem(1);
            else
                EnableItem(1);
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            Rectangle buttonNameRectangle = new Rectangle(textMargin, 0, base.innerWidth - textMargin, 24);
            DrawText(spriteBatch, systemFont, "Confirm", buttonNameRectangle, systemColor, systemBorderColor, 0.1f);

            // Draws a rule at y 27, just under the 24-pixel title.
            DrawHLine(spriteBatch, 24 + 4 - 1);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int xx = (i % columns) * columnWidth;
            int yy = (i / columns) * rowHeight;

            string text;
            // Any index other than 0 is labelled Switch, and disabled items use the dimmed colour.
            if (i == 0)
                text = "Equip";
            else
                text = "Switch";

            Color c = base.IsItemEnabled(i) ? Window.textColor : disabledColor128;
            // The text starts after the selection indicator width plus a 4-pixel margin.
            Rectangle textRectangle = new Rectangle(xx + base.indicatorSize + textMargin, yy, base.columnWidth - base.indicatorSize - textMargin, base.rowHeight);
            DrawText(spriteBatch, font, text, textRectangle, c, textBorderColor, 0.1f);
        }

        protected override int ItemCount()
        {
            return 2;
        }
    }
}
