/*
 * Draws a details panel for one equipment item: a header with icon, name and price, a description,
 * stat bonuses, and then either weapon data (attack, range preview map, element and status-change
 * icons) or protection data (defense values, elemental affinity, status resistance, auto states).
 * Setting EquipmentData or ClassId to a new value disposes the current RangeMap and restarts a 250
 * ms countdown. Update counts that down and, once it reaches zero, builds and starts a new
 * RangeMap for weapons only, so several changes within 250 ms lead to a single rebuild. Update
 * also flags the contents for redraw every frame, and Dispose releases the map.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
	internal class WindowEquipmentInfo : Window
	{
		/// <summary>
		/// Item being shown. When null, only the empty frames are drawn.
		/// </summary>
		private EquipmentItemData	equipmentItemData;
		/// <summary>
		/// Range preview for weapons. It is null during the countdown, for protection items, and
		/// after any change of item or class.
		/// </summary>
		private RangeMap			rangeMap;
		/// <summary>
		/// Passed to the RangeMap constructor when the map is rebuilt.
		/// </summary>
		private int					classId;
		/// <summary>
		/// Milliseconds left before the range map is rebuilt. A value of 0 means no rebuild is
		/// pending.
		/// </summary>
		private	double				waitCount;
		public EquipmentItemData EquipmentData {
			set {
				// Assigning the same reference again keeps the current map and countdown as they
				// are.
				if ( equipmentItemData != value ) {
					equipmentItemData = value;
					waitCount		= 250.0;
					if ( rangeMap != null )
						rangeMap.Dispose();
					// Cleared so that no map for the old item is updated or drawn while the new
					// countdown runs.
					rangeMap = null;
				}
			}
		}
		public int ClassId {
			set {
				// Same rule as EquipmentData: a new class discards the map and restarts the 250 ms
				// wait.
				if ( classId != value ) {
					classId = value;
					waitCount = 250.0;
					if ( rangeMap != null )
						rangeMap.Dispose();
					rangeMap = null;
				}
			}
		}
		/// <summary>
		/// Fixed 480x312 window, which matches the frame layout in DrawOnContents.
		/// </summary>
		public WindowEquipmentInfo( Game game, int x, int y ) : base( game, x, y, 480, 312 ) {
			classId	= 0;
			title	= "DETAILS";
		}
		public override void Update( GameTime gameTime ) {
			if ( waitCount > 0.0 ) {
				float elapsedMilliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
				// Clamped at 0 so the equality test below can succeed. For example, 10 ms left
				// minus a 16.7 ms frame gives exactly 0.0 and not a negative value.
				waitCount = Math.Max( 0.0, waitCount - elapsedMilliseconds);
				// If no item is set when the countdown ends, nothing is built and waitCount stays
				// at 0 until a setter restarts it.
				if ( waitCount == 0.0 && equipmentItemData != null ) {
					if ( rangeMap != null )
						rangeMap.Dispose();
					if ( equipmentItemData.type == EquipmentType.WEAPON ) {
						// The map is positioned at (84, 204) and draws with the window's
						// spriteBatch. A non-weapon item leaves rangeMap null.
						rangeMap = new RangeMap( Game, classId, RangeType.Weapon, equipmentItemData as WeaponData, null, new Point( 84, 204 ), spriteBatch );
						// Initialize is called before Start on each newly built map.
						rangeMap.Initialize();
						rangeMap.Start();
					} else
						rangeMap = null;
				}
			}
			// Runs every frame once a map exists, including the frame in which it was built.
			if ( rangeMap != null )
				rangeMap.Update( gameTime );
			base.Update( gameTime );
			// Forces the contents to be redrawn every frame so the map's per-frame changes and the
			// newly built map appear on screen.
			refreshContentsFlag = true;
		}
		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime){
			// Layout in content coordinates. The header, description, bonus and state frames are
			// shared by both layouts. Weapons use one tall range frame at x 0–168, y 50–266, while
			// other items split that column into defense (y 50–170) and element (y 170–266)
			// frames.
			Rectangle	headerFrameRect			= new Rectangle(   0,	 2, 480,  48);
			Rectangle	bonusFrameRect			= new Rectangle( 168,	50, 312, 120);
			Rectangle	rangeFrameRect				= new Rectangle(   0,	50, 168, 216);
			Rectangle	defenseFrameRect				= new Rectangle(   0,	50, 168, 120);
			Rectangle	stateFrameRect			= new Rectangle( 264,	170, 216,  96);
			Rectangle	weaponElementFrameRect			= new Rectangle( 168,	170,  96,  96);
			Rectangle	autoStateFrameRect	= new Rectangle( 168,	170,  96,  96);
			Rectangle	protectionElementFrameRect	= new Rectangle(   0,	170, 168,  96);
			Rectangle	description					= new Rectangle(   0,	266, 480,  48);
			DrawFrame( spriteBatch, headerFrameRect,		skinTransparentBrownPanel );
			DrawFrame( spriteBatch, description,				skinTransparentBrownPanel );
			DrawFrame( spriteBatch, bonusFrameRect,			skinTransparentBrownPanel );
			// A null item falls into the else branch, so an empty panel shows the protection frame
			// layout.
			if ( equipmentItemData != null && equipmentItemData.type == EquipmentType.WEAPON ) {
				DrawFrame( spriteBatch, rangeFrameRect,				skinTransparentBrownPanel );
				DrawFrame( spriteBatch, weaponElementFrameRect,			skinTransparentBrownPanel );
				DrawFrame( spriteBatch, stateFrameRect,			skinTransparentBrownPanel );
			} else {
				DrawFrame( spriteBatch, defenseFrameRect,			skinTransparentBrownPanel );
				DrawFrame( spriteBatch, autoStateFrameRect,	skinTransparentBrownPanel );
				DrawFrame( spriteBatch, protectionElementFrameRect, skinTransparentBrownPanel );
				DrawFrame( spriteBatch, stateFrameRect,			skinTransparentBrownPanel );
			}
			// Only the frames are drawn when there is no item.
			if ( equipmentItemData == null )
				return;
			Rectangle	iconRect			= new Rectangle( 	 12,  12,  24,  24);
			spriteBatch.Draw( equipmentItemData.icon, iconRect, equipmentItemData.icon.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f );
			Rectangle	nameLabel			= new Rectangle(  48,  12, 312,  24);
			DrawText( spriteBatch, font, equipmentItemData.name, nameLabel, Window.textColor, Window.textBorderColor, 0.1f );
			Rectangle	priceLabel			= new Rectangle( 372,  12,  68,  24);
			// sb is shared across the window and must be cleared before each number is formatted.
			sb.Length = 0;
			sb.AppendNumber( equipmentItemData.price );
			DrawText( spriteBatch, numbersFont, sb.ToString(), priceLabel, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right );
			Rectangle	gpLabel				= new Rectangle( 444,  12,  24,  24);
			DrawText( spriteBatch, font, "GP", gpLabel, Color.Gold, Window.textBorderColor, 0.1f );

			// Content starts 12 px inside the description frame. The label at Y − 14 sits 2 px
			// above the frame top: 266 + 12 − 14 = 264.
			int				detailContentsX	= description.X + 12;
			int				detailContentsY	= description.Y + 12;

			Rectangle descriptionLabel	= new Rectangle( detailContentsX - 12, detailContentsY - 14, 120, 14);
			DrawText( spriteBatch, systemFont, "Description", descriptionLabel, systemColor, Window.textBorderColor, 0.1f );
			
			Rectangle descriptionText	= new Rectangle( detailContentsX,	   detailContentsY, 432,  24);
			// The text is wrapped at 312 px although its rectangle is 432 px wide.
			DrawText( spriteBatch, font, Utils.WrapText( font, equipmentItemData.description, 312.0f ), descriptionText, Window.textColor, Window.textBorderColor, 0.1f );
			if ( equipmentItemData.type == EquipmentType.WEAPON ) {
				// The map appears only after the countdown has finished, so the range frame stays
				// empty for the first 250 ms.
				if ( rangeMap != null )
					rangeMap.Draw( spriteBatch );
				Rectangle categoryHeader	= new Rectangle( 288,  12,  72,  24);
				DrawText( spriteBatch, font, (equipmentItemData as WeaponData).category.ToString(), categoryHeader, Window.textColor, Window.textBorderColor, 0.1f );

				Rectangle elemAlignmentFrame	= new Rectangle( weaponElementFrameRect.X, weaponElementFrameRect.Y - 2, 144,	14 );
				DrawText( spriteBatch, systemFont, "Elem. Alignment", elemAlignmentFrame, systemColor, Window.textBorderColor, 0.1f );
				int index	= 0;
				foreach ( ElementData elementData in (Game as Jalvelio).db.elements ) {
					// Element icons fill a grid three wide with 24 px cells. For example, index 4
					// gives column 1, row 1, at (168 + 12 + 24, 170 + 12 + 24) = (204, 206).
					elemAlignmentFrame	= new Rectangle( weaponElementFrameRect.X + 12 + (index % 3) * 24,	weaponElementFrameRect.Y + 12 + (index / 3) * 24, 24, 24 );
					// An element is drawn at full colour only if it appears in the weapon's
					// elements array; otherwise it is dimmed.
					Color color	= Array.IndexOf( (equipmentItemData as WeaponData).elements, elementData.element ) > -1 ? Color.White : disabledColor128;
					spriteBatch.Draw( elementData.icon, elemAlignmentFrame, elementData.icon.Bounds, color, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f );
					index++;
				}

				Rectangle statusChangeFrame	= new Rectangle( stateFrameRect.X, stateFrameRect.Y - 2, 120,	14 );
				DrawText( spriteBatch, systemFont, "Status Change", statusChangeFrame, systemColor, Window.textBorderColor, 0.1f );
				index	= 0;
				foreach ( StateData state in (Game as Jalvelio).db.states ) {
					// Four states per row at a 48 px pitch. Each icon is at +12 and its fill
					// indicator at +36 within the cell.
					statusChangeFrame	= new Rectangle( stateFrameRect.X + 12 + (index % 4) * 48,	stateFrameRect.Y + 12 + (index / 4) * 24, 24, 24 );
					Color	color	= (equipmentItemData as WeaponData).StateChangeFill( state.id ) > 0 ? Color.White : disabledColor128;
					spriteBatch.Draw( state.icon, statusChangeFrame, state.icon.Bounds, color, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f );
					statusChangeFrame	= new Rectangle( stateFrameRect.X + 36 + (index % 4) * 48,	stateFrameRect.Y + 12 + (index / 4) * 24, 20, 24 );
					// A fill of n selects equipDmgIcons[n − 1][0], so a fill of 1 uses the first
					// entry. The source rectangle always comes from equipDmgIcons[0][0].
					if ( (equipmentItemData as WeaponData).StateChangeFill( state.id ) > 0 )
						spriteBatch.Draw( equipDmgIcons[( equipmentItemData as WeaponData ).StateChangeFill( state.id ) - 1][0], statusChangeFrame, equipDmgIcons[0][0].Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f );
					index++;
				}

				// Section labels sit at y 46, 4 px above the frame top at 50.
				Rectangle attackLabel		= new Rectangle(   0,	46, 120,  14);
				DrawText( spriteBatch, systemFont, "Attack", attackLabel, systemColor, Window.textBorderColor, 0.1f );
				Rectangle atkLabel			= new Rectangle(  12,	62,  48,  18);
				DrawText( spriteBatch, systemFont, "ATK", atkLabel, systemColor, systemBorderColor, 0.1f );	
				Rectangle atkValue			= new Rectangle(  60,	60,  96,  24);
				sb.Length = 0;
				sb.AppendNumber( (equipmentItemData as WeaponData).attack	);
				DrawText( spriteBatch, numbersFont, sb.ToString(), atkValue, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right );
				Rectangle rangeLabel		= new Rectangle(  12,	86,  48,  18);
				DrawText( spriteBatch, systemFont, "Range", rangeLabel, systemColor, systemBorderColor, 0.1f );	
				Rectangle rangeValue		= new Rectangle(  60,	84,  96,  24);
				sb.Length = 0;
				sb.AppendNumber( (equipmentItemData as WeaponData).maxRange	);
				DrawText( spriteBatch, numbersFont, sb.ToString(), rangeValue, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right );
				Rectangle heightLabel		= new Rectangle(  12,	110,  48,  18);
				DrawText( spriteBatch, systemFont, "Height", heightLabel, systemColor, systemBorderColor, 0.1f );	
				Rectangle heightValue		= new Rectangle(  60, 	108,  96,  24);
				sb.Length = 0;
				// Height is formatted as "+max/-min", so a maxHeight of 3 and a minHeight of 2
				// produce "+3/-2".
				sb.Append( '+' );
				sb.AppendNumber( (equipmentItemData as WeaponData).maxHeight );
				sb.Append( "/-" );
				sb.AppendNumber( (equipmentItemData as WeaponData).minHeight	);
				DrawText( spriteBatch, numbersFont, sb.ToString(), heightValue, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right );
			} else {
				Rectangle defenseLabel		= new Rectangle(  0,	46, 120,  14);
				DrawText( spriteBatch, systemFont, "Defense", defenseLabel, systemColor, Window.textBorderColor, 0.1f );
				Rectangle pdefLabel			= new Rectangle(  12,	62,  60,  18);
				Rectangle pdefValue			= new Rectangle(  72,	60,  36,  24);
				Rectangle mdefLabel			= new Rectangle(  12,	86,  60,  18);
				Rectangle mdefValue			= new Rectangle(  72,	84,  36,  24);
				Rectangle evaLabel			= new Rectangle(  12, 	110,  60,  18);
				Rectangle evaValue			= new Rectangle(  72,	108,  36,  24);
				// A zero stat dims both its label and its value, the same rule the bonus grid
				// uses.
				Color pdefColor	= (equipmentItemData as ProtectionData).pdef == 0 ? disabledColor128 : systemColor;
				DrawText( spriteBatch, systemFont, "P-DEF", pdefLabel, pdefColor, systemBorderColor, 0.1f );	
				Color pdefValueColor	= (equipmentItemData as ProtectionData).pdef == 0 ? disabledColor128 : Window.textColor;
				sb.Length = 0;
				sb.AppendNumber( ( equipmentItemData as ProtectionData ).pdef );
				DrawText( spriteBatch, numbersFont, sb.ToString(), pdefValue, pdefValueColor, Window.textBorderColor, 0.1f, TextAlign.Right );
				Color mdefColor	= (equipmentItemData as ProtectionData).mdef == 0 ? disabledColor128 : systemColor;
				DrawText( spriteBatch, systemFont, "M-DEF", mdefLabel, mdefColor, systemBorderColor, 0.1f );	
				Color mdefValueColor	= (equipmentItemData as ProtectionData).mdef == 0 ? disabledColor128 : Window.textColor;
				sb.Length = 0;
				sb.AppendNumber( ( equipmentItemData as ProtectionData ).mdef );
				DrawText( spriteBatch, numbersFont, sb.ToString(), mdefValue, mdefValueColor, Window.textBorderColor, 0.1f, TextAlign.Right );
				Color evaColor	= (equipmentItemData as ProtectionData).eva == 0 ? disabledColor128 : systemColor;
				DrawText( spriteBatch, systemFont, "EVA", evaLabel, evaColor, systemBorderColor, 0.1f );	
				Color evaValueColor	= (equipmentItemData as ProtectionData).eva == 0 ? disabledColor128 : Window.textColor;
				sb.Length = 0;
				sb.AppendNumber( ( equipmentItemData as ProtectionData ).eva );
				DrawText( spriteBatch, numbersFont, sb.ToString(), evaValue, evaValueColor, Window.textBorderColor, 0.1f, TextAlign.Right );
				Rectangle elemAlignmentFrame	= new Rectangle( protectionElementFrameRect.X, protectionElementFrameRect.Y - 2, 144,	14 );
				DrawText( spriteBatch, systemFont, "Elemental Affinity", elemAlignmentFrame, systemColor, Window.textBorderColor, 0.1f );
				int index	= 0;
				foreach ( ElementData elementData in (Game as Jalvelio).db.elements ) {
					// Three columns at a 48 px pitch leave a 24 px slot to the right of each icon
					// for the factor number.
					elemAlignmentFrame	= new Rectangle( protectionElementFrameRect.X + 12 + (index % 3) * 48,	protectionElementFrameRect.Y + 12 + (index / 3) * 24, 24, 24 );
					// A factor of 100 counts as neutral and is dimmed. Any other value lights the
					// icon and prints the number.
					Color color	= (equipmentItemData as ProtectionData).ElementalDamageFactor( elementData.element ) != 100 ? Color.White : disabledColor128;
					spriteBatch.Draw( elementData.icon, elemAlignmentFrame, elementData.icon.Bounds, color, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f );
					elemAlignmentFrame	= new Rectangle( protectionElementFrameRect.X + 12 + (index % 3) * 48 + 24,	protectionElementFrameRect.Y + 12 + (index / 3) * 24, 20, 24 );
					if ( (equipmentItemData as ProtectionData).ElementalDamageFactor( elementData.element ) != 100 ) {
						// The printed factor comes from the database entry looked up by the item's
						// id, not from the displayed item object.
						int	factor	= (Game as Jalvelio).db.ProtectionData( equipmentItemData.id ).ElementalDamageFactor(elementData.element);
						elemAlignmentFrame	= new Rectangle( protectionElementFrameRect.X + 12 + (index % 3) * 48 + 24,	protectionElementFrameRect.Y + 12 + (index / 3) * 24, 22, 16 );
                        // Negative factors are printed as their absolute value in light green, so
                        // −50 is drawn as "50" in green.
                        color = factor >= 0 ? Color.White : Color.LightGreen;
						sb.Length = 0;
						sb.AppendNumber( Math.Abs( factor ) );
						DrawText( spriteBatch, numbersFont, sb.ToString(), elemAlignmentFrame, color, Window.textBorderColor, 0.1f, TextAlign.Right );
					}
					index++;
				}

				// Resistance content starts 12 px inside the state frame, and its label sits 2 px
				// above the frame.
				int				resistContentsX	= stateFrameRect.X + 12;
				int				resistContentsY	= stateFrameRect.Y + 12;

				Rectangle resistFrameLabel	= new Rectangle( resistContentsX - 12, resistContentsY - 14, 180, 14 );
				DrawText( spriteBatch, systemFont, "Status Ailment Resistance", resistFrameLabel, systemColor, Window.textBorderColor, 0.1f );
				index	= 0;
				
                foreach ( StateData state in (Game as Jalvelio).db.states ) {
					// Four states per row at a 48 px pitch, with the icon in the first 24 px and
					// the value icon in the next 20 px.
					int x	= resistContentsX + (index % 4) * 48;
					int y	= resistContentsY + ( index / 4) * 24;
					Rectangle resistFrameRect	= new Rectangle( x, y, 24, 24 );
					Rectangle resistValueRect	= new Rectangle( x + 24, y, 20, 24 );
					Color	color	= (equipmentItemData as ProtectionData).StateResistance( state.id ) != 0 ? Color.White : disabledColor128;
					spriteBatch.Draw( state.icon, resistFrameRect, state.icon.Bounds, color, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f );
					// The resistance value is used directly as the index into stateDefIcons, with
					// no offset.
					if ( (equipmentItemData as ProtectionData).StateResistance( state.id ) != 0 )
						spriteBatch.Draw( stateDefIcons[(equipmentItemData as ProtectionData).StateResistance( state.id )], resistValueRect, stateDefIcons[0].Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f );
					index++;
				}

				Rectangle autoStateLabel	= new Rectangle( autoStateFrameRect.X,		autoStateFrameRect.Y - 2, 120,	14 );
				DrawText( spriteBatch, systemFont, "Auto Status", autoStateLabel, systemColor, Window.textBorderColor, 0.1f );
				index	= 0;
				// Auto states form a single row with icons 30 px apart. Each icon is looked up in
				// the database by the state id.
				foreach ( StateChange stateChange in (equipmentItemData as ProtectionData).autoStateChanges ) {
					autoStateLabel	= new Rectangle( autoStateFrameRect.X + 12 + (index * 30), autoStateFrameRect.Y + 12, 24, 24 );
					spriteBatch.Draw( (Game as Jalvelio).db.StateData( stateChange.id ).icon, autoStateLabel, (Game as Jalvelio).db.StateData( stateChange.id ).icon.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f );
					index++;
				}
			}
			// The order of these bonuses must match GameValues.STAT_SHORT_NAMES, because entry i
			// is labelled with name i.
			int[] bonuses	= new int[]{
				equipmentItemData.maxHPPlus,
				equipmentItemData.maxMPPlus,
				equipmentItemData.strenghtPlus,
				equipmentItemData.intelligencePlus,
				equipmentItemData.accuracyPlus,
				equipmentItemData.dexterityPlus,
				equipmentItemData.vitalityPlus,
				equipmentItemData.resistPlus,
				equipmentItemData.speedPlus,
				equipmentItemData.walkRangePlus,
				equipmentItemData.jumpPlus
			};
			
				Rectangle parameterBonusesLabel		= new Rectangle( bonusFrameRect.X,		bonusFrameRect.Y - 2, 120,	14 );
				DrawText( spriteBatch, systemFont, "Stats Bonus", parameterBonusesLabel, systemColor, Window.textBorderColor, 0.1f );
				// The 11 bonuses are laid out column by column, four per column. For example, i =
				// 9 gives column 2, row 1, so the label sits at x 168 + 12 + 192 = 372, y 50 + 12
				// + 24 + 2 = 88.
				for ( int i = 0; i < 11; i++ ) {
					 parameterBonusesLabel		= new Rectangle( bonusFrameRect.X + 12 + 96 * (i / 4), bonusFrameRect.Y + 12 + 24 * (i % 4) + 2, 40,	18 );
					 Rectangle parameterBonusesValue	= new Rectangle( parameterBonusesLabel.X + 40, bonusFrameRect.Y + 12 + 24 * (i % 4) , 48,	24 );
					 Color labelColor	= bonuses[i] == 0 ? disabledColor128 : systemColor;
					 DrawText( spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[i], parameterBonusesLabel, labelColor, systemBorderColor, 0.1f );
					 Color color	= bonuses[i] == 0 ? disabledColor128 : Window.textColor;
					sb.Length = 0;
					sb.AppendNumber( bonuses[i] );
					DrawText( spriteBatch, numbersFont, sb.ToString(), parameterBonusesValue, color, Window.textBorderColor, 0.1f, TextAlign.Right );
				}
		}
		/// <summary>
		/// The base window is disposed first, then the range map, which only exists when one was
		/// built.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if ( disposing && rangeMap != null ) 
				rangeMap.Dispose();
		}
	}
}
