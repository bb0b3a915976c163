/*
 * Shows one line of stage dialogue in a 552 by 100 window, with the speaker's name as title and
 * the speaker's face beside the text. Update counts a half-second timeout down and refreshes once
 * when it reaches zero. From then on an A-button icon is drawn until something outside sets
 * acknowledged, after which the face and text draw in the disabled color and the icon disappears.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowStageMessage : Window
    {
        private const int FACE_SIZE = 96;

        public Character speaker;
        private string text;
        /// <summary>
        /// Only the value 2 moves the face to the right and the A icon to the left; every other
        /// value uses the opposite sides.
        /// </summary>
        private int index;  // 0: narrator, 1: player, 2: enemy

        public float timeout = 500;  // time (ms.) before the message can be acknowledged
        public bool acknowledged;

        private Texture2D aButtonIcon;

        public WindowStageMessage(Game game, int x, int y, Character speaker, string text, int index)
            : base(game, x, y, 552, 100)
        {
            this.speaker = speaker;
            this.text = text;
            this.index = index;
            if (speaker != null) title = speaker.name;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            aButtonIcon = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-A-icon");
        }

        public override void Update(GameTime gameTime)
        {
            if (timeout > 0)
            {
                // Clamping at 0 makes the exact == 0 tests here and in DrawOnContents reliable.
                timeout = Math.Max(timeout - (float)gameTime.ElapsedGameTime.TotalMilliseconds, 0);
                // Refresh runs only on the Update that brings the timeout to zero.
                if (timeout == 0) Refresh();
            }
            base.Update(gameTime);
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The bottom 24 pixels are kept free for the A icon.
            Rectangle textRect = new Rectangle(4, 0, innerWidth - 8, innerHeight - 24);
            if (speaker != null)
            {
                // The player's face on the left, the enemy's on the right
                Rectangle faceRect = new Rectangle(index == 2 ? innerWidth - FACE_SIZE : 0, 2, FACE_SIZE, FACE_SIZE);
                spriteBatch.Draw(speaker.Face, faceRect, speaker.Face.Bounds, acknowledged ? disabledColor : Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
                // The face takes 96 plus 8 pixels of width, and the text shifts right past it
                // unless the face is on the right.
                textRect.Width -= FACE_SIZE + 8;
                if (index != 2) textRect.X += FACE_SIZE + 8;
            }
            DrawText(spriteBatch, font, Utils.WrapText(font, text, textRect.Width), textRect, acknowledged ? disabledColor : textColor, textBorderColor, 0.1f);
            if (timeout == 0 && !acknowledged)
            {
                // The icon sits in the bottom corner on the side away from the face's usual side.
                Rectangle aRect = new Rectangle(index == 2 ? 0 : innerWidth - 24, innerHeight - 24, 24, 24);
                spriteBatch.Draw(aButtonIcon, aRect, aButtonIcon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            }
        }
    }
}
