/*
 * Shows every status state in the database as a paged list, six per page, each with icon, name and
 * description. The constructor collects all state ids once and computes the page count. Refresh
 * copies the current page's slice into statesIds, which ItemCount, DrawItemOnContents and State
 * all read. Left and Right cycle through pages with wraparound and refresh the list; any other
 * input goes to the base class.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using ValsaRel;

namespace PrineFen
{
    class WindowStatusAilmentsInfo : WindowSelectable
    {
        /// <summary>
        /// Returns null when nothing is selected; otherwise returns the data for the selected row
        /// on the current page.
        /// </summary>
        public StateData State
        {
            get
            {
                if (Index < 0) return null;
                return ((Jalvelio)Game).db.StateData(statesIds[Index]);
            }
        }

        const int maxRows = 6;
        private List<int> allStatesIds;

        private int page;
        private int numPages;
        private List<int> statesIds;

        public WindowStatusAilmentsInfo(Game game, int x, int y)
            : base(game, x, y, 816, 315, 816, 48, 1, maxRows, 27)
        {
            hideCursor = true;
            allStatesIds = new List<int>();
            statesIds = new List<int>();

            // Ids are gathered by database index, so the list order follows that index order.
            for (int i = 0; i < ((Jalvelio)Game).db.states.Count; ++i)
            {
                allStatesIds.Add(((Jalvelio)Game).db.StateData(i).id);
            }
            // Rounds up: 13 states give 1 + 12/6 = 3 pages. With 0 states, integer division gives
            // 1 + (-1)/6 = 1.
            numPages = 1 + (allStatesIds.Count - 1) / maxRows;
            page = 0;
            Refresh();
        }

        protected override void UpdateInput()
        {
            if (Active)
            {
                if (Input.Repeat(Command.Left, playerIndex))
                {
                    // Adding numPages before subtracting keeps the result non-negative: page 0 of
                    // 3 becomes (0+3-1)%3 = 2.
                    page = ((page + numPages - 1) % numPages);
                    Refresh();
                    // Returning here skips base input handling for this frame, after the page has
                    // changed.
                    return;
                }
                else if (Input.Repeat(Command.Right, playerIndex))
                {
                    page = ((page + 1) % numPages);
                    Refresh();
                    return;
                }
                base.UpdateInput();
            }
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            Rectangle dstName = new Rectangle(74, 0, 400, headerHeight);
            DrawText(spriteBatch, systemFont, "Name/Description", dstName, systemColor, systemBorderColor, 0.10f);
            DrawHLine(spriteBatch, headerHeight - 3);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            StateData state = ((Jalvelio)Game).db.StateData(statesIds[i]);
            int x = (i % columns) * columnWidth;
            int y = (i / columns) * rowHeight;
            Rectangle dstIcon = new Rectangle(x + 24, y + 2, 42, 42);
            Rectangle dstItemName = new Rectangle(x + 74, y, 110, 24);
            Rectangle dstDescriptionName = new Rectangle(x + 74, y + 24, 600, 20);

            // Each row gets a separator line just above it.
            DrawHLine(spriteBatch, y - 3);

            Rectangle iconRect = new Rectangle(0, 0, state.icon.Width, state.icon.Height);
            spriteBatch.Draw(state.icon, dstIcon, iconRect, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, state.name, dstItemName, textColor, textBorderColor, 0.10f);
            DrawText(spriteBatch, font, state.description, dstDescriptionName, Color.LightGray, textBorderColor, 0.10f);
        }

        protected override int ItemCount()
        {
            return statesIds.Count;
        }

        public override void Refresh()
        {
            statesIds.Clear();
            // Takes at most six ids; with 13 states, page 2 holds only index 12.
            for (int i = page * maxRows; i < Math.Min((page + 1) * maxRows, allStatesIds.Count); ++i)
            {
                statesIds.Add(allStatesIds[i]);
            }
            // The page number is shown 1-based.
            title = "STATUS AILMENTS " + (1 + page) + "/" + numPages;
            base.Refresh();
        }
    }
}
