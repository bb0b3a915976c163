/*
 * Gives a stance marker its own placement and drawing: the `new` members hide the base ones, so a
 * call through an Animation reference still runs Animation's versions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    public class DefensiveStanceIndicator : Animation
    {
        //constructors
        public DefensiveStanceIndicator(Game game, AnimationData data) : base(game, data)
        {

        }

        //initializing
        public new void UpdateScreenProperties(int x, int y, int Z, int orientation, float zoom)
        {
            // The offsets are recomputed from zoom on every call; with zoom 2, ox = 32 - 25 = 7
            // and oy = 75 + 50 = 125.
            this.x = x; this.y = y; this.Z = Z; ox = 32 + (int)(-50 / zoom); oy = 75 + (int)(100/zoom); this.orientation = orientation; this.zoom = zoom;
        }

        //drawing
        public new void Draw(SpriteBatch spriteBatch)
        {
            int orient = orientation % orientations;

            // Frames per row come from frames / rows with integer division; for 8 frames in 2
            // rows, frame 5 sits in column 1 of row 1.
            Rectangle srcRect = new Rectangle((frame % (frames / rows)) * Width, (rows * orient + frame / (frames / rows)) * Height, Width, Height), //rectangle of image in the texture
                      rect = new Rectangle(x - ox, y - oy, Width, Height);                                          //rectangle on the screen

            // The rectangle is neither scaled by zoom nor shrunk before becoming bounds.
            bounds = rect;

            Color opacity = Color.White;
            opacity.A = (byte)Opacity.Value;

            spriteBatch.Draw(texture, rect, srcRect, opacity, angle, origin, SpriteEffects.None, z);
        }
    }
}
