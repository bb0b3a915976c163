/*
 * Provides the shared base for game scenes: it owns lists of child components and windows, fades
 * the whole screen through a black layer, can dim it with an overlay, plays random background
 * music, and draws a top title band and a bottom button-help bar. A scene moves through SceneState
 * values. Show starts FadeIn, and ExternalUpdate advances the opacity transitions each frame. It
 * promotes FadeIn to Active, FadeOut to Hidden and FadeOutAndRemove to Remove once the black
 * opacity hits its end value. Update runs ExternalUpdate before children, and Draw layers
 * children, background, windows, black, overlay, band and help by depth. The music type is static,
 * so all scenes share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

namespace PrineFen
{
    public class SceneBase : DrawableGameComponent
    {
        // Defines
        protected const int DefaultOverlayZ = 15000;
        /// <summary>
        /// Overlay divides these by 1,000,000, so DefaultOverlayZ becomes layer depth 0.015 and
        /// OverOverlayZ becomes 0.016.
        /// </summary>
        protected const int OverOverlayZ = 16000;
        // Scene
        protected string name;
        /// <summary>
        /// Drives the fade lifecycle; while it is Initialize, ExternalUpdate returns at once and
        /// the transitions do not advance.
        /// </summary>
        public SceneState state;
        // Components
        private readonly List<GameComponent> components;
        /// <summary>
        /// Windows are updated and drawn every frame with no enabled or visible check, unlike
        /// components.
        /// </summary>
        private readonly List<Window> windows;
        // Graphics
        public string backgroundName;
        private Texture2D background;
        private Texture2D logo;
        private Texture2D black;
        private Texture2D overlay;
        private Texture2D pixel;
        private float overlayZ;
        private float blackZ;
         /// <summary>
         /// Draw rewrites only the alpha channel of these tints; the RGB stays zero from
         /// Transparent, so both full-screen textures render as black at that alpha.
         /// </summary>
         private Color blackTint = Color.Transparent;
        private Color overlayTint = Color.Transparent;
        // Transitions
        protected Transition blackOpacity;
        /// <summary>
        /// blackOpacity starts at 255, the fully black end value; the fade checks compare its Value
        /// exactly against 255 and 0.
        /// </summary>
        protected Transition overlayOpacity;
        // Textures
        protected Texture2D a, b, x, y, xPlusDir, right, left, right2, left2, lb, rb, lt, rt, lbrb, ltrt, dLeftRight, dUpDown, rStick, start;
        // Fonts
        protected SpriteFont systemFont;
        protected SpriteFont titleFont;
        protected SpriteFont numbersFont;
        // Media players
         protected static MusicType musicType;
        /// <summary>
        /// Milliseconds left before Update may start another song; it is counted down by frame time
        /// and clamped at zero.
        /// </summary>
        private double mpCount;
        // Help
        private CommandHelp[] commandHelpList = new CommandHelp[10];
        // Canvas
        protected SpriteBatch spriteBatch;

        // Components
        public List<GameComponent> Components
        {
            get { return components; }
        }
        public List<Window> Windows
        {
            get { return windows; }
        }

        // Constructor
        public SceneBase(Game game) : base(game)
        {
            components = new List<GameComponent>();
            windows = new List<Window>();
            // Visible, enabled
            base.Visible = false;
            base.Enabled = false;
            // Graphics
            backgroundName = "bg";
            // Scene
            name = "";
            // Help
            commandHelpList = new CommandHelp[10];
            // Other
            overlayZ = 0.99f;
            blackZ = 0.99f;
            overlayOpacity = new Transition(0f);
            blackOpacity = new Transition(255f);
            // Select music
            musicType = MusicType.Menu;
            // Media player
            MediaPlayer.IsRepeating = false;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // Background
            background = Game.Content.Load<Texture2D>("Resources/Backgrounds/" + backgroundName);
            overlay = Game.Content.Load<Texture2D>("Resources/Backgrounds/Title");
            black = Game.Content.Load<Texture2D>("Resources/Backgrounds/Title");
            logo = Game.Content.Load<Texture2D>("Resources/Pictures/logonewc");
            // Icons
            a = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-A-icon");
            b = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-B-icon");
            x = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-X-icon");
            y = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-Y-icon");
            xPlusDir = Game.Content.Load<Texture2D>("Resources/Pictures/Letter-X-plus-dir-icon");
            left = Game.Content.Load<Texture2D>("Resources/Pictures/Actions-arrow-left-icon");
            right = Game.Content.Load<Texture2D>("Resources/Pictures/Actions-arrow-right-icon");
            left2 = Game.Content.Load<Texture2D>("Resources/Pictures/Actions-arrow-left-double-icon");
            right2 = Game.Content.Load<Texture2D>("Resources/Pictures/Actions-arrow-right-double-icon");
            lb = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
            rb = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");
            lt = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Trigger_left");
            rt = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Trigger_right");
            lbrb = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left-right");
            ltrt = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Trigger_left-right");
            dLeftRight = Game.Content.Load<Texture2D>("Resources/Pictures/DLeftRight");
            dUpDown = Game.Content.Load<Texture2D>("Resources/Pictures/DUpDown");
            rStick = Game.Content.Load<Texture2D>("Resources/Pictures/RightStick");
            start = Game.Content.Load<Texture2D>("Resources/Pictures/Start_button_Xbox");
            // Fonts
            systemFont = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFont");
            numbersFont = Game.Content.Load<SpriteFont>("Resources/Fonts/MinimImageFont");
            titleFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesLargeImageFont");
            // Other
            pixel = Game.Content.Load<Texture2D>("Resources/Pictures/pixel");
        }
        /// <summary>
        /// DrawableGameComponent's base.Initialize runs LoadContent, so the icon a is loaded before
        /// ResetHelp builds the default help list from it. The shared SpriteBatch must already be
        /// registered as a game service, and Draw never calls Begin or End, so the caller brackets
        /// the scene's drawing.
        /// </summary>
        public override void Initialize()
        {
            // Initialize
            base.Initialize();
            // Sprite batch
            spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));
            // Help
            ResetHelp();
        }
        public virtual void Show()
        {
            base.Visible = true;
            state = SceneState.FadeIn;
            blackOpacity.Value = 0f;
        }
        /// <summary>
        /// FadeOut disables the scene at once. ExternalUpdate marks it Hidden once the black
        /// opacity reads 255. FadeOutAndRemove ends in Remove instead.
        /// </summary>
        public virtual void FadeOut()
        {
            base.Enabled = false;
            state = SceneState.FadeOut;
            blackOpacity.Value = 255f;
        }
        public virtual void FadeOutAndRemove()
        {
            base.Enabled = false;
            state = SceneState.FadeOutAndRemove;
            blackOpacity.Value = 255f;
        }

        public bool IsFadeOutComplete()
        {
            // Exact float comparison, so a fade counts as complete only when the transition lands
            // exactly on 255 or 0.
            return blackOpacity.Value == 255f;
        }
        public bool IsFadeInComplete()
        {
            return blackOpacity.Value == 0f;
        }
        protected void Overlay(int Z)
        {
            // Dims at half alpha (128 of 255) and sets the overlay depth to Z / 1,000,000, e.g.
            // Overlay(OverOverlayZ) gives 0.016.
            overlayOpacity.Value = 128;
            overlayZ = (float)Z / 1000000;
        }
        protected void HideOverlay()
        {
            overlayOpacity.Set(0);
        }
        public override void Update(GameTime gameTime)
        {
            // Scene
            ExternalUpdate(gameTime);
            // Components
            for (int i = 0; i < components.Count; i++)
            {
                // Components are updated by index and only when Enabled.
                if (components[i].Enabled) { components[i].Update(gameTime); }
            }
            // Windows
            foreach (Window w in windows) { w.Update(gameTime); }
            // MP
            {
                // A new song may start only once a savegame is loaded, the player is Stopped and
                // the countdown is zero. After each Play the countdown is set to 5000 ms, so no
                // other song is picked for five seconds even if the player still reports Stopped.
                float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                mpCount = Math.Max(0, mpCount - elapsed);
                // Battle
                if (((Jalvelio)Game).savegameLoaded && MediaPlayer.State == MediaState.Stopped && mpCount == 0)
                {
                    if (musicType == MusicType.Battle)
                    {
                        // A fresh Random seeded from the current millisecond picks an index in [0,
                        // Count); an empty song list would make the indexing throw.
                        Random r = new Random(DateTime.Now.Millisecond);
                        int i = r.Next(((Jalvelio)Game).db.battleSongs.Count);
                        MediaPlayer.Play(((Jalvelio)Game).db.battleSongs[i]);
                        mpCount = 5000;
                    }
                    // Menu
                    else if (musicType == MusicType.Menu)
                    {
                        Random r = new Random(DateTime.Now.Millisecond);
                        int i = r.Next(((Jalvelio)Game).db.menuSongs.Count);
                        MediaPlayer.Play(((Jalvelio)Game).db.menuSongs[i]);
                        mpCount = 5000;
                    }
                }
                // Original call
                base.Update(gameTime);
            }
        }
        public void ExternalUpdate(GameTime gameTime)
        {
            if (state == SceneState.Initialize) { return; }
            // Transitions
            blackOpacity.Update(gameTime);
            overlayOpacity.Update(gameTime);
            // FadeIn
            if (state == SceneState.FadeIn && IsFadeInComplete())
            {
                state = SceneState.Active;
                Enabled = true;
            }
            // FadeOut
            if (state == SceneState.FadeOut && IsFadeOutComplete())
            {
                state = SceneState.Hidden;
            }
            // FadeOut & Remove
            if (state == SceneState.FadeOutAndRemove && IsFadeOutComplete())
            {
                state = SceneState.Remove;
            }
        }
        public override void Draw(GameTime gameTime)
        {
            // Original call
            base.Draw(gameTime);
            // Components
            for (int i = 0; i < components.Count; i++)
            {
                // Only DrawableGameComponent children that are Visible are drawn; plain
                // GameComponents are skipped.
                if (components[i] is DrawableGameComponent && ((DrawableGameComponent)components[i]).Visible)
                {
                    ((DrawableGameComponent)components[i]).Draw(gameTime);
                }
            }
            // Background
            spriteBatch.Draw(background, new Rectangle(0, 0, 1280, 720), background.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0f);
            // Windows
            foreach (Window w in windows)
            {
                w.Draw(spriteBatch);
            }
            // The opacity is truncated to a byte, so 127.6 becomes alpha 127.
            blackTint.A = (byte)blackOpacity.Value;
            spriteBatch.Draw(black, new Rectangle(0, 0, 1280, 720), black.Bounds, blackTint, 0, Vector2.Zero, SpriteEffects.None, blackZ);
            // Overlay
            overlayTint.A = (byte)overlayOpacity.Value;
            spriteBatch.Draw(overlay, new Rectangle(0, 0, 1280, 720), overlay.Bounds, overlayTint, 0, Vector2.Zero, SpriteEffects.None, overlayZ);
            // Top band
            DrawTopBand(spriteBatch);
            // Help
            DrawHelp(spriteBatch);
        }
        private void DrawTopBand(SpriteBatch spriteBatch)
        {
            // Band & name
            if (GetType() != typeof(SceneBattle) && GetType() != typeof(SceneTitle) && GetType() != typeof(SceneMapEditor))
            {
                spriteBatch.Draw(pixel, new Rectangle(0, 4, 1280, 80), pixel.Bounds, new Color(0, 0, 0, 128), 0, Vector2.Zero, SpriteEffects.None, 0.9f);
                Utils.DrawTextBordered(spriteBatch, new Rectangle(64, 34, 480, 28), name, titleFont, Color.FromNonPremultiplied(235, 200, 125, 255), Color.FromNonPremultiplied(135, 70, 40, 255), 0.95f);
                spriteBatch.Draw(logo, new Rectangle(1280 - 280, 8, 254, 72), logo.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 1f);
            }
            // Map editor logo
            if (GetType() == typeof(SceneMapEditor))
            {
                spriteBatch.Draw(logo, new Rectangle(1280 - 280, 8, 254, 72), logo.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 1f);
            }
        }
        private void DrawHelp(SpriteBatch spriteBatch)
        {
            // Band
            spriteBatch.Draw(pixel, new Rectangle(0, 652, 1280, 32), pixel.Bounds, new Color(0, 0, 0, 128), 0, Vector2.Zero, SpriteEffects.None, 0.9f);
            // Items
            // Draw help elements
            for (int i = 0; i < commandHelpList.Length; i++)
            {
                // Draw item
                if (commandHelpList[i].Text != null)
                {
                    // Adjust image width
                    float aspectRatio = MathHelper.Min((float)commandHelpList[i].Image.Bounds.Width / commandHelpList[i].Image.Bounds.Height, 3f);
                    // Ten slots form two rows of five, 231 px apart across and 18 px down; slot 7
                    // starts at x 64 + 231*2 = 526, y 656 + 18 = 674, with its text 52 px further
                    // right.
                    spriteBatch.Draw(commandHelpList[i].Image, new Rectangle(64 + 231 * (i % 5), 656 + 18 * (i / 5), (int)(24 * aspectRatio), 24), commandHelpList[i].Image.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.95f);
                    Utils.DrawTextBordered(spriteBatch, new Rectangle(116 + 231 * (i % 5), 656 + 18 * (i / 5), 176, 24), commandHelpList[i].Text, systemFont, Color.White, Color.Black, 0.95f);
                }
            }
        }
        /// <summary>
        /// Replaces the whole array, then fills slots 0 and 1 with the Select and Back prompts.
        /// </summary>
        protected void ResetHelp()
        {
            // Reset
            commandHelpList = new CommandHelp[10];
            // Basic
            commandHelpList[0] = new CommandHelp(a, "Select");
            commandHelpList[1] = new CommandHelp(b, "Back");
        }
        protected void ClearHelp()
        {
            // Reset
            commandHelpList = new CommandHelp[10];
        }
        protected void CommandHelpListAdd(CommandHelp item)
        {
            // Find empty item
            int i = 0;
            // Takes the first slot whose Text is null; with all ten slots filled the scan runs
            // past the end and throws IndexOutOfRangeException.
            while (commandHelpList[i].Text != null) { i++; }
            // Add
            commandHelpList[i] = item;
        }

        // Helpers
        public virtual void Exit()
        {
            ((Jalvelio)Game).CloseScene(this);
        }
        public virtual void BattleEnd(bool success)
        {
            // Handle marketplace request
            if (Guide.IsTrialMode) { ((Jalvelio)Game).RequestMarketPlace(); }
        }
        public virtual void Refresh()
        {
            foreach (Window w in windows) { w.Refresh(); }
        }
        public virtual void Recruit(Character recruit) { }
        // Media player
        protected void MediaPlayerStop()
        {
            // Holds off the automatic song pick in Update for one second after stopping.
            mpCount = 1000;
            MediaPlayer.Stop();
        }
        // Dispose
        public virtual void Dispose() { base.Dispose(); foreach (Window w in windows) { w.Dispose(); } }
    }
}
