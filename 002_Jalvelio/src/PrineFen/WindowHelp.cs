/*
 * Shows one full-window picture at a time from a list of help pages, with the window title reading
 * "HELP n/total". Left and right input move between pages and wrap at both ends, but only while
 * active is true. Each page change calls Refresh, which rewrites the title and then runs the base
 * refresh.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    internal class WindowHelp : Window
    {
        private List<Texture2D> helpPages;
        private int page;
        private int numPages;
        public bool active;

        public WindowHelp(Game game, int x, int y, int width, int height, List<Texture2D> helpPages)
            : base(game, x, y, width, height)
        {
            // The pages are copied into a private list, and numPages is fixed here. Later changes
            // to the caller's list have no effect, and an empty list makes page input divide by
            // zero.
            this.helpPages = new List<Texture2D>();
            this.helpPages.AddRange(helpPages);
            Z += 10000;
            numPages = helpPages.Count;
            page = 0;
            this.Refresh();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (this.active)
            {
                UpdateInput();
            }
        }

        protected void UpdateInput()
        {            
            if (Input.Repeat(Command.Left, playerIndex))
            {
                // Adding numPages before subtracting keeps the result non-negative, so with 3
                // pages, Left from page 0 goes to (0 + 3 - 1) % 3 = 2.
                page = (page + numPages - 1) % numPages;
                Refresh();
            }
            else if (Input.Repeat(Command.Right, playerIndex))
            {
                // Right from the last page wraps to page 0.
                page = (page + 1) % numPages;
                Refresh();
            }
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The current page is stretched to fill the whole contents texture.
            spriteBatch.Draw(helpPages[page], contents.Bounds, helpPages[page].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.000001f);
        }

        public override void Refresh()
        {
            // The page number is shown one-based, so page 0 of 3 reads "HELP 1/3".
            title = "HELP " + (1 + page) + "/" + numPages;
            base.Refresh();
        }
    }
}
