/*
 * Shows the battle turn order as a column of bars, one for each character that is alive and has
 * not surrendered. Each bar shows a background, the character's name and a flag chosen by the
 * party's alliance id. Every Update rebuilds the alive list from the shared characters list and
 * sets each character's target y to bar height times its index. If any target changed, it restarts
 * a 0.75-second slide from the current positions. Positions are kept in three dictionaries keyed
 * by the characters passed to the constructor.
 */
using System;
using PrineFen;
using ValsaRel;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    class WindowTurns : Window
    {
        List<Character> characters;

        List<Character> aliveCharacters;

        List<Texture2D> TurnBackgrounds;
        List<Texture2D> AllianceFlags;

        /// <summary>
        /// Current y, target y and slide-start y for each character, in pixels inside the window
        /// contents.
        /// </summary>
        Dictionary<Character, int> TurnPositions;
        Dictionary<Character, int> TurnTargetPositions;
        Dictionary<Character, int> TurnStartPositions;

        /// <summary>
        /// Runs from 0 at the start of a slide to 1 when the slide is done. It starts at 0 by
        /// default, so the first Updates run a slide.
        /// </summary>
        float animationProgress;
        TimeSpan animationTime = TimeSpan.FromSeconds(0.75);

        public WindowTurns(Game game, int x, int y, List<Character> characters) : base(game, x, y, 160, 600)
        {
            this.characters = characters;
            aliveCharacters = new List<Character>();
            foreach (Character c in characters)
            {
                if (c.IsAlive && !c.Surrendered)
                {
                    aliveCharacters.Add(c);
                }
            }
            TurnBackgrounds = new List<Texture2D>();
            AllianceFlags = new List<Texture2D>();
            TurnPositions = new Dictionary<Character, int>();
            TurnTargetPositions = new Dictionary<Character,int>();
            TurnStartPositions = new Dictionary<Character, int>();
            foreach (Character c in characters)
            {
                TurnPositions.Add(c, 0);
                TurnTargetPositions.Add(c, 0);
                TurnStartPositions.Add(c, 0);
            }
            skinOpacity = 0;
            backOpacity = 0;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // There are four backgrounds and four flags, indexed by alliance id, so ids must fall
            // between 0 and 3.
            TurnBackgrounds.Add(Game.Content.Load<Texture2D>("Resources/HUD/Battle/TurnBar"));
            TurnBackgrounds.Add(Game.Content.Load<Texture2D>("Resources/HUD/Battle/TurnBar"));
            TurnBackgrounds.Add(Game.Content.Load<Texture2D>("Resources/HUD/Battle/TurnBar"));
            TurnBackgrounds.Add(Game.Content.Load<Texture2D>("Resources/HUD/Battle/TurnBar"));
            AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-1-smallest"));
            AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-2-smallest"));
            AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-3-smallest"));
            AllianceFlags.Add(Game.Content.Load<Texture2D>("Resources/Pictures/symbol-4-smallest"));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            UpdateTurnOrder();
            UpdateTurnsMovement(gameTime);
        }

        void UpdateTurnOrder()
        {
            bool refresh = false;
            aliveCharacters.Clear();
            foreach (Character c in characters)
                if (c.IsAlive && !c.Surrendered)
                    aliveCharacters.Add(c);
            foreach (Character c in aliveCharacters)
            {
                // Target y is bar height times position; with 40-pixel bars, the third alive
                // character targets 80. A death or surrender moves everyone below it up one slot
                // and changes their targets.
                if (TurnTargetPositions[c] != TurnBackgrounds[0].Height * aliveCharacters.IndexOf(c))
                {
                    TurnTargetPositions[c] = TurnBackgrounds[0].Height * aliveCharacters.IndexOf(c);
                    refresh = true;
                }
            }
            // Animate records the current positions before resetting progress, so a slide
            // interrupted midway continues from where the bars are.
            if (refresh) Animate();
        }

        void UpdateTurnsMovement(GameTime gameTime)
        {
            // A progress of 1 means the bars have settled, and the method returns without calling
            // Refresh.
            if (animationProgress == 1.0f) return;
            Refresh();
            float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // With 16 ms frames and a 750 ms slide, progress grows by about 0.0213 per frame and
            // reaches 1 after 47 frames.
            animationProgress = Math.Min(animationProgress + delta / (float)animationTime.TotalMilliseconds, 1.0f);
            if (animationProgress == 1.0f)
            {
                foreach (Character c in aliveCharacters)
                    TurnPositions[c] = TurnTargetPositions[c];
            }
            foreach (Character c in aliveCharacters)
            {
                // Moves linearly, since the exponent is 1. Halfway through, a bar moving from 0 to
                // 80 sits at 40.
                TurnPositions[c] = TurnStartPositions[c] + (int)((TurnTargetPositions[c] - TurnStartPositions[c]) * Math.Pow(animationProgress, 1));
            }
        }

        protected override void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime)
        {
            foreach (Character c in aliveCharacters)
            {
                // Each bar gets a slightly different depth by its position, and its name and flag
                // sit just above their own bar.
                float z = 0.1f - 0.0001f * aliveCharacters.IndexOf(c);
                Rectangle rect2 = new Rectangle(0, TurnPositions[c], TurnBackgrounds[0].Width, TurnBackgrounds[0].Height);
                spriteBatch.Draw(TurnBackgrounds[c.party.alliance.id], rect2, TurnBackgrounds[c.party.alliance.id].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                // The name area starts one bar-height in from the left, leaving a square for the
                // flag, with 3 px of padding above and below.
                rect2 = new Rectangle(TurnBackgrounds[0].Height, TurnPositions[c] + 3, 100, TurnBackgrounds[0].Height - 6);
                Utils.DrawTextBordered(spriteBatch, rect2, c.name, font, textColor, textBorderColor, z + 0.000001f);
                // The flag is a square of bar height minus 4, inset 2 px from the bar's corner.
                rect2 = new Rectangle(2, TurnPositions[c] + 2, TurnBackgrounds[0].Height - 4, TurnBackgrounds[0].Height - 4);
                spriteBatch.Draw(AllianceFlags[c.party.alliance.id], rect2, AllianceFlags[c.party.alliance.id].Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            }
        }

        /// <summary>
        /// Starts a new slide from the current positions of the alive characters only.
        /// </summary>
        void Animate()
        {
            foreach (Character c in aliveCharacters)
            {
                TurnStartPositions[c] = TurnPositions[c];
            }
            animationProgress = 0f;
        }

    }
}
