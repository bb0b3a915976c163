/*
 * Draws a character's status panel and, when a piece of equipment is under consideration, previews
 * how wearing it would change each value. RefreshData must run before drawing. It stores the
 * character, the candidate item and the target slot, equips the candidate for a moment to copy
 * every stat into the stats snapshot, then restores the old equipment and calls Refresh.
 * DrawOnContents lays out nine brown frames and compares the live character values with that
 * snapshot, section by section, showing differences through colours, signed deltas and plus/minus
 * marks. With no candidate it shows live values only, and with no character it draws empty frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using PrineFen;

namespace PrineFen
{
	/// <summary>
	/// Status window whose content comes from the character and candidate item given to RefreshData
	/// and is painted by DrawOnContents.
	/// </summary>
	class WindowCharacterStatus : Window
	{
		/// <summary>
		/// Character currently shown; null means only the empty frames are drawn.
		/// </summary>
		Character character;
		
		/// <summary>
		/// Data of the item being previewed; every draw section checks this for null to choose
		/// between the live-only view and the comparison view.
		/// </summary>
		protected ValsaRel.EquipmentItemData equipmentItemData;
		/// <summary>
		/// Item object built from equipmentItemData in RefreshData; when the data is null this
		/// keeps whatever was built last, and nothing reads it in that case.
		/// </summary>
		protected EquipmentItem equipmentItem;
		/// <summary>
		/// Slot index passed to Equip, both for the candidate and when the replaced item is put
		/// back.
		/// </summary>
		int accessorySlotIndex;
		/// <summary>
		/// Values read from the character while the candidate is equipped; with no candidate they
		/// equal the live values.
		/// </summary>
		Stats stats;

		Texture2D up_arrow;
		Texture2D down_arrow;
		
		Texture2D plus;
		Texture2D minus;
		
		bool inventoryBG;
		
		Texture2D walk;
		Texture2D jump;
		
		/// <summary>
		/// Star images for ranks, indexed directly by character.rank, so a rank must lie in 0 to 3.
		/// </summary>
		Texture2D[] rank;
		
		/// <summary>
		/// The window is 22 tiles wide and 432 pixels tall; refreshContentsFlag is set to false
		/// here and RefreshData calls Refresh itself once new data arrives.
		/// </summary>
		public WindowCharacterStatus(Game game, int x, int y, bool inventoryBG)
            : base(game, x, y, 22 * TILE, 432)
        {
			refreshContentsFlag = false;
			this.inventoryBG = inventoryBG;
			title = "STATUS";
		}

        protected override void LoadContent()
        {
            base.LoadContent();

			up_arrow = Game.Content.Load<Texture2D>("Resources/Pictures/up arrow");
            down_arrow = Game.Content.Load<Texture2D>("Resources/Pictures/down arrow");
			
			plus = Game.Content.Load<Texture2D>("Resources/Pictures/plus");
			minus = Game.Content.Load<Texture2D>("Resources/Pictures/minus");
			
			walk = Game.Content.Load<Texture2D>("Resources/Pictures/walk");
			jump = Game.Content.Load<Texture2D>("Resources/Pictures/jump");
			
			// Four entries, one per star count, matching the rank index range used in
			// DrawOnContents.
			rank = new Texture2D[4];
			rank[0] = Game.Content.Load<Texture2D>("Resources/Pictures/star_1");
			rank[1] = Game.Content.Load<Texture2D>("Resources/Pictures/star_2");
			rank[2] = Game.Content.Load<Texture2D>("Resources/Pictures/star_3");
			rank[3] = Game.Content.Load<Texture2D>("Resources/Pictures/star_4");
		}
        
		/// <summary>
		/// Recomputes the snapshot only when the character, the item data reference or the slot
		/// index differs from the stored one, so calling it every frame with the same arguments
		/// does no work; a different equipmentSlot alone does not trigger a recompute.
		/// </summary>
		public void RefreshData(Character character, ValsaRel.EquipmentItemData equipmentItemData, int accessorySlotIndex, EquipmentSlot equipmentSlot)
		{
			if(this.character != character || this.equipmentItemData != equipmentItemData || this.accessorySlotIndex != accessorySlotIndex)
			{
				this.character = character;
				
				this.equipmentItemData = equipmentItemData;
	            this.accessorySlotIndex = accessorySlotIndex;
				
				// Replace equipment temporarily
				if(equipmentItemData != null)
				{
					// The data's type field picks the concrete class, and the cast to WeaponData
					// or ProtectionData requires the data object to really be that type.
					if(equipmentItemData.type == ValsaRel.EquipmentType.Weapon)
						equipmentItem = new Weapon((ValsaRel.WeaponData)equipmentItemData, Game);
					else
						equipmentItem = new Protection((ValsaRel.ProtectionData)equipmentItemData, Game);
				}
				if(character != null)
				{
					EquipmentItem replaced = null;
					// The candidate is equipped only if the character accepts it; if not, replaced
					// stays null and the stats read below are simply the current ones.
					if(equipmentItemData != null && character.CanEquip(equipmentItemData))
					{
						// Accessories go through the given equipment slot: whatever that slot
						// holds is unequipped first and kept as replaced, so it can be put back
						// afterwards.
						if(equipmentItem.EquipmentType() == ValsaRel.EquipmentType.Accessory) // if it's an accessory
						{
							// equipmentSlot is only dereferenced on this path, so it must be
							// non-null when an equippable accessory is previewed.
							replaced = equipmentSlot.equippedObject;
							if (replaced != null)
							{
								character.Unequip(replaced);
							}
							character.Equip(equipmentItem, this.accessorySlotIndex);
						}
						else
							replaced = character.Equip(equipmentItem, this.accessorySlotIndex);
					}
	
					// Read stats
					stats.Dexterity = character.Dexterity;
		            // Every value is read while the candidate is worn, so each one already
		            // includes the item's effect.
		            stats.Accuracy = character.Accuracy;
		            stats.Speed = character.Speed;
		            stats.Intelligence = character.Intelligence;
		            stats.Resist = character.Resist;
		            stats.Strength = character.Strength;
		            stats.Vitality = character.Vitality;
		            stats.MaxHP = character.MaxHP;
		            stats.MaxMP = character.MaxMP;
		            stats.Attack = character.Attack;
		            stats.PDef = character.PDef;
		            stats.MDef = character.MDef;
		            stats.WalkRange = character.WalkRange;
		            stats.Jump = character.Jump;
					stats.Eva = character.Evasion;
					stats.HitRate = character.HitRate;
					
					// Fill in the new elemental affinities and state resistances
					stats.elementalAffinity = new List<int>();
					// Game is cast to Jalvelio to reach its database, and affinities are stored in
					// the order of db.elements; the drawing code reads them back by element enum
					// value.
					foreach(ValsaRel.ElementData element in ((Jalvelio)Game).db.elements)
						stats.elementalAffinity.Add(character.ElementalAffinity(element.element));
					stats.stateResistance = new List<int>();
					// Resistances are stored in the order of db.states, while the drawing code
					// indexes them by state.id, so the two line up when ids run 0, 1, 2 and so on
					// in list order.
					foreach(ValsaRel.StateData state in ((Jalvelio)Game).db.states)
						stats.stateResistance.Add(character.StateResistance(state.id));
					// Copied into a new list so the snapshot no longer depends on the collection
					// AutoStatesIds returned.
					stats.selfStatesIds = new List<int>(character.AutoStatesIds());
					
					// Undo replacement
					if(replaced != null)
						character.Equip(replaced, this.accessorySlotIndex);
					else if(equipmentItemData != null)
						character.Unequip(equipmentItem);
				}
				
				// Reached only when the data changed, so the contents are redrawn once per change.
				Refresh();
			} // end of if window data changed to show
		}
		
		/// <summary>
		/// Paints the panel from the stats snapshot and the live character; positions are in tiles
		/// plus a 2-pixel top offset, and text uses 0.1 layer depth with overlays such as stars and
		/// marks at 0.15.
		/// </summary>
		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			// Different frames
			Rectangle frame0 = new Rectangle(0, 2, 10 * TILE, 4 * TILE);
			// Left column, 10 tiles wide: Info spans tile rows 0–4 (frame0), Movement 4–8 (frame2)
			// and Life 8–11 (frame1).
			Rectangle frame1 = new Rectangle(0, 2 + (8) * TILE, 10 * TILE, 3 * TILE);
			Rectangle frame2 = new Rectangle(0, 2 + 4 * TILE, 10 * TILE, 4 * TILE);
			// Below that, battle stats take rows 11–18 at 6.5 tiles wide, with Attack/Defense
			// (frame5, rows 11–16) and Auto Status (frame6, rows 16–18) to its right.
			Rectangle frame3 = new Rectangle(0, 2 + (11) * TILE, (int)(6.5 * TILE), 7 * TILE);
			Rectangle frame4 = new Rectangle(10 * TILE, 2, (12) * TILE, 11 * TILE);
			Rectangle frame5 = new Rectangle((int)(6.5 * TILE), 2 + (11) * TILE, (int)(6.5 * TILE), 5 * TILE);
			Rectangle frame6 = new Rectangle((int)(6.5 * TILE), 2 + (16) * TILE, (int)(6.5 * TILE), 2 * TILE);
			// Resistances (frame8, rows 11–15) and elemental affinity (frame7, rows 15–20) start
			// 13 tiles in; frame4 covers the top right, and nothing below draws into it.
			Rectangle frame7 = new Rectangle(13 * TILE, 2 + (15) * TILE, 10 * TILE, 5 * TILE);
			Rectangle frame8 = new Rectangle(13 * TILE, 2 + 11 * TILE, 10 * TILE, 4 * TILE);

			DrawFrame(spriteBatch, frame0, skinTransparentBrownPanel);
			DrawFrame(spriteBatch, frame1, skinTransparentBrownPanel);
			DrawFrame(spriteBatch, frame2, skinTransparentBrownPanel);
			DrawFrame(spriteBatch, frame3, skinTransparentBrownPanel);
			DrawFrame(spriteBatch, frame4, skinTransparentBrownPanel);
			DrawFrame(spriteBatch, frame5, skinTransparentBrownPanel);
			DrawFrame(spriteBatch, frame6, skinTransparentBrownPanel);
			DrawFrame(spriteBatch, frame7, skinTransparentBrownPanel);
			DrawFrame(spriteBatch, frame8, skinTransparentBrownPanel);

            // Frames are drawn first so the panel keeps its layout even with no character
            // selected.
            if (character == null) return;

			// Stat value[vs candidate value]
			int[][] currentAndCandidateStatus = new int[][]
			{
				new int[] {character.MaxHP, stats.MaxHP},
				new int[] {character.MaxMP, stats.MaxMP},
				new int[] {character.Strength, stats.Strength},
				new int[] {character.Intelligence, stats.Intelligence},
				new int[] {character.Accuracy, stats.Accuracy},
				new int[] {character.Dexterity, stats.Dexterity},
				new int[] {character.Vitality, stats.Vitality},
				new int[] {character.Resist, stats.Resist},
				new int[] {character.Speed, stats.Speed},
				new int[] {character.WalkRange, stats.WalkRange},
				new int[] {character.Jump, stats.Jump}
			};

			// Frame 1 life stats
			int frame1X = frame1.X + 12;
			int frame1Y = frame1.Y + 12;
			// Section titles sit 14 pixels tall just above the inner padding, with their left edge
			// on the frame's left edge.
			Rectangle titleRect = new Rectangle(frame1X - 12, frame1Y - 14, 120, 14);
			DrawText(spriteBatch, systemFont, "Life Stats", titleRect, systemColor, Window.textBorderColor, 0.1f);
			
			// Row layout for Life Stats: name at offset 0 (60 wide), delta at offset 60 (84 wide),
			// total at offset 144 (72 wide), with numbers right-aligned in their boxes.
			Rectangle statNameRect = new Rectangle(frame1X, frame1Y + 2, 5 * 12, 18);
			Rectangle valueRect = new Rectangle(frame1X + 12 * 12, frame1Y, 6 * 12, 24);
			Rectangle candidateValueRect = new Rectangle(frame1X + 5 * 12, frame1Y, 7 * 12, 24);
			DrawText(spriteBatch, systemFont,
				GameValues.STAT_SHORT_NAMES[(int)GameValues.Stat.MaxHP], statNameRect,
				systemColor, systemBorderColor, 0.1f);

			// Comparison view; for example, a live MaxHP of 120 against a snapshot of 135 draws
			// "+15" in green and 135 in green, while equal values draw only the total in the
			// normal text colour.
			if (equipmentItemData != null)
			{
				Color changeColor = textColor;
				if (currentAndCandidateStatus[0][0] < currentAndCandidateStatus[0][1])
				{
					changeColor = Color.LightGreen;
					// sb (StringBuilder) is used instead of .ToString() method to save memory space and bandwidth
					sb.Length = 0;
					sb.Append("+");
					sb.AppendNumber(currentAndCandidateStatus[0][1] - currentAndCandidateStatus[0][0]);
					
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						candidateValueRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				else if (currentAndCandidateStatus[0][0] > currentAndCandidateStatus[0][1])
				{
					changeColor = Color.Salmon;
					// A drop keeps the negative sign of the difference, so 120 to 100 shows -20 in
					// salmon.
					DrawText(spriteBatch, numbersFont, (currentAndCandidateStatus[0][1] - currentAndCandidateStatus[0][0]).ToString(),
						candidateValueRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				
				// Sum
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[0][1]);
				
				// Whatever the case, the total shown is the snapshot value, coloured by the
				// change.
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					valueRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			}
			else
			{
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[0][0]);
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					valueRect, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			}
			// Moving all three boxes down by 24 pixels gives the MaxMP row.
			candidateValueRect.Y += 24;
			valueRect.Y += 24;
			statNameRect.Y += 24;
			
			DrawText(spriteBatch, systemFont,
				GameValues.STAT_SHORT_NAMES[(int)GameValues.Stat.MaxMP], statNameRect,
				systemColor, systemBorderColor, 0.1f);
			if (equipmentItemData != null)
			{
				Color changeColor = textColor;
				if (currentAndCandidateStatus[1][0] < currentAndCandidateStatus[1][1])
				{
					changeColor = Color.LightGreen;
					sb.Length = 0;
					sb.Append("+");
					sb.AppendNumber(currentAndCandidateStatus[1][1] - currentAndCandidateStatus[1][0]);
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						candidateValueRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				else if (currentAndCandidateStatus[1][0] > currentAndCandidateStatus[1][1])
				{
					changeColor = Color.Salmon;
					sb.Length = 0;
					sb.AppendNumber(currentAndCandidateStatus[1][1] - currentAndCandidateStatus[1][0]);
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						candidateValueRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[1][1]);
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					valueRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			}
			else
			{
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[1][0]);
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					valueRect, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			}
			
			// Frame 2 movement stats
			int frame2X = frame2.X + 12;
			int frame2Y = frame2.Y + 12;
			Rectangle title2Rect = new Rectangle(frame2X - 12, frame2Y - 14, 120, 14);
			DrawText(spriteBatch, systemFont, "Movement Stats", title2Rect, systemColor, Window.textBorderColor, 0.1f);
			// Walk and jump share a single row: icon at 0, value over 72 pixels after it, jump
			// icon at 120 and its value at 144.
			Rectangle walkIconRect = new Rectangle(frame2X, frame2Y, 24, 24);
			Rectangle walkRect = new Rectangle(frame2X + 24, frame2Y, 3 * 24, 24);
			Rectangle jumpIconRect = new Rectangle(frame2X + 24 * 5, frame2Y, 24, 24);
			Rectangle jumpRect = new Rectangle(frame2X + 24 * 6, frame2Y, 24 * 3, 24);

			spriteBatch.Draw(walk, walkIconRect, walk.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			// Movement shows no separate delta; only the colour shows whether the candidate raises
			// or lowers the value.
			if (equipmentItemData != null)
			{
				// Walk's neutral colour is light goldenrod yellow, used both when the value is
				// unchanged and in the live-only view.
				Color changeColor = Color.LightGoldenrodYellow;
				if (currentAndCandidateStatus[9][0] < currentAndCandidateStatus[9][1])
				{
					changeColor = Color.LightGreen;
				}
				else if (currentAndCandidateStatus[9][0] > currentAndCandidateStatus[9][1])
				{
					changeColor = Color.Salmon;
				}
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[9][1]);
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					walkRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			}
			else
			{
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[9][0]);
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					walkRect, Color.LightGoldenrodYellow, Window.textBorderColor, 0.1f, TextAlign.Right);
			}
			spriteBatch.Draw(jump, jumpIconRect, jump.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			if (equipmentItemData != null)
			{
				// Jump uses light steel blue as its neutral colour, in the same way.
				Color changeColor = Color.LightSteelBlue;
				if (currentAndCandidateStatus[10][0] < currentAndCandidateStatus[10][1])
				{
					changeColor = Color.LightGreen;
				}
				else if (currentAndCandidateStatus[10][0] > currentAndCandidateStatus[10][1])
				{
					changeColor = Color.Salmon;
				}
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[10][1]);
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					jumpRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			}
			else
			{
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[10][0]);
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					jumpRect, Color.LightSteelBlue, Window.textBorderColor, 0.1f, TextAlign.Right);
			}

			// Speed sits one row below walk/jump, using the same name, delta and total layout as
			// the Life Stats rows.
			Rectangle speedNameRect = new Rectangle(frame2X, frame2Y + 24 + 2, 60, 18);
			Rectangle speedRect = new Rectangle(frame2X + 12 * 12, frame2Y + 24, 6 * 12, 24);
			Rectangle speedCandRect = new Rectangle(frame2X + 60, frame2Y + 24, 7 * 12, 24);
			DrawText(spriteBatch, systemFont,
				GameValues.STAT_SHORT_NAMES[(int)GameValues.Stat.Speed], speedNameRect,
				systemColor, systemBorderColor, 0.1f);
			if (equipmentItemData != null)
			{
				Color changeColor = textColor;
				if (currentAndCandidateStatus[8][0] < currentAndCandidateStatus[8][1])
				{
					changeColor = Color.LightGreen;
					sb.Length = 0;
					sb.Append("+");
					sb.AppendNumber(currentAndCandidateStatus[8][1] - currentAndCandidateStatus[8][0]);
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						speedCandRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				else if (currentAndCandidateStatus[8][0] > currentAndCandidateStatus[8][1])
				{
					changeColor = Color.Salmon;
					sb.Length = 0;
					sb.AppendNumber(currentAndCandidateStatus[8][1] - currentAndCandidateStatus[8][0]);
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						speedCandRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[8][1]);
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					speedRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			}
			else
			{
				sb.Length = 0;
				sb.AppendNumber(currentAndCandidateStatus[8][0]);
				DrawText(spriteBatch, numbersFont, sb.ToString(),
					speedRect, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			}

			// Frame 3 battle stats
			int frame3X = frame3.X + 12;
			int frame3Y = frame3.Y + 12;
			Rectangle title3Rect = new Rectangle(frame3X - 12, frame3Y - 14, 120, 14);
			DrawText(spriteBatch, systemFont, "Battle Stats", title3Rect,
				systemColor, Window.textBorderColor, 0.1f);
			// Battle rows: name at offset 0 (36 wide), delta at 36 (48 wide), total at 84 (48
			// wide).
			Rectangle statsNameRect = new Rectangle(frame3X, frame3Y + 2, 3 * 12, 18);
			Rectangle statsRect = new Rectangle(frame3X + 7 * 12, frame3Y, 4 * 12, 24);
			Rectangle statsCandRect = new Rectangle(frame3X + 36, frame3Y + 2, 4 * 12, 18);
			// Rows 2 to 7 of the table are Strength through Resist, and the name comes from
			// STAT_SHORT_NAMES[s], so that array has to list these stats at the same indices.
			for (int s = 2; s < 8; s++)
			{
				DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[s], statsNameRect, systemColor, systemBorderColor, 0.1f);

				if (equipmentItemData != null)
				{
					Color changeColor = textColor;
					if (currentAndCandidateStatus[s][0] < currentAndCandidateStatus[s][1])
					{
						changeColor = Color.LightGreen;
						sb.Length = 0;
						sb.Append("+");
						sb.AppendNumber(currentAndCandidateStatus[s][1] - currentAndCandidateStatus[s][0]);
						DrawText(spriteBatch, numbersFont, sb.ToString(),
							statsCandRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
					}
					else if (currentAndCandidateStatus[s][0] > currentAndCandidateStatus[s][1])
					{
						changeColor = Color.Salmon;
						sb.Length = 0;
						sb.AppendNumber(currentAndCandidateStatus[s][1] - currentAndCandidateStatus[s][0]);
						DrawText(spriteBatch, numbersFont, sb.ToString(),
							statsCandRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
					}
					
					sb.Length = 0;
					sb.AppendNumber(currentAndCandidateStatus[s][1]);
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						statsRect, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				else
				{
					sb.Length = 0;
					sb.AppendNumber(currentAndCandidateStatus[s][0]);
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						statsRect, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}

				// Each of the six rows is 24 pixels below the one before it.
				statsNameRect.Y += 24;
				statsRect.Y += 24;
				statsCandRect.Y += 24;
			}
			
			// Frame 0 character general info
			int frame0X = frame0.X + 12;
			int frame0Y = frame0.Y + 12;
			Rectangle title4Rect = new Rectangle(frame0X - 12, frame0Y - 14, 120, 14);
			DrawText(spriteBatch, systemFont, "Info", title4Rect, systemColor, Window.textBorderColor, 0.1f);
			// The rank stars overlay the top 18 pixels of the 72x72 face, and the level label and
			// number overlay its lower part starting 48 pixels down.
			Rectangle faceRect = new Rectangle(frame0X, frame0Y, 72, 72);
			Rectangle rankRect = new Rectangle(frame0X, frame0Y, 72, 18);
			Rectangle nameRect = new Rectangle(frame0X + 84, frame0Y, 120, 24);
			Rectangle classRect = new Rectangle(frame0X + 84, frame0Y + 24, 120, 18);
			Rectangle upRect = new Rectangle(frame0X + 84, frame0Y + 44, 36, 22);
			Rectangle statUpRect = new Rectangle(frame0X + 122, frame0Y + 44, 96, 22);
			Rectangle expRect = new Rectangle(frame0X + 84, frame0Y + 66, 36, 16);
			Rectangle statExpRect = new Rectangle(frame0X + 122, frame0Y + 66, 96, 16);
			Rectangle lvRect = new Rectangle(frame0X + 4, frame0Y + 48, 24, 24);
			Rectangle statLvRect = new Rectangle(frame0X + 30, frame0Y + 48, 40, 24);

			spriteBatch.Draw(character.Face, faceRect, new Rectangle(0, 0, character.Face.Width, character.Face.Height), Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			// The source rectangle comes from the first star image, so every star image is drawn
			// as if it had that size.
			spriteBatch.Draw(rank[character.rank], rankRect, rank[0].Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			DrawText(spriteBatch, font, character.name, nameRect, textColor, Window.textBorderColor, 0.1f);
			DrawText(spriteBatch, font, character.characterClass.name, classRect, textColor, Window.textBorderColor, 0.1f);
			DrawText(spriteBatch, systemFont, "Lv", lvRect, systemColor, Window.textBorderColor, 0.15f);
			sb.Length = 0;
			sb.AppendNumber(character.level);
			DrawText(spriteBatch, numbersFont, sb.ToString(), statLvRect, textColor, Window.textBorderColor, 0.15f, TextAlign.Right);
			DrawText(spriteBatch, systemFont, "UP", upRect, Color.Khaki, Window.textBorderColor, 0.1f);
			sb.Length = 0;
			sb.AppendNumber(character.up);
			DrawText(spriteBatch, numbersFont, sb.ToString(), statUpRect, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
			DrawText(spriteBatch, systemFont, "EXP", expRect, Color.Yellow, Window.textBorderColor, 0.1f);
			sb.Length = 0;
			sb.AppendNumber(character.exp);
			DrawText(spriteBatch, numbersFont, sb.ToString(), statExpRect, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
	
			// Frame 7 elemental affinity
			int frame7X = frame7.X + 12;
			int frame7Y = frame7.Y + 12;
			Rectangle title5Rect = new Rectangle(frame7X - 12, frame7Y - 14, 120, 14);
			DrawText(spriteBatch, systemFont, "Elemental Affinity", title5Rect, systemColor, Window.textBorderColor, 0.1f);
			int currentIndex = 0;
			foreach(ValsaRel.ElementData element in ((Jalvelio)Game).db.elements)
			{
				// Four entries per row, 48 pixels apart and 24 pixels down per row; for example,
				// index 5 gives column 1 and row 1, which is 48 right and 24 down.
				int thisX = frame7X + (currentIndex % 4) * 48;
				int thisY = frame7Y + (currentIndex / 4) * 24;
				Rectangle elementalAffinityIconRect = new Rectangle(thisX, thisY, 24, 24);
				Rectangle effectMarkRect1 = new Rectangle(thisX, thisY, 24, 24);
				Rectangle elementAffinityRect = new Rectangle(thisX + 24, thisY, 20, 24);
				spriteBatch.Draw(element.icon, elementalAffinityIconRect, element.icon.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				
				if (equipmentItemData != null)
				{
					// Snapshot entries are read by the element's enum value, and live values are
					// recomputed through ElementalAffinity for the comparison.
					if (stats.elementalAffinity[(int)element.element] > character.ElementalAffinity(element.element))
					{
						// The plus or minus mark sits over the element icon and shows the
						// direction of the change, since the number itself is shown without a
						// sign.
						spriteBatch.Draw(plus, effectMarkRect1, plus.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
					}
					else if (stats.elementalAffinity[(int)element.element] < character.ElementalAffinity(element.element))
					{
						spriteBatch.Draw(minus, effectMarkRect1, minus.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
					}
					elementAffinityRect = new Rectangle(thisX + 24, thisY, 24 - 2, 16);
					sb.Length = 0;
					// Math.Abs drops the sign, so an affinity of -3 and one of 3 both show as 3;
					// only the mark tells a rise from a fall.
					sb.AppendNumber(Math.Abs(stats.elementalAffinity[(int)element.element]));
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						elementAffinityRect, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				else
				{
					elementAffinityRect = new Rectangle(thisX + 24, thisY, 24 - 2, 16);
					sb.Length = 0;
					sb.AppendNumber(Math.Abs(character.ElementalAffinity(element.element)));
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						elementAffinityRect, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				currentIndex++;
			}
			
			// Frame 8 state resistances
			int frame8X = frame8.X + 12;
			int frame8Y = frame8.Y + 12;
			Rectangle title6Rect = new Rectangle(frame8X - 12, frame8Y - 14, 180, 14);
			DrawText(spriteBatch, systemFont, "Status Ailment Resistance", title6Rect, systemColor, Window.textBorderColor, 0.1f);

			currentIndex = 0;
			foreach(ValsaRel.StateData state in ((Jalvelio)Game).db.states)
			{
				// Same four-column, 48 by 24 grid as the elemental section.
				int thisX = frame8X + (currentIndex % 4) * 48;
				int thisY = frame8Y + (currentIndex / 4) * 24;
				Rectangle stateIconRect = new Rectangle(thisX, thisY, 24, 24);
				Rectangle stateIconSrcRect = new Rectangle(0, 0, state.icon.Width, state.icon.Height);
				Rectangle effectMarkRect2 = new Rectangle(thisX, thisY, 24, 24);
				Rectangle curEffectMarkSrcRect = new Rectangle(0, 0, down_arrow.Width, down_arrow.Height);
				Rectangle stateDefIconRect = new Rectangle(thisX + 24, thisY, 20, 24);
				
				spriteBatch.Draw(state.icon, stateIconRect, stateIconSrcRect, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				
				if (equipmentItemData != null)
				{
					if (stats.stateResistance[state.id] > character.StateResistance(state.id))
					{
						spriteBatch.Draw(plus, effectMarkRect2, plus.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
					}
					else if (stats.stateResistance[state.id] < character.StateResistance(state.id))
					{
						spriteBatch.Draw(minus, effectMarkRect2, minus.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
					}
					// The resistance value picks the icon from stateDefIcons, so every resistance
					// has to be a valid index into that array; all icons are drawn with the first
					// icon's bounds.
					spriteBatch.Draw(stateDefIcons[stats.stateResistance[state.id]], stateDefIconRect, stateDefIcons[0].Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				}
				else
				{
					spriteBatch.Draw(stateDefIcons[character.StateResistance(state.id)], stateDefIconRect, stateDefIcons[0].Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
				}
				currentIndex++;
			}

			// Frame 6 auto state
			int frame6X = frame6.X + 12;
			int frame6Y = frame6.Y + 12;
			Rectangle title7Rect = new Rectangle(frame6X - 12, frame6Y - 14, 120, 14);
			DrawText(spriteBatch, systemFont, "Auto Status", title7Rect, systemColor, Window.textBorderColor, 0.1f);
			currentIndex = 0;
			
			foreach (ValsaRel.StateData state in ((Jalvelio)Game).db.states)
			{
				// Since currentIndex % 1 is always 0, auto-status icons go in one horizontal row,
				// 24 pixels apart.
				int thisX = frame6X + (currentIndex / 1) * 24;
				int thisY = frame6Y + (currentIndex % 1) * 24;
				Rectangle stateIconRect = new Rectangle(thisX, thisY, 24, 24);
				Rectangle stateIconSrcRect = new Rectangle(0, 0, state.icon.Width, state.icon.Height);
				Rectangle effectMarkRect2 = new Rectangle(thisX, thisY, 24, 24);
				Rectangle effectMarkSrcRect = new Rectangle(0, 0, plus.Width, plus.Height);

				if (equipmentItemData != null)//화면 2
				{
					// Live auto states come from AutoStatesIds on the character as currently
					// equipped, and they are compared with the snapshot taken while the candidate
					// was worn.
					if (character.AutoStatesIds().Contains(state.id) && stats.selfStatesIds.Contains(state.id))//둘다 있는 경우
					{
						spriteBatch.Draw(state.icon, stateIconRect, stateIconSrcRect, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
						currentIndex++;
						continue; 
					}
					else if (character.AutoStatesIds().Contains(state.id) && !stats.selfStatesIds.Contains(state.id))//상태이상 스킬은있는데 장비로 해결됨
					{
						spriteBatch.Draw(state.icon, stateIconRect, stateIconSrcRect, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
						spriteBatch.Draw(minus, effectMarkRect2, effectMarkSrcRect, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
						currentIndex++;
						continue;
					}
					else if(!character.AutoStatesIds().Contains(state.id) && stats.selfStatesIds.Contains(state.id))
					{
						// A state gained only through the candidate is drawn with a plus mark.
						spriteBatch.Draw(state.icon, stateIconRect, stateIconSrcRect, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
						spriteBatch.Draw(plus, effectMarkRect2, effectMarkSrcRect, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
						currentIndex++;
						continue;
					}
				}
				else {//화면 1
					if (character.AutoStatesIds().Contains(state.id))
					{
						spriteBatch.Draw(state.icon, stateIconRect, stateIconSrcRect, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
						currentIndex++;
					}
				}
			}


			// Frame 5 attack/defense
			int frame5X = frame5.X + 12;
			int frame5Y = frame5.Y + 12;
			Rectangle title8Rect = new Rectangle(frame5X - 12, frame5Y - 14, 120, 14);
			DrawText(spriteBatch, systemFont, "Attack/Defense", title8Rect,systemColor, Window.textBorderColor, 0.1f);

			// Stat value[vs candidate value]
			string[] equipStats = new string[]
			{
				"ATK",
				"EVA",
				"P-DEF",
				"M-DEF"
			};

			// Attack and defense values are compared the same way as the earlier tables, just with
			// the comparison written candidate-first.
			int[][] currentAndCandidateStatus2 = new int[][]
			{
				new int[] {character.Attack, stats.Attack},
				new int[] {character.Evasion, stats.Eva},
				new int[] {character.PDef, stats.PDef},
				new int[] {character.MDef, stats.MDef}
			};

			// Layout: name at offset 0 (36 wide), delta at 36 (48 wide), total at 84 (48 wide),
			// for the four rows ATK, EVA, P-DEF and M-DEF.
			Rectangle statNameRect2 = new Rectangle(frame5X, frame5Y + 2, 36, 18);
			Rectangle statsRect2 = new Rectangle(frame5X + 84, frame5Y, 48, 24);
			Rectangle statsCandRect2 = new Rectangle(frame5X + 36, frame5Y + 2, 48, 18);
			for (int i = 0; i < equipStats.Length; i++)
			{
				DrawText(spriteBatch, systemFont, equipStats[i], statNameRect2, systemColor, systemBorderColor, 0.1f);

				if (equipmentItemData != null)
				{
					Color changeColor = textColor;
					// For example, an Attack of 40 against a snapshot of 46 draws "+6" and 46 in
					// green, and 46 against 40 draws -6 and 40 in salmon.
					if (currentAndCandidateStatus2[i][1] > currentAndCandidateStatus2[i][0])
					{
						changeColor = Color.LightGreen;
						sb.Length = 0;
						sb.Append("+");
						sb.AppendNumber(currentAndCandidateStatus2[i][1] - currentAndCandidateStatus2[i][0]);
						DrawText(spriteBatch, numbersFont, sb.ToString(),
							statsCandRect2, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
					}
					else if (currentAndCandidateStatus2[i][1] < currentAndCandidateStatus2[i][0])
					{
						changeColor = Color.Salmon;
						sb.Length = 0;
						sb.AppendNumber(currentAndCandidateStatus2[i][1] - currentAndCandidateStatus2[i][0]);
						DrawText(spriteBatch, numbersFont, sb.ToString(),
							statsCandRect2, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
					}
					
					sb.Length = 0;
					sb.AppendNumber(currentAndCandidateStatus2[i][1]);
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						statsRect2, changeColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				else
				{
					sb.Length = 0;
					sb.AppendNumber(currentAndCandidateStatus2[i][0]);
					DrawText(spriteBatch, numbersFont, sb.ToString(),
						statsRect2, textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
				}
				
				// Moving down 24 pixels per row lines each value up with its label from
				// equipStats.
				statNameRect2.Y += 24;
				statsRect2.Y += 24;
				statsCandRect2.Y += 24;
			}
		}
	}
}
