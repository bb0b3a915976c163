/*
 * Lists the party's items of one type: weapons of the chosen category, or protection items of the
 * chosen equipment type. Changing EquipmentType or WeaponCategory recomputes the row count, resets
 * the cursor to 0 (or -1 when the list is empty) and rebuilds the render target. While active,
 * Update pushes the highlighted item's data to an optional info window. Each row shows icon, name,
 * resale value and, if someone equips the item, that character's face and shortened name.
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
    class WindowShopInventory : WindowSelectable
    {
        EquipmentType equipmentType;
        WeaponCategory weaponCategory;
        Party party;
        WindowEquipmentInfo infoWindow;

        /// <summary>
        /// Item under the cursor, or null when the current list is empty; Index is assumed to be in
        /// range otherwise.
        /// </summary>
        public EquipmentItem EquipmentObject {
            get {
                if (equipmentType == EquipmentType.Weapon) {
                    if (party.AllWeapons (weaponCategory).Count > 0) {
                        return party.AllWeapons (weaponCategory)[Index];
                    }
                } else {
                    if (party.AllProtections (equipmentType).Count > 0) {
                        return party.AllProtections (equipmentType)[Index];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Database record for the item under the cursor, looked up by id from the weapon or
        /// protection table, or null when the list is empty.
        /// </summary>
        public EquipmentItemData EquipmentData {
            get {
                if (equipmentType == EquipmentType.Weapon) {
                    if (party.AllWeapons (weaponCategory).Count > 0) {
                        return ((Jalvelio)Game).db.WeaponData (party.AllWeapons (weaponCategory)[Index].id);
                    }
                    return null;
                } else {
                    if (party.AllProtections (equipmentType).Count > 0) {
                        return ((Jalvelio)Game).db.ProtectionData (party.AllProtections (equipmentType)[Index].id);
                    }
                    return null;
                }
            }
        }

        public EquipmentType EquipmentType {
            get { return equipmentType; }
            set {
                if (equipmentType != value) {
                    equipmentType = value;
                    // The row count is recomputed before Index is reset so the cursor matches the
                    // new list; an empty list sets -1, meaning nothing is selected.
                    rows = ItemCount ();
                    if (rows == 0) {
                        Index = -1;
                    } else {
                        Index = 0;
                    }
                    // A new render target is made because the row count, and so the contents
                    // height, may have changed.
                    NewRenderTarget ();
                    Refresh ();
                }
            }
        }

        public WeaponCategory WeaponCategory {
            get { return weaponCategory; }
            set {
                if ( weaponCategory != value ) {
                    weaponCategory = value;
                    rows = ItemCount();
                    if (rows == 0) {
                        Index = -1;
                    } else {
                        Index = 0;
                    }
                    NewRenderTarget();
                    Refresh ();
                }
            }
        }

        int textMargin = 4;

        /// <summary>
        /// The row count is computed the same way as ItemCount; rows are 32 high and 24 is the
        /// header height given to the base class.
        /// </summary>
        public WindowShopInventory(Game game, int x, int y, EquipmentType equipmentType, WeaponCategory weaponCategory, Party party, WindowEquipmentInfo infoWindow) : base(game, x, y, 360, 344, 360, 32, 1, equipmentType == EquipmentType.Weapon ? party.AllWeapons(weaponCategory).Count : party.AllProtections (equipmentType).Count, 24)
        {
            this.infoWindow = infoWindow;
            this.equipmentType = equipmentType;
            this.weaponCategory = weaponCategory;
            this.party = party;

            this.title = "INVENTORY";
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            // Header columns match the row layout: name from 68, value right-aligned to 300 over
            // the number and GP, "Equip." right-aligned from 304 to 356.
            Rectangle rectangle = new Rectangle (64 + textMargin, 2, 128, 20);
            DrawText (spriteBatch, systemFont, "Name", rectangle, systemColor, systemBorderColor, 0.1f);

            rectangle = new Rectangle (218, 2, 82, 20);
            DrawText (spriteBatch, systemFont, "Value", rectangle, systemColor, systemBorderColor, 0.1f, TextAlign.Right);

            rectangle = new Rectangle (304, 2, 52, 20);
            DrawText (spriteBatch, systemFont, "Equip.", rectangle, systemColor, systemBorderColor, 0.1f, TextAlign.Right);

            DrawHLine (spriteBatch, headerHeight - 3);
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (Active && infoWindow != null) {
                // Pushed every frame while active, so the info window follows the cursor without
                // separate change tracking.
                infoWindow.EquipmentData = EquipmentData;
            }
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            EquipmentItem equipment;
            if (equipmentType == EquipmentType.Weapon) {
                equipment = party.AllWeapons (weaponCategory) [i];
            } else {
                equipment = party.AllProtections (equipmentType) [i];
            }

            int x = (i % columns) * columnWidth;
            int y = (i / columns) * rowHeight;

            Rectangle rectIcon = new Rectangle(x + 32, y, 32, rowHeight);
            Rectangle rectName = new Rectangle(x + 32 + textMargin + 32, y + 4, 148, 24);
            Rectangle rectValue = new Rectangle(x + 218, y + 4, 60, 24);
            Rectangle rectGP = new Rectangle(x + 280, y + 4, 20, 24);
            Rectangle rectCharacterFace = new Rectangle(x + 304, y + 4, 24, 24);
            Rectangle rectEquippedBy = new Rectangle(x + 330, y, 26, 32);

            spriteBatch.Draw (equipment.Icon, rectIcon, equipment.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText (spriteBatch, font, equipment.Name (), rectName, textColor, textBorderColor, 0.1f);

            sb.Length = 0;
            // Shows the sell price: SELL_RATE times the price, truncated by the int cast; e.g. a
            // rate of 0.5 and price 125 give 62.5, shown as 62.
            sb.AppendNumber ((int)(GameValues.SELL_RATE * equipment.Price ()));
            DrawText (spriteBatch, numbersFont, sb.ToString(), rectValue, textColor, textBorderColor, 0.1f, TextAlign.Right);
            DrawText (spriteBatch, font, "GP", rectGP, Microsoft.Xna.Framework.Color.Gold, textBorderColor, 0.1f, TextAlign.Right);
            Character character = party.WhichCharacterEquips (equipment);
            if (character != null) {
                spriteBatch.Draw (character.Face, rectCharacterFace, character.Face.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                // Shortens the owner's name to at most three letters plus a dot: "Abcdef" becomes
                // "Abc." and "Ab" becomes "Ab.".
                DrawText (spriteBatch, font, character.name.Substring(0, Math.Min(3, character.name.Length)) + ".", rectEquippedBy, textColor, textBorderColor, 0.1f);
            }
        }
        protected override int ItemCount()
        {
            if (equipmentType == EquipmentType.Weapon) {
                return party.AllWeapons (weaponCategory).Count;
            } else {
                return party.AllProtections (equipmentType).Count;
            }
        }
        /// <summary>
        /// Use when party items are added or removed without the type or category changing; Index
        /// is left as it is.
        /// </summary>
        public void RefreshData() {
            rows = ItemCount ();
            NewRenderTarget ();
            Refresh ();
        }
    }
}
