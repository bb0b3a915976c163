/*
 * Shows the recruit pool as a paged grid, with a highlighted panel in place of a selection cursor.
 * Refresh copies the current page's slice of allRecruits into recruits, which drawing, ItemCount
 * and Recruit all index. It also disables unhired recruits whose cost exceeds the party's gold. LB
 * and RB step through pages with wrap-around, and any other input goes to the base selection
 * handling. The owning scene calls Refresh after changing the party or its gold, so enabled
 * entries and the hired-recruit overlay stay current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValsaRel;

namespace PrineFen {
    class WindowRecruitSelect : WindowSelectable {
        private const int maxRows = 6;
        /// <summary>
        /// Index is relative to the current page's list, not to allRecruits.
        /// </summary>
        public Character Recruit { get { return recruits[Index]; } }

        private List<Character> allRecruits;
        private List<Character> recruits;
        private int page;
        private int numPages;
        private Texture2D[] rank;
        private Party party;
	private Texture2D selected;

        public WindowRecruitSelect(
				   Game game,
				   int x,
				   int y,
				   List<Character> allRecruits,
				   Party party)
	: base(game, x, y,
	       448, 432,
               224, 72, 
               2, maxRows, 0) {
	    this.allRecruits = allRecruits;
	    this.party = party;
            recruits = new List<Character>();
	    // No cursor indicator is drawn; DrawItemOnContents marks the selected entry with a blue
	    // panel instead.
	    indicatorSize = 0;
            HideCursor();
            // Rounds up to whole pages of maxRows * columns entries. With 2 columns, 13 recruits
            // give 1 + 12/12 = 2 pages and 12 give 1. An empty list still gives 1, since -1/12
            // truncates to 0.
            numPages = 1 + (allRecruits.Count - 1) / (maxRows * columns);
            page = 0;
            Refresh();
        }

        protected override void LoadContent() {
            base.LoadContent();
            rank = new Texture2D[4];
            rank[0] = Game.Content.Load<Texture2D>("Resources/Pictures/star_1");
            rank[1] = Game.Content.Load<Texture2D>("Resources/Pictures/star_2");
            rank[2] = Game.Content.Load<Texture2D>("Resources/Pictures/star_3");
            rank[3] = Game.Content.Load<Texture2D>("Resources/Pictures/star_4");
	    selected = Game.Content.Load<Texture2D>("Resources/Pictures/selected recruit");
        }
        protected override void UpdateInput() {
            if (!Active) {
                return;
            }

            if (Input.Repeat(Command.LB, playerIndex)) {
                // Adding numPages before the modulo keeps the result non-negative, so LB on page 0
                // wraps to the last page.
                page = (page + numPages - 1) % numPages;
                Refresh();
            }
            else if (Input.Repeat(Command.RB, playerIndex)) {
                page = (page + 1) % numPages;
                Refresh();
            }
            else {
                base.UpdateInput();
            }
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);

            DrawFrame(spriteBatch, new Rectangle(x, y, columnWidth, rowHeight), (i == Index) ? skinTransparentBluePanel : skinTransparentBrownPanel);

            Character recruit = recruits[i];
	    Rectangle mugshotRect  = new Rectangle(x + 2, y + 2, 96, 44);
            Rectangle rankRect     = new Rectangle(x + 2, y + 48, 96, 24);
	    Rectangle nameRect     = new Rectangle(x + 100, y + 2, 120, 24);
	    Rectangle classRect    = new Rectangle(x + 100, y + 26, 120, 16);
	    Rectangle lvRect       = new Rectangle(x + 184, y + 26, 16, 16);
	    Rectangle levelRect    = new Rectangle(x + 200, y + 26, 20, 16);
	    Rectangle coinRect     = new Rectangle(x + 196, y + 48, 24, 24);
	    Rectangle costRect     = new Rectangle(x + 100, y + 48, 96, 24);
	    Color color            = IsItemEnabled(i) ? Color.White : disabledColor128;


            spriteBatch.Draw(recruit.characterClass.mugshot, mugshotRect, recruit.characterClass.mugshot.Bounds, color, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
	    // Hired recruits get the selected overlay drawn on their mugshot.
	    if (party.characters.Contains(recruit)) {
	        spriteBatch.Draw(selected, mugshotRect, selected.Bounds, color, 0f, Vector2.Zero, SpriteEffects.None, 0.2f);
	    }
            // rank picks one of the four star textures, so recruit.rank must be 0 to 3.
            spriteBatch.Draw(rank[recruit.rank], rankRect, rank[0].Bounds, color, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);

	    color                  = IsItemEnabled(i) ? Color.White : disabledColor128;

	    DrawText(spriteBatch, font, recruit.name, nameRect, color, textBorderColor, 0.1f);

	    DrawText(spriteBatch, font, recruit.characterClass.name, classRect, color, textBorderColor, 0.1f);

	    color                  = IsItemEnabled(i) ? systemColor : new Color(240, 220, 200, 64);

	    DrawText(spriteBatch, font, "Lv", lvRect, color, textBorderColor, 0.1f);

	    color                  = IsItemEnabled(i) ? Color.White : disabledColor128;

            DrawText(spriteBatch, numbersFont, recruit.level.ToString(), levelRect, color, textBorderColor, 0.1f, TextAlign.Right);

	    // The shared builder is cleared before the cost is written into it.
	    sb.Length = 0;
	    sb.AppendNumber(recruit.Cost);

	    color                  = IsItemEnabled(i) ? Color.White : disabledColor;

	    DrawText(spriteBatch, numbersFont, sb.ToString(), costRect, color, textBorderColor, 0.001f, TextAlign.Right);
	    DrawText(spriteBatch, systemFont, "GP", coinRect,Color.Gold, textBorderColor, 0.001f, TextAlign.Right);
        }

        protected override int ItemCount() {
            return recruits.Count;
        }

        public override void Refresh() {
            recruits.Clear();
            // Page p covers entries from p*maxRows*columns up to the next page's start, cut short
            // by the end of the list on the last page.
            for (int i = page * maxRows * columns;
                 i < Math.Min((page + 1) * maxRows * columns, allRecruits.Count);
                 i++) {
                recruits.Add(allRecruits[i]);
            }
            base.Refresh();
	    // Hired recruits stay enabled even when unaffordable, so they can still be removed.
	    for (int i = 0; i < recruits.Count; i++) {
	        if ((!party.characters.Contains(recruits[i]) && (recruits[i].Cost > party.gold))) {
	            DisableItem(i);
	        }
	    }
            title = "RECRUITS (" + (1 + page) + "/" + numPages + ")";
        }
    }
}
