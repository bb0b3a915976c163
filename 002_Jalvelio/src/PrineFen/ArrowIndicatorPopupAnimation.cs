/*
 * Draws a bobbing arrow texture for a popup indicator. Update advances the inherited time, counts
 * down any suspension, sets Opacity.Value to 255 once the countdown is over and then lets Opacity
 * update. Draw renders the texture horizontally centred on x, but only while no suspension is
 * pending. Suspend hides the arrow by setting Opacity to 0 and holding it for the given
 * milliseconds.
 */
using System;
using ValsaRel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrineFen
{
    public class ArrowIndicatorPopupAnimation : PopupAnimation
    {

        public string textureName;
        public Transition Opacity = new Transition(0);
        public Texture2D texture;

        private float suspendTime;

        public ArrowIndicatorPopupAnimation(Game game, string textureName) : base(game, PopupAnimationType.Indicator, 0, "", null, null, 0)
        {
            this.textureName = textureName;
        }
        protected override void LoadContent()
        {
            base.LoadContent();
            texture = Game.Content.Load<Texture2D>("Resources/Pictures/" + textureName);
        }
        public void Suspend(float milliseconds)
        {
            suspendTime = milliseconds;
            Opacity.Set(0);
        }
        public void Update(GameTime gameTime)
        {
            float delta = gameTime.ElapsedGameTime.Milliseconds;
            time += delta;
            suspendTime = Math.Max(suspendTime - delta, 0);
            if (suspendTime == 0) Opacity.Value = 255;
            Opacity.Update(gameTime);
            // The offset swings between 45 and 195 around 120. At 0.005 radians per millisecond,
            // one full bob takes about 1257 ms.
            yMovementOffset = (int)(120 + 75 * Math.Sin(0.005 * time));
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            if (suspendTime == 0)
            {
                Color color = Color.White;
                color.A = (byte)Opacity.Value;

                Rectangle destRect = new Rectangle((int)(x - ox - 0.5 * texture.Width), y - oy, texture.Width, texture.Height);
                spriteBatch.Draw(texture, destRect, texture.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, z);
            }
        }
    }
}
