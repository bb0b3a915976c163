/*
 * Lists a character's equipment slots in a selectable window and exposes the highlighted slot, its
 * type and its item. Assigning a different Character calls Refresh, which rebuilds the slot list
 * before the base refresh runs, so ItemCount and drawing see the new slots. Each row shows the
 * slot name and, when the slot is filled, the item's icon and name. The equipAvailability field is
 * set by callers and chooses an icon drawn beside the cursor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;
using System.Xml.Serialization;

namespace PrineFen
{
    internal class WindowEquipment : WindowSelectable
    {
        private Character character;
        /// <summary>
        /// These accessors index by the current selection, so they need a valid Index into a
        /// non-empty list.
        /// </summary>
        public EquipmentSlot EquipmentSlot
        {
            get
            {
                return equipmentSlots[Index];
            }
        }
        public EquipmentType EquipmentType
        {
            get
            {
                return equipmentSlots[Index].equipType;
            }
        }
        public EquipmentItem EquipmentObject
        {
            get
            {
                return equipmentSlots[Index].equippedObject;
            }
        }
        public Character Character
        {
            set
            {
                // Reassigning the same character skips Refresh. Later changes to that character's
                // slots therefore need an explicit Refresh call.
                if (character != value)
                {
                    character = value;
                    Refresh();
                }
            }
        }
        private List<EquipmentSlot> equipmentSlots;

        private Texture2D canEquip;
        private Texture2D cannotEquip;
        public EquipAvailability equipAvailability;

        public WindowEquipment(Game game, int x, int y) : base(game, x, y, 12 + 11 * TILE, 254, 12 + 11 * TILE, 30, 1, 8, 14) 
        {
            equipmentSlots = new List<EquipmentSlot>();
            indicatorSize = 0;
            cursorLeftMargin = 12;
            HideSelectionWhenNotActive();
        }
        protected override void LoadContent()
        {
            base.LoadContent();
            canEquip = Game.Content.Load<Texture2D>("Resources/Pictures/arrow-refresh-icon");
            cannotEquip = Game.Content.Load<Texture2D>("Resources/Pictures/delete-icon");

        }
        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // The cell origin comes from the index. For example, with one column, item 3 sits at x
            // 0 and y 3*rowHeight.
            int x = (i % columns) * columnWidth, y = (i / columns) * rowHeight;
            Rectangle rectSlotName = new Rectangle(x + 12 + 2, y + 2, 70, 18);
            Rectangle rectIcon = new Rectangle(x + 12 + 74, y, 30, rowHeight);
            Rectangle rectObjectName = new Rectangle(x + 12 + 108, y, 156, rowHeight);
            DrawText(spriteBatch, systemFont, equipmentSlots[i].slotName, rectSlotName, systemColor, systemBorderColor, 0.1f);
            // An empty slot (null item) shows only its name; Icon and Name() are read only for
            // filled slots.
            if (equipmentSlots[i].equippedObject != null)
            {
                Rectangle source = new Rectangle(0, 0, equipmentSlots[i].equippedObject.Icon.Width, equipmentSlots[i].equippedObject.Icon.Height);
                spriteBatch.Draw(equipmentSlots[i].equippedObject.Icon, rectIcon, source, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                DrawText(spriteBatch, font, equipmentSlots[i].equippedObject.Name(), rectObjectName, textColor, textBorderColor, 0.1f);
            }
            // The icon is positioned from the cursor rectangle, not from row i. It sits just left
            // of the cursor and is centred vertically on it.
            Rectangle destRect = new Rectangle(cursor.X - indicatorSize, cursor.Y + (cursor.Height - indicatorSize) / 2, indicatorSize, indicatorSize);
            // Any other availability value draws no icon.
            switch (equipAvailability)
            {
                case EquipAvailability.CanEquip:
                    spriteBatch.Draw(canEquip, destRect, canEquip.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    break;
                case EquipAvailability.CannotEquip:
                    spriteBatch.Draw(cannotEquip, destRect, cannotEquip.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                    break;
                default:
                    break;
            }
        }
        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            base.DrawOnHeaderContents(spriteBatch);
            Rectangle destRect = new Rectangle(0, 0, 120, 14);
            DrawText(spriteBatch, systemFont, "Equipment", destRect, systemColor, textBorderColor, 0.1f);
        }
        protected override int ItemCount()
        {
            return equipmentSlots.Count;
        }
        public override void Refresh()
        {
            RefreshEquipmentSlots();
            base.Refresh();
        }
        /// <summary>
        /// Copies each slot's fields into new EquipmentSlot objects, so the window's list is
        /// separate from the character's list. The item objects themselves are still shared. With
        /// no character the list stays empty.
        /// </summary>
        public void RefreshEquipmentSlots()
        {
            equipmentSlots.Clear();
            if (character != null)
            {
                for (int i = 0; i < character.equipmentSlots.Count; i++)
                {
                    EquipmentSlot temporarySlot = new EquipmentSlot();
                    temporarySlot.equippedObject = character.equipmentSlots[i].equippedObject;
                    temporarySlot.slotName = character.equipmentSlots[i].slotName;
                    temporarySlot.equipType = character.equipmentSlots[i].equipType;
                    equipmentSlots.Add(temporarySlot);
                }
            }
        }
    }
}
