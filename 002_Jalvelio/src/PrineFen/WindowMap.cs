/*
 * Window that draws one map texture stretched over its whole contents area. Assigning Map stores
 * the texture and calls Refresh. The constructor also goes through this property, so Refresh runs
 * there too.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowMap : Window
    {

        Texture2D map;
        public Texture2D Map
        {
            set
            {
                map = value;
                Refresh();
            }
        }

        public WindowMap(Game game, int x, int y, int width, int height, Texture2D map)
            : base(game, x, y, width, height)
        {
            Map = map;
            title = "MAP";
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            spriteBatch.Draw(map, contents.Bounds, Color.White);
        }

    }
}
