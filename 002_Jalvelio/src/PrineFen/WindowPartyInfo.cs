/*
 * Shows a fixed 144 by 192 summary panel for one party, with its icon, name, gold and character
 * count. The panel reads the party's fields again every time it draws, so changes to the party
 * appear without rebuilding the window.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen {
    public class WindowPartyInfo : Window {

        Party party;

        Texture2D rankIcon;

        public WindowPartyInfo(Game game, int x, int y, Party party )
            : base(game, x, y, 144, 192) {

            title = "INFO";
            this.party = party;
        }

        protected override void LoadContent() {
            base.LoadContent();
            // Loads a star texture through the game's content manager once the base content is
            // ready.
            rankIcon = Game.Content.Load<Texture2D>("Resources/Pictures/star");
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime) {
            // With no party, the contents area is left blank.
            if (party == null) return;

            Rectangle r1 = new Rectangle(12, 12, 68, 68);
            // The source rectangle covers the whole icon, so any icon size is scaled into the 68
            // by 68 box.
            Rectangle r2 = new Rectangle(0, 0, party.icon.Width,
                party.icon.Height);
            spriteBatch.Draw(party.icon, r1, r2, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);

            r1 = new Rectangle(12, 82, 120, 24);
            Utils.DrawTextBordered(spriteBatch, r1, party.name, font, textColor, textBorderColor, 0.1f);

            r1 = new Rectangle(12, 114, 24, 24);
            DrawText(spriteBatch, systemFont, "GP", r1, Color.Gold, textBorderColor);
            r1 = new Rectangle(60, 114, 72, 24);
            // Numbers are right-aligned in a 72-pixel box ending at x 132, which leaves a 12-pixel
            // margin inside the 144-pixel width.
            DrawText(spriteBatch, numbersFont, party.gold.ToString(), r1, textColor, textBorderColor, 0.1f, TextAlign.Right);

            r1 = new Rectangle(12, 138, 48, 24);
            DrawText(spriteBatch, systemFont, "Chars", r1, systemColor, systemBorderColor);
            r1 = new Rectangle(60, 138, 72, 24);
            DrawText(spriteBatch, numbersFont, party.characters.Count.ToString(), r1, textColor, textBorderColor, 0.1f, TextAlign.Right);
        }
    }
}
