/*
 * A one-column selectable list of the party's equipment of one kind, either weapons of one
 * category or protections of one type, followed by a final "<Remove>" row. Row count, drawing and
 * EquipmentObject all query the party afresh each time. The last index maps to a placeholder item
 * built from database entry 0. Changing the equipment type or weapon category resizes rows, moves
 * the selection to the first row and rebuilds the render target; RefreshData resizes without
 * moving the selection. Setting CurrentCharacter greys out items that character cannot equip or
 * already has equipped.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    class WindowInventory : WindowSelectable
    {
        #region Class Variables

        private EquipmentType equipmentType;
        /// <summary>
        /// The last row returns the placeholder: bareHands for weapons, noProtection otherwise. Any
        /// other index selects from the party's current list, so with 3 weapons, Index 3 gives
        /// bareHands and Index 0 to 2 give the party's weapons.
        /// </summary>
        public EquipmentItem EquipmentObject
        {
            get
            {
                if (equipmentType == EquipmentType.Weapon)
                {
                    if (Index == ItemCount() - 1)
                    {
                        return bareHands;
                    }
                    else if (party.AllWeapons(weaponCategory).Count > 0)
                    {
                        return party.AllWeapons(weaponCategory)[Index];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    if (Index == ItemCount() - 1)
                    {
                        return noProtection;
                    }
                    else if (party.AllProtections(equipmentType).Count > 0)
                    {
                        return party.AllProtections(equipmentType)[Index];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        public EquipmentType EquipmentType
        {
            get { return equipmentType; }
            set
            {
                if (equipmentType != value)
                {
                    equipmentType = value;

                    // ItemCount includes the Remove row, so rows is the item count plus one.
                    rows = ItemCount();

                    if (rows == 0) Index = -1;
                    else Index = 0;

                    // The contents area is rebuilt because the row count may have changed.
                    NewRenderTarget();
                    Refresh();
                }
            }
        }
        private WeaponCategory weaponCategory;
        public WeaponCategory WeaponCategory
        {
            get { return weaponCategory; }
            set
            {
                if (weaponCategory != value)
                {
                    weaponCategory = value;

                    // Same rebuild as for the equipment type; it runs on any category change, even
                    // while protections are shown.
                    rows = ItemCount();

                    if (rows == 0) Index = -1;
                    else Index = 0;

                    NewRenderTarget();
                    Refresh();
                }
            }
        }
        private Party party;
        private Character currentCharacter;

        private Protection noProtection;
        private Weapon bareHands;
        #endregion

        private int textMargin=4;

        public WindowInventory(Game game, int x, int y, EquipmentType equipmentType, WeaponCategory weaponCategory, Party party)
            : base(game, x, y, 480, 152, 480, 32, 1, 1 +  (equipmentType == EquipmentType.Weapon ? party.AllWeapons(weaponCategory).Count : party.AllProtections(equipmentType).Count), 24)
        {
            this.equipmentType = equipmentType;
            this.weaponCategory = weaponCategory;
            this.party = party;
            currentCharacter = null;
            // The placeholders come from database entry 0 and are returned by EquipmentObject for
            // the Remove row.
            noProtection = new Protection(((PrineFen.Jalvelio)Game).db.ProtectionData(0),Game);
            bareHands = new Weapon(((PrineFen.Jalvelio)Game).db.WeaponData(0), Game);
            title = "INVENTORY";
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            // The header labels line up with the item columns: names at 64 + textMargin and the
            // equipping character at 352 + textMargin.
            Rectangle rect = new Rectangle(64+textMargin, 0, 264, 20);
            DrawText(spriteBatch, systemFont, "Name", rect, systemColor, systemBorderColor, 0.1f);
            rect = new Rectangle(352 + textMargin, 0, 120, 20);
            DrawText(spriteBatch, systemFont, "Equipped", rect, systemColor, systemBorderColor, 0.1f);
            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int x = (i % (columns)) * columnWidth;
            int y = (i / columns) * rowHeight;

            // The final row draws only the "<Remove>" label, with no icon.
            if (i == ItemCount() - 1)
            {
                Rectangle r2 = new Rectangle(x + 64 + textMargin, y, 300, 32);
                DrawText(spriteBatch, font, "<Remove>", r2, systemColor, systemBorderColor, 0.1f);
            }
            else
            {
                EquipmentItem equipment;
                if (equipmentType == EquipmentType.Weapon)
                {
                    equipment = party.AllWeapons(weaponCategory)[i];
                }
                else
                {
                    equipment = party.AllProtections(equipmentType)[i];
                }

                // Icon at x 32, name from 68 and the equipping character from 356, each one row
                // high.
                Rectangle r0 = new Rectangle(x + 32, y, 32, rowHeight);
                Rectangle r1 = new Rectangle(x + 64 + textMargin, y, 284, rowHeight);
                Rectangle r2 = new Rectangle(x + 352 + textMargin, y, 124, rowHeight);

                spriteBatch.Draw(equipment.Icon, r0, equipment.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

                // With no current character everything uses the normal colour. Otherwise an item
                // is greyed if that character cannot equip it or is the one already wearing it.
                Color color = (currentCharacter == null || (currentCharacter.CanEquip(equipment) && party.WhichCharacterEquips(equipment) != currentCharacter)) ? Window.textColor : disabledColor;

                DrawText(spriteBatch, font, equipment.Name(), r1, color, Window.textBorderColor, 0.1f);

                // The Equipped column stays blank for items nobody wears.
                Character eqChar = party.WhichCharacterEquips(equipment);
                if (eqChar != null)
                {
                    DrawText(spriteBatch, font, eqChar.name, r2, color, Window.textBorderColor, 0.1f);
                }
            }
        }

        protected override int ItemCount()
        {
            if (equipmentType == EquipmentType.Weapon)
            {
                return 1 + party.AllWeapons(weaponCategory).Count;
            }
            else
            {
                return 1 + party.AllProtections(equipmentType).Count;
            }
        }

        /// <summary>
        /// Write-only; the Refresh redraws the rows with the new greying rule.
        /// </summary>
        public Character CurrentCharacter
        {
            set
            {
                currentCharacter = value;
                Refresh();
            }
        }

        /// <summary>
        /// Call after the party's items change. It resizes rows and rebuilds the target but leaves
        /// Index as it was.
        /// </summary>
        public void RefreshData()
        {
            rows = ItemCount();
            NewRenderTarget();
            Refresh();
        }
    }
}
