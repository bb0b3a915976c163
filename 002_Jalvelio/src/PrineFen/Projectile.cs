/*
 * Moves an animated sprite in a straight line from origin to destination in map coordinates, over
 * a time derived from distance and speed. For arrows it also adds a parabolic height and a tilt
 * that follows the arc. Each frame the owner calls Update to advance progress and the animation,
 * then UpdateScreenProperties to project the position onto the screen through Iso. Draw renders
 * with the SpriteBatch taken from the game services in Initialize.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    public class Projectile : DrawableGameComponent
    {
        Animation animation;

        Vector3 origin;
        Vector3 destination;
        bool isArrow;

        float duration;
        float heightOffset;
        Vector3 position;
        Vector3 movement;
        float movementProgress;
        public bool Arrived
        {
            // The exact comparison works because Update clamps progress to 1 with Math.Min.
            get { return movementProgress == 1; }
        }

        SpriteBatch spriteBatch;

        ValsaRel.Direction direction;

        public Projectile(Game game, Animation animation, Vector3 origin, Vector3 destination, bool isArrow, float speed) : base(game)
        {
            this.animation = animation;
            this.origin = origin;
            this.destination = destination;
            this.isArrow = isArrow;
            heightOffset = 0;
            position = origin;
            movement = destination - origin;
            // The Z difference is halved before both the duration and the per-frame position use
            // movement.
            movement.Z = movement.Z / 2;            
            // Duration is in milliseconds: a movement of length 10 at speed 5 takes 10 / 5 * 1000
            // = 2000 ms.
            duration = movement.Length() / speed * 1000;
            movementProgress = 0;

            direction = Iso.GetDirection(new Point((int)origin.X, (int)origin.Y), new Point((int)destination.X, (int)destination.Y));

            animation.origin = new Vector2(16, 16);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Draw depends on this SpriteBatch, so Initialize must run before the first Draw.
            spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));
        }

        public override void Update(GameTime gameTime)
        {
            float elapsedMS = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            movementProgress = Math.Min(1, movementProgress + elapsedMS / duration);
            position = origin + movementProgress * movement;
            
            if (isArrow)
                heightOffset = 12 * movement.Length() * (movementProgress - (float)Math.Pow(movementProgress, 2));
            else
                heightOffset = 0;

            animation.Update(gameTime);
            base.Update(gameTime);
        }

        public void UpdateScreenProperties(int mapwidth, int mapheight, Point offset, int mapRotation, float zoom)
        {
            double x = position.X;
            double y = position.Y;
            double z = position.Z + heightOffset;
            
            animation.x = (int)(Iso.toScreenX(x, y, z, mapRotation, mapwidth, mapheight) / zoom) - offset.X;
            animation.y = (int)(Iso.toScreenY(x, y, z, mapRotation, mapwidth, mapheight) / zoom) - offset.Y;
            animation.Z = Iso.toScreenZ(x, y, mapRotation, mapwidth, mapheight);
            animation.zoom = zoom;

            if (isArrow)
            {
                // dx and dy are the screen-space difference between the projected origin and
                // destination, scaled by zoom.
                int dx = (int)(Iso.toScreenX(destination.X, destination.Y, destination.Z, mapRotation, mapwidth, 0) / zoom) - (int)(Iso.toScreenX(origin.X, origin.Y, origin.Z, mapRotation, mapwidth, 0) / zoom);
                int dy = (int)(Iso.toScreenY(destination.X, destination.Y, destination.Z, mapRotation, mapwidth, 0) / zoom) - (int)(Iso.toScreenY(origin.X, origin.Y, origin.Z, mapRotation, mapwidth, 0) / zoom);

                float d = movement.Length();
                float t = movementProgress;

                // The 96 * d * (1 - 2t) term tilts the arrow one way at launch, cancels at t = 0.5
                // so the arrow follows the straight line there, and tilts it the other way near
                // the end.
                animation.angle = -(float)Math.Atan2(-dy + 12*d*8 - 24*t*d*8 , dx);  // Add arc in the arrow's trajectory
            }
        }

        public override void Draw(GameTime gameTime)
        {
            animation.Draw(spriteBatch);
            base.Draw(gameTime);
        }

    }
}
