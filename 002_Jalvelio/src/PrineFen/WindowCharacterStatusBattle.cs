/*
 * Draws one character's battle status panel with name, alliance flag, face, level, HP and MP bars,
 * movement, speed, six attributes, four battle parameters and equipped items. The Character setter
 * swaps the shown character and calls Refresh so the panel is redrawn. All layout is fixed pixel
 * rectangles inside the inner area, and drawing is skipped after the bare panel when no character
 * is set. Every number goes through the shared sb builder, which is cleared before each use.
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
	class WindowCharacterStatusBattle : Window
	{

		private Character character;
		/// <summary>
		/// Write-only; Refresh is needed because the contents are redrawn only on refresh, not
		/// every frame.
		/// </summary>
		public Character Character
		{
			set
			{
				character = value;
				Refresh();
			}
		}

		// Pictures
		Texture2D barHP;
		Texture2D barMP;
		Texture2D barBG;
		Texture2D walk;
		Texture2D jump;





		public WindowCharacterStatusBattle(Game game, int x, int y, Character character)
			: base(game, x, y, 216, 238)
		{
			this.character = character;
			title = "ACTIVE";
			// The window's own skin and back are hidden; DrawOnContents paints the brown panel
			// itself.
			skinOpacity = 0;
			backOpacity = 0;
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			barHP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_hp");
			barMP = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_mp");
			barBG = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_bg");
			walk = Game.Content.Load<Texture2D>("Resources/Pictures/walk");
			jump = Game.Content.Load<Texture2D>("Resources/Pictures/jump");
		}

		protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
		{
			Rectangle rect = new Rectangle(0, 0, innerWidth, innerHeight);
			DrawFrame(spriteBatch, rect, skinBrownPanel);
			// With no character only the empty panel is drawn.
			if (character == null)
				return;

			// Basic data
			int x = 12;
			int y = 12;
			Rectangle rAlliance = new Rectangle(x, y, 24, 24);
			Rectangle rName = new Rectangle(x + 26, y, 96, 24);
			Rectangle rFace = new Rectangle(x, y + 24, 48, 48);
			Rectangle rLevel = new Rectangle(x + 28, y + 52, 20, 20);
			DrawText(spriteBatch, font, character.name, rName, textColor, textBorderColor, 0.1f);
			// The flag is chosen by the alliance id of the character's party, so that id must
			// index allianceFlags.
			spriteBatch.Draw(allianceFlags[character.party.alliance.id], rAlliance, allianceFlags[character.party.alliance.id].Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			spriteBatch.Draw(character.Face, rFace, character.Face.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			sb.Length = 0;
			sb.AppendNumber(character.level);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rLevel, textColor, textBorderColor, 0.15f, TextAlign.Right);

			// HP, MP
			x = 12;
			y = 12;
			Rectangle rNumberHP = new Rectangle(x + 102, y + 24, 90, 24);
			Rectangle rNumberMP = new Rectangle(x + 102, y + 48, 90, 24);
			Rectangle rBarHP = rNumberHP;
			Rectangle rPicHP = barHP.Bounds;
			// The source rectangle is cropped by the HP ratio so the bar texture is clipped, not
			// squeezed; MaxHP must be nonzero for the ratio to mean anything.
			rPicHP.Width = (int)(rPicHP.Width * (character.HP / (float)character.MaxHP));
			// Half height, pushed down 10: the number box at y 36, height 24 gives a bar at y 46,
			// height 12, under the lower part of the digits.
			rBarHP.Height /= 2;
			rBarHP.Y += 10;
			// The background is drawn at full width before the width is scaled, so the empty share
			// of the bar stays visible.
			spriteBatch.Draw(barBG, rBarHP, barBG.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.04f);
			// Example: 30 of 120 HP in the 90-pixel box gives 90 * 0.25 = 22.5, truncated to 22
			// pixels.
			rBarHP.Width = (int)(rBarHP.Width * (character.HP / (float)character.MaxHP));
			spriteBatch.Draw(barHP, rBarHP, rPicHP, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.05f);
			// Dead characters show their numbers greyed out.
			Color colorHP = character.IsDead ? disabledColor128 : Color.Orange;
			sb.Length = 0;
			sb.AppendNumber(character.HP);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rNumberHP, colorHP, textBorderColor, 0.1f, TextAlign.Right);

			Rectangle rBarMP = rNumberMP;
			Rectangle rPicMP = barMP.Bounds;
			// Same clipping and scaling as the HP bar, driven by MP / MaxMP; MaxMP must be
			// nonzero.
			rPicMP.Width = (int)(rPicMP.Width * (character.MP / (float)character.MaxMP));
			rBarMP.Height /= 2;
			rBarMP.Y += 10;
			spriteBatch.Draw(barBG, rBarMP, barBG.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.04f);
			rBarMP.Width = (int)(rBarMP.Width * (character.MP / (float)character.MaxMP));
			spriteBatch.Draw(barMP, rBarMP, rPicMP, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.05f);
			Color colorMP = character.IsDead ? disabledColor128 : Color.DeepSkyBlue;
			sb.Length = 0;
			sb.AppendNumber(character.MP);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rNumberMP, colorMP, textBorderColor, 0.1f, TextAlign.Right);


			// Walk Jump, Speed, Move Distance
			int[] stats = new int[]
				{
					character.Strength,
					character.Intelligence,
					character.Accuracy,
					character.Dexterity,
					character.Vitality,
					character.Resist,
					character.Attack,
					character.Evasion,
					character.PDef,
					character.MDef
				};
			// Parallel to stats by index: entries 0–5 are the attributes labelled from
			// STAT_SHORT_NAMES 2–7, and 6–9 are attack, evasion and the two defences.
			string[] statNames = new string[]
				{
					GameValues.STAT_SHORT_NAMES[2],
					GameValues.STAT_SHORT_NAMES[3],
					GameValues.STAT_SHORT_NAMES[4],
					GameValues.STAT_SHORT_NAMES[5],
					GameValues.STAT_SHORT_NAMES[6],
					GameValues.STAT_SHORT_NAMES[7],
					"ATK",
					"EVA",
					"PDEF",
					"MDEF"
				};
			x = 12;
			y = 86;
			// A 1-pixel rule from the pixel texture, inset 12 on each side, separates the
			// sections.
			spriteBatch.Draw(pixel, new Rectangle(x, y, innerWidth - x * 2, 1), new Rectangle(0, 0, 1, 1), systemColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			y = 88;
			Rectangle rWalk = new Rectangle(x, y, 18, 18);
			Rectangle rWalkValue = new Rectangle(x + 20, y, 18, 18);
			Rectangle rJump = new Rectangle(x + 52, y, 18, 18);
			Rectangle rJumpValue = new Rectangle(x + 72, y, 18, 18);
			spriteBatch.Draw(walk, rWalk, walk.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			spriteBatch.Draw(jump, rJump, jump.Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			sb.Length = 0;
			// WalkRange and Jump sit next to their icons; the icons carry the meaning, so no text
			// label is drawn.
			sb.AppendNumber(character.WalkRange);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rWalkValue, Color.LightGoldenrodYellow, textBorderColor, 0.1f, TextAlign.Right);
			sb.Length = 0;
			sb.AppendNumber(character.Jump);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rJumpValue, Color.LightSteelBlue, textBorderColor, 0.1f, TextAlign.Right);
			// 114 is the start of the right-hand column, used by every two-column section below.
			x = 114;
			Rectangle rSpeed = new Rectangle(x, y, 32, 18);
			Rectangle rSpeedValue = new Rectangle(x + 36, y, 54, 18);
			DrawText(spriteBatch, systemFont, GameValues.STAT_SHORT_NAMES[8], rSpeed, systemColor, systemBorderColor, 0.1f);
			sb.Length = 0;
			sb.AppendNumber(character.Speed);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rSpeedValue, textColor, textBorderColor, 0.1f, TextAlign.Right);

			// Attributes
			x = 12;
			// The attributes are drawn after the movement row but placed lower: the battle
			// parameters take two 18-pixel rows from 108 to 144, where this rule sits, and three
			// attribute rows from 146 end at 200.
			y = 144;
			spriteBatch.Draw(pixel, new Rectangle(x, y, innerWidth - x * 2, 1), new Rectangle(0, 0, 1, 1), systemColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			y = 146;
			Rectangle rStat = new Rectangle(x, y, 32, 18);
			Rectangle rStatValue = new Rectangle(x + 36, y, 54, 18);
			// i counts rows and istat walks the parallel arrays; the left column shows stats 0–2
			// and the right column 3–5.
			for (int i = 0, istat = 0; i < 3; i++, istat++)
			{
				DrawText(spriteBatch, systemFont, statNames[istat], rStat, systemColor, systemBorderColor, 0.1f);
				sb.Length = 0;
				sb.AppendNumber(stats[istat]);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rStatValue, textColor, textBorderColor, 0.1f, TextAlign.Right);
				rStat.Y += 18;
				rStatValue.Y += 18;
			}
			x = 114;
			rStat = new Rectangle(x, y, 32, 18);
			rStatValue = new Rectangle(x + 36, y, 54, 18);
			for (int i = 0, istat = 3; i < 3; i++, istat++)
			{
				DrawText(spriteBatch, systemFont, statNames[istat], rStat, systemColor, systemBorderColor, 0.1f);
				sb.Length = 0;
				sb.AppendNumber(stats[istat]);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rStatValue, textColor, textBorderColor, 0.1f, TextAlign.Right);
				rStat.Y += 18;
				rStatValue.Y += 18;
			}

			// Battle parameters
			x = 12;
			// Drawn in code after the attributes but placed above them, directly under the
			// movement row that ends at 106.
			y = 106;
			spriteBatch.Draw(pixel, new Rectangle(x, y, innerWidth - x * 2, 1), new Rectangle(0, 0, 1, 1), systemColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			y = 108;
			rStat = new Rectangle(x, y, 32, 18);
			rStatValue = new Rectangle(x + 36, y, 54, 18);
			// Left column shows ATK and EVA (6–7); the loop below shows PDEF and MDEF (8–9) on the
			// right.
			for (int i = 0, istat = 6; i < 2; i++, istat++)
			{
				DrawText(spriteBatch, systemFont, statNames[istat], rStat, systemColor, systemBorderColor, 0.1f);
				sb.Length = 0;
				sb.AppendNumber(stats[istat]);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rStatValue, textColor, textBorderColor, 0.1f, TextAlign.Right);
				rStat.Y += 18;
				rStatValue.Y += 18;
			}
			x = 114;
			rStat = new Rectangle(x, y, 32, 18);
			rStatValue = new Rectangle(x + 36, y, 54, 18);
			for (int i = 0, istat = 8; i < 2; i++, istat++)
			{
				DrawText(spriteBatch, systemFont, statNames[istat], rStat, systemColor, systemBorderColor, 0.1f);
				sb.Length = 0;
				sb.AppendNumber(stats[istat]);
				DrawText(spriteBatch, numbersFont, sb.ToString(), rStatValue, textColor, textBorderColor, 0.1f, TextAlign.Right);
				rStat.Y += 18;
				rStatValue.Y += 18;
			}

			// Equipment
			x = 12;
			y = 200;
			spriteBatch.Draw(pixel, new Rectangle(x, y, innerWidth - x * 2, 1), new Rectangle(0, 0, 1, 1), systemColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			y = 202;
			// Icons run left to right, and x advances only for occupied slots, so empty slots
			// leave no gap.
			foreach (EquipmentSlot slot in character.equipmentSlots)
			{
				Rectangle rPicture = new Rectangle(x, y, 24, 24);
				Rectangle rCondition = new Rectangle(x + 2, y + 12, 20, 20);
				if (slot.equippedObject != null)
				{
					Rectangle rPic = new Rectangle(0, 0, slot.equippedObject.Icon.Width, slot.equippedObject.Icon.Height);
					spriteBatch.Draw(slot.equippedObject.Icon, rPicture, rPic, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
					// The condition icon is indexed by the item's health and overlaps the lower
					// half of the item icon, drawn at a higher depth.
					spriteBatch.Draw(equipHealthIcons[slot.equippedObject.health], rCondition, equipHealthIcons[0].Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
					x += 24;
				}

			}
		}

	}
}
