/*
 * Lists the shop's equipment for one weapon category, or for one protection type, as a selectable
 * list showing icon, name, price and the party's stored count. The constructor computes the row
 * count from the database shop lists before any field is set, because the base constructor runs
 * first. RefreshData later swaps the list, row count and render target when the category or type
 * changes. A row is dimmed when the party cannot afford it or, once CurrentCharacter is set, when
 * that character cannot equip it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	internal class WindowShopEquipment : WindowSelectable
    {
		/// <summary>
		/// Only the list that matches equipmentType is reloaded. The other keeps whatever it last
		/// held.
		/// </summary>
		private List<WeaponData>		weaponData			= new List<WeaponData>();
		private List<ProtectionData>	protectionData		= new List<ProtectionData>();

		private EquipmentType			equipmentType;
		private	WeaponCategory			weaponCategory;
		private Party					party;
		private	WindowEquipmentInfo		infoWindow;
		
		private	Character				currentCharacter;

		const int						textMargin			= 4;

		/// <summary>
		/// Returns the item at the current selection Index from the active list, or null when that
		/// list is empty.
		/// </summary>
		public EquipmentItemData EquipmentData {
			get {
				if ( equipmentType == EquipmentType.WEAPON ) {
					if ( weaponData.Count > 0 )
						return weaponData[Index];
					else
						return null;
				} else {
					if ( protectionData.Count > 0 )
						return protectionData[Index];
					else
						return null;
				}
			}
		}

		public Character CurrentCharacter {
			set {
				// Triggers a redraw because each row's dimming depends on whether this character
				// can equip the item.
				currentCharacter	= value;
				Refresh();
			}
		}
		
		/// <summary>
		/// The row count passed to the base is fetched from the same shop query that fills the list
		/// below.
		/// </summary>
		public WindowShopEquipment( Game game, int x, int y, EquipmentType equipmentType, WeaponCategory weaponCategory, Party party, WindowEquipmentInfo infoWindow ) : base( game, x, y, 360, 312, 360, 32, 1, equipmentType == EquipmentType.WEAPON ? (game as Jalvelio).db.ShopWeaponData( weaponCategory ).Count : (game as Jalvelio).db.ShopProtectionData( equipmentType ).Count, 24 ) {
			this.infoWindow			= infoWindow;
			this.equipmentType		= equipmentType;
			this.weaponCategory		= weaponCategory;
			this.party				= party;
			if ( equipmentType == EquipmentType.WEAPON )
				weaponData			= (Game as Jalvelio).db.ShopWeaponData( weaponCategory );
			else
				protectionData		= (Game as Jalvelio).db.ShopProtectionData( equipmentType );
			title					= "SHOP ITEMS";
		}

		protected override int ItemCount() {
			return equipmentType == EquipmentType.WEAPON ? weaponData.Count : protectionData.Count;
		}
		private string Category() {
			// Protection types are named by indexing EquipmentTypeNames with the enum's integer
			// value.
			return equipmentType == EquipmentType.WEAPON ? weaponCategory.ToString() : EquipmentItemData.EquipmentTypeNames[(int)equipmentType];
		}

		
		protected override void DrawOnHeaderContents(SpriteBatch spriteBatch) {
			Rectangle				nameHeader		= new Rectangle( 64 + textMargin,	 2, 148,  20 );
			DrawText( spriteBatch, systemFont, "Name", nameHeader, systemColor, systemBorderColor, 0.1f );
			Rectangle				priceHeader		= new Rectangle(  218,	 2, 104,  20 );
			DrawText( spriteBatch, systemFont, "Cost", priceHeader, systemColor, systemBorderColor, 0.1f, TextAlign.Right );
			Rectangle				amountHeader	= new Rectangle(  324,	 2,  32,  20 );
			DrawText( spriteBatch, systemFont, "#", amountHeader, systemColor, systemBorderColor, 0.1f, TextAlign.Right );
			DrawHLine( spriteBatch, headerHeight - 3 );
		}
		protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
			EquipmentItemData	equipmentItemData;

			if ( equipmentType == EquipmentType.WEAPON )
				equipmentItemData	=  weaponData[i];
			else
				equipmentItemData	= protectionData[i];
			
			// Each row's position comes from its index, the column count and the row height.
			int x					= (i % columns) * columnWidth;
			int y					= (i / columns) * rowHeight;
			Rectangle				iconRect		= new Rectangle( x +  32,	y,  32,  rowHeight);
			Rectangle				nameRect		= new Rectangle( x +  64 + textMargin,	y +  4, 148,  24);
			Rectangle				priceRect		= new Rectangle( x + 218,	y +  4,  80,  24);
			Rectangle				goldRect		= new Rectangle( x + 300,	y +  4,  22,  24);
			Rectangle				amountRect		= new Rectangle( x + 324,	y +  4,  32,  24);
			
			// A price equal to the party's gold still counts as affordable. Without a current
			// character, only gold decides.
			bool canBuy = equipmentItemData.price <= party.gold;
			if ( currentCharacter != null )
				canBuy &= currentCharacter.CanEquip( equipmentItemData );
			Color statusColor	= canBuy ? Color.White : disabledColor;
			spriteBatch.Draw( equipmentItemData.icon, iconRect, equipmentItemData.icon.Bounds, statusColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f );
			Color textColor	= canBuy ? Window.textColor : disabledColor;
			DrawText(  spriteBatch, font, equipmentItemData.name, nameRect, textColor, Window.textBorderColor, 0.1f );
			sb.Length = 0;
			sb.AppendNumber( equipmentItemData.price );
			DrawText(  spriteBatch, numbersFont, sb.ToString(), priceRect, textColor, Window.textBorderColor, 0.1f, TextAlign.Right );
			textColor	= canBuy ? Color.Gold : disabledColor;
			DrawText(  spriteBatch, font, "GP", goldRect, textColor, Window.textBorderColor, 0.1f, TextAlign.Right );
			textColor	= canBuy ? Window.textColor : disabledColor;
			sb.Length = 0;
			// The count shows how many of this item the party already holds in storage.
			sb.AppendNumber( party.AmountInStorage( equipmentItemData ) );
			DrawText(  spriteBatch, numbersFont, sb.ToString(), amountRect, textColor, Window.textBorderColor, 0.1f, TextAlign.Right );
		}
		public void RefreshData( WeaponCategory weaponCategory, EquipmentType equipmentType ) {
			// Calling this with an unchanged category and type does nothing, so the list and
			// render target are kept.
			if ( this.equipmentType != equipmentType || this.weaponCategory != weaponCategory ) {
				this.equipmentType		= equipmentType;
				this.weaponCategory		= weaponCategory;
				if ( equipmentType == EquipmentType.WEAPON )
					weaponData			= (Game as Jalvelio).db.ShopWeaponData( weaponCategory );
				else
					protectionData		= (Game as Jalvelio).db.ShopProtectionData( equipmentType );
				// The row count is updated to the new list's length and a new render target is
				// created before Refresh redraws the rows.
				rows				= equipmentType == EquipmentType.WEAPON ? (Game as Jalvelio).db.ShopWeaponData( weaponCategory ).Count : (Game as Jalvelio).db.ShopProtectionData( equipmentType ).Count;
				NewRenderTarget();
				Refresh();
			}
		}
	}
}
