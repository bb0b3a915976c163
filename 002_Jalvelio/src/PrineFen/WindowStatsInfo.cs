/*
 * Shows a paged, one-column reference list of stat abbreviations, each with a one-line description
 * under it. The constructor fills parallel lists of names and descriptions. Refresh copies the
 * current page's slice of both into statsNames and statsDescriptions, which drawing and ItemCount
 * read. Left and Right flip pages with wrap-around, and other input goes to the base selection
 * handling. The cursor is hidden, so the window works as a scrollable table rather than a menu.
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
using static PrineFen.GameValues;

namespace PrineFen {
    class WindowStatsInfo : WindowSelectable {
        private const int maxRows = 6;
        private List<string> allStatsNames;
        private List<string> allStatsDescriptions;
        private int page;
        private int numPages;
        private List<string> statsNames;
        private List<string> statsDescriptions;

        public WindowStatsInfo(
			       Game game,
			       int x,
			       int y)
            : base(game, x, y,
                   816, 315,
                   816, 48,
                   1, maxRows,
                   27) {

	    // Built in a local list that shadows the field and is stored at the end. The names and the
	    // descriptions below must stay in the same order and count, because Refresh reads both
	    // with one index.
	    List<string> allStatsNames = new List<string>();
	    allStatsNames.Add(GameValues.STAT_SHORT_NAMES[(int)Stat.Strenght]);
	    allStatsNames.Add(GameValues.STAT_SHORT_NAMES[(int)Stat.Intelligence]);
	    allStatsNames.Add(GameValues.STAT_SHORT_NAMES[(int)Stat.Accuracy]);
	    allStatsNames.Add(GameValues.STAT_SHORT_NAMES[(int)Stat.Dexterity]);
	    allStatsNames.Add(GameValues.STAT_SHORT_NAMES[(int)Stat.Vitality]);
	    allStatsNames.Add(GameValues.STAT_SHORT_NAMES[(int)Stat.Resist]);
	    // The last four entries are labelled directly rather than taken from STAT_SHORT_NAMES.
	    allStatsNames.Add("ATK");
            allStatsNames.Add("PDEF");
            allStatsNames.Add("MDEF");
	    allStatsNames.Add("EVA");
	    
	    this.allStatsNames = allStatsNames;

	    List<string> allStatsDescriptions = new List<string>();
	    allStatsDescriptions.Add("It affects the power of all physical attacks and skills.");
	    allStatsDescriptions.Add("It affects the power of magic skills.");
	    allStatsDescriptions.Add("It affects the power of ranged physical attacks and skills.");
	    allStatsDescriptions.Add("It affects the power of melee physical attacks and skills.");
	    allStatsDescriptions.Add("It reduces the damage inflicted by physical attacks and skills.");
	    allStatsDescriptions.Add("It reduces the damage inflicted by magic skills.");
            allStatsDescriptions.Add("It affects the power of all physical attacks and skills.");
	    allStatsDescriptions.Add("It reduces the damage inflicted by physical attacks and skills.");
	    allStatsDescriptions.Add("It reduces the damage inflicted by magic skills.");
	    allStatsDescriptions.Add("It affects the possibility to evade physical attacks and skills.");

	    this.allStatsDescriptions = allStatsDescriptions;
	    
	    hideCursor = true;
            statsNames = new List<string>();
	    statsDescriptions = new List<string>();
            // Ten entries at six per page give 1 + 9/6 = 2 pages: entries 0 to 5 on the first and
            // 6 to 9 on the second.
            numPages = 1 + (allStatsNames.Count - 1) / maxRows;
            page = 0;
            this.Refresh();

        }

        protected override void UpdateInput() {
            if (!Active) {
                return;
            }

            if (Input.Repeat(Command.Left, playerIndex)) {
                // Adding numPages first keeps the modulo non-negative, so Left on page 0 wraps to
                // the last page.
                page = (page + numPages - 1) % numPages;
                this.Refresh();
            }
            else if (Input.Repeat(Command.Right, playerIndex)) {
                page = (page + 1) % numPages;
                this.Refresh();
            }
            else {
                base.UpdateInput();
            }
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch) {
	    // Starts at x 74, the same offset as the row text in DrawItemOnContents, so the header
	    // lines up with the names.
	    Rectangle descriptionNameRect = new Rectangle(74, 0, 400, headerHeight);
	    this.DrawText(spriteBatch, systemFont, "Name/Description", descriptionNameRect, systemColor,
			  systemBorderColor, 0.1f);
	    DrawHLine(spriteBatch, headerHeight - 3);
        }



        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
            int x = (i % columns) * columnWidth;
	    int y = (i / columns) * rowHeight;
	
	    // The name takes the first 24 pixels of the row and the description sits below it, both
	    // shifted 74 pixels in.
	    Rectangle nameRect = new Rectangle(x + 24 + 50, y, 110, 24);
	    Rectangle descriptionsRect = new Rectangle(x + 24 + 50, y + 24, 600, 20);    

	    // A separator is drawn 3 pixels above each row, matching the line under the header.
	    DrawHLine(spriteBatch, y - 3);
	    DrawText(spriteBatch, font, statsNames[i], nameRect,
			    textColor, textBorderColor, 0.1f);

	    DrawText(spriteBatch, font, statsDescriptions[i], descriptionsRect,
			    Color.LightGray, textBorderColor, 0.1f);
    	}

        protected override int ItemCount() {
            return statsNames.Count;
        }

        public override void Refresh() {
            statsNames.Clear();
	    statsDescriptions.Clear();
            for (int i = page * maxRows;
                 i < Math.Min((page + 1) * maxRows, allStatsNames.Count);
                 i++) {
                statsNames.Add(allStatsNames[i]);
                statsDescriptions.Add(allStatsDescriptions[i]);				
            }
            // The title shows the page counted from 1, so the second page reads STATS 2/2.
            title = "STATS " + (1 + page) + "/" + numPages;
            base.Refresh();
        }
    }
}
