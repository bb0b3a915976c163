/*
 * Shows a party's characters as a horizontal selector of 192x48 cells, one cell per character.
 * Each cell shows the character's face, rank stars, level, name, class and "UP" value. The
 * constructor passes the character count to the selectable base, and ItemCount reports the same
 * count. The Character property maps the base's Index back into the party list. The textures set
 * up in LoadContent are used by DrawItemOnContents, so content must be loaded before the first
 * draw.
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

namespace PrineFen
{
	class WindowCharacterSelectH : WindowSelectable
	{

		private Party party;
		public Character Character
		{
			// Reads the party list on every call, so it follows the current list and the cursor's
			// current Index.
			get { return party.characters[Index]; }
		}

		// Pictures
		Texture2D barHP;
		Texture2D barMP;
		Texture2D barBG;
		Texture2D[] rank;

		public WindowCharacterSelectH(Game game, int x, int y, int columns, Party party)
			: base(game, x, y, 192 * columns, 48, 192, 48, party.characters.Count, 1, 0)
		{
			title = "FORMATION";

			this.party = party;
			// With no indicator strip, each cell's frame in DrawItemOnContents spans the full
			// column width.
			indicatorSize = 0;
			HideCursor();
		}


		protected override void LoadContent()
		{
			base.LoadContent();
			barHP = Game.Content.Load<Texture2D>("Resources/Pictures/bar_hp");
			barMP = Game.Content.Load<Texture2D>("Resources/Pictures/bar_mp");
			barBG = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_bg");
			// ch.rank indexes this array directly, so a character's rank must lie in 0–3.
			rank = new Texture2D[4];
			rank[0] = Game.Content.Load<Texture2D>("Resources/Pictures/star_1");
			rank[1] = Game.Content.Load<Texture2D>("Resources/Pictures/star_2");
			rank[2] = Game.Content.Load<Texture2D>("Resources/Pictures/star_3");
			rank[3] = Game.Content.Load<Texture2D>("Resources/Pictures/star_4");
		}

	  protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
		{
			// Cells fill row by row; for example, with ColumnCount 3, item 4 lands at x = 192, y =
			// 48.
			int x = columnWidth * (i % ColumnCount);
			int y = rowHeight * (i / ColumnCount);
			Character ch = party.characters[i];
			Color color = IsItemEnabled(i) ? Color.White : disabledColor192;
			// The blue panel marks the selected cell only when more than one column fits on a
			// page; otherwise every cell uses the brown panel.
			DrawFrame(spriteBatch, new Rectangle(x, y, columnWidth - indicatorSize, rowHeight), PageColumnMax > 1 && i == Index ? skinTransparentBluePanel : skinTransparentBrownPanel);
			Rectangle rFace = new Rectangle(x + 4, y + 4, 40, 40);
			Rectangle rRank = new Rectangle(x + 4, y + 4, 40, 10);

			Rectangle rLvLabel = new Rectangle(x + 4, y + 28, 16, 16);
			Rectangle rLvValue = new Rectangle(x + 20, y + 26, 24, 20);

			Rectangle rName = new Rectangle(x + 48, y + 6, 100, 20);
			Rectangle rClass = new Rectangle(x + 48, y + 28, 80, 16);

			Rectangle rUpLabel = new Rectangle(x + 150, y + 6, 30, 18);
			Rectangle rUpValue = new Rectangle(x + 140, y + 24, 40, 24);

			spriteBatch.Draw(ch.Face, rFace, ch.Face.Bounds, color, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
			spriteBatch.Draw(rank[ch.rank], rRank, rank[0].Bounds, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
			Color colorItem = i == Index ? selectedTextColor : textColor;
			DrawText(spriteBatch, font, ch.name, rName, colorItem, textBorderColor, 0.1f);
			DrawText(spriteBatch, font, ch.characterClass.name, rClass, colorItem, textBorderColor, 0.1f);
			DrawText(spriteBatch, font, "Lv", rLvLabel, systemColor, textBorderColor, 0.15f);
			// sb is a shared builder, so it is cleared before each number or the digits would run
			// on from the previous text.
			sb.Length = 0;
			sb.AppendNumber(ch.level);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rLvValue, textColor, textBorderColor, 0.15f, TextAlign.Right);

			DrawText(spriteBatch, font, "UP", rUpLabel, Color.Khaki, textBorderColor, 0.1f, TextAlign.Center);
			sb.Length = 0;
			sb.AppendNumber(ch.up);
			DrawText(spriteBatch, numbersFont, sb.ToString(), rUpValue, textColor, textBorderColor, 0.1f, TextAlign.Right);
		}

		protected override int ItemCount()
		{
			// Must agree with the count given to the base constructor so every cell maps to a
			// valid party index.
			return party.characters.Count;
		}

	}
}
