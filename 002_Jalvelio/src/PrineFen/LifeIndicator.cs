/*
 * Draws a small health gauge for one character: a colored bar whose height follows the character's
 * HP, an alliance symbol above it and, depending on a map option, the character's name. The owner
 * calls UpdateScreenProperties to pass the screen position, depth and zoom, Update to advance the
 * two opacity transitions, and Draw with a SpriteBatch that has already begun. The colors and the
 * symbol texture are chosen by the alliance id of the character's party.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    public class LifeIndicator : DrawableGameComponent
    {

        Character character;

        public Transition Opacity = new Transition(255);
        int x, y, ox, oy;
        float z, zoom;

        protected Transition overlayOpacity;
        public float Z
        {
            // z holds the layer depth scaled down by one million. For example, setting Z to 250000
            // stores z = 0.25, and reading it gives back 250000, cut to a whole number.
            get { return (int)(z * 1000000); }
            set { z = value / 1000000.0f; }
        }

        public Rectangle Bounds
        {
            get
            {
                return new Rectangle();
            }
        }
        
        Texture2D pixel;
        Texture2D symbol;
        SpriteFont font;

        public LifeIndicator(Game game, Character character) : base(game)
        {
            this.character = character;
            overlayOpacity = new Transition(0);
        }

        protected override void LoadContent()
        {
            pixel = Game.Content.Load<Texture2D>("Resources/Pictures/pixel");
            symbol = Game.Content.Load<Texture2D>("Resources/Pictures/Lifebar/symbol-" + (character.party.alliance.id + 1) + "-lifebar");
            font = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFont");
        }

        public void Overlay()
        {
            // Overlay sets the value directly to 192, while HideOverlay goes through Set. Draw
            // passes this value to MixOverlay for every part of the gauge.
            overlayOpacity.Value = 192;
        }
        public void HideOverlay()
        {
            overlayOpacity.Set(0);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Opacity.Update(gameTime);
            overlayOpacity.Update(gameTime);
        }

        public void UpdateScreenProperties(int x, int y, int Z, float zoom, int oy)
        {
            this.x = x;
            this.y = y;
            // ox is negative, so x - ox moves the gauge right. At zoom 1 the bar starts 25 pixels
            // right of x and 25 pixels above y; at zoom 2 both offsets become 12.
            ox = (int)(-25 / zoom);
            this.oy = (int)(25 / zoom);
            this.Z = Z;
            this.zoom = zoom;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            int h = 30;
            int w = 7;
            Rectangle rect = new Rectangle(x - ox, y - oy, w, h);
            Color fillColor = Color.DarkGray;
            Color color = Utils.MixOverlay(fillColor, (byte)overlayOpacity.Value);
            rect = new Rectangle(x - ox + 1, y - oy + 1, w - 2, h - 2);
            // The alliance id indexes the four-entry color table, so it must be between 0 and 3.
            fillColor = Utils.MixOverlay(Alliance.allianceColors[character.party.alliance.id], 192);
            color = Utils.MixOverlay(fillColor, (byte)overlayOpacity.Value);
            spriteBatch.Draw(pixel, rect, pixel.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, z+3.0e-6f);
            // The fill height scales with the HP ratio. With h = 30 the inner height is 26, so 50
            // of 100 HP gives 13 pixels. Each layer gets its own small depth offset from z.
            rect = new Rectangle(x - ox + 2, y - oy + 2, w - 4, (int)((h - 4) * character.HP / (float)character.MaxHP));
            fillColor = Alliance.allianceColors[character.party.alliance.id];
            color = Utils.MixOverlay(fillColor, (byte)overlayOpacity.Value);
            spriteBatch.Draw(pixel, rect, pixel.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, z + 4.0e-6f);

            // The symbol is 24x32 and sits 9 pixels left of the bar. Its bottom edge meets the
            // bar's top at y - oy.
            rect = new Rectangle(x - ox - 9, y - oy - 32, 24, 32);
            fillColor = Color.White;
            color = Utils.MixOverlay(fillColor, (byte)overlayOpacity.Value);
            spriteBatch.Draw(symbol, rect, symbol.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, z);

            // The Names map option controls the label. A value of 0 hides it, and each step above
            // 0 makes the text rectangle 3 pixels taller, so 2 gives a height of 18.
            int nameOption = character.map.options.options[(int)MapOptions.MapOptionsEnum.Names].value;
            if (nameOption > 0)
            {
                rect = new Rectangle(x - ox - 50, y - oy - 42, 150, 12 + 3 * nameOption);
                fillColor = Color.White;
                Color borderColor = Color.Black;
                Color textColor = Utils.MixOverlay(fillColor, (byte)overlayOpacity.Value);
                Color textBorderColor = Utils.MixOverlay(borderColor, (byte)overlayOpacity.Value);
                Utils.DrawTextBordered(spriteBatch, rect, character.name, font, textColor, textBorderColor, z + 6.0e-6f, TextAlign.Center);
            }
            
            
        }



    }
}
