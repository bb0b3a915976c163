/*
 * Provides the shared frame and contents pipeline for on-screen panels. A subclass paints into an
 * off-screen render target through DrawOnContents, and the base class surrounds it with a tiled
 * border, a background, an optional title bar and scroll and page indicators. Each frame, Update
 * advances the fade and slide transitions and eases the contents scroll offset; it re-renders the
 * render target only after Refresh has flagged it. Draw then composes every layer with alpha (1 −
 * visibilityTransition.Value) times the matching opacity byte. The transition value is 0 when the
 * window is fully shown and 1 when it is hidden, and Draw skips everything at exactly 1.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Base class for all elements of the user interface.
    /// </summary>
    public abstract class Window : DrawableGameComponent
    {
        #region fields

        /// <summary>
        /// Width and height in pixels of each corner and link piece; the inner area is inset by
        /// this much on each side, which is why contents are drawn at position plus these values.
        /// </summary>
        public const int hBorderSize = 24;
        public const int vBorderSize = 24;
        protected static int TILE = 24;
        
        /// <summary>
        /// Twice the border size, a corner plus its link piece along one edge: width and height are
        /// the inner size plus 48 (24 per side), and tiled border segments start 48 pixels in from
        /// each end.
        /// </summary>
        protected const int tsize = 48;
                
        protected SpriteBatch spriteBatch;

        /// <summary>
        /// Top left position of the window on the screen.
        /// </summary>
        protected Point position;
        /// <summary>
        /// oldPosition and targetPosition are the endpoints that UpdatePosition interpolates
        /// between using movementTransition; the Position setter puts all three on one point, while
        /// TargetPosition moves only the endpoints.
        /// </summary>
        private Point oldPosition;
        private Point targetPosition;
        
        /// <summary>
        /// In visibilityTransition, Value 0 is fully shown and 1 is hidden, and every draw method
        /// turns it into alpha as (1 − Value) × opacity, e.g. Value 0.25 with opacity 255 gives
        /// alpha 191. In movementTransition, Value is the fraction of the way from oldPosition to
        /// targetPosition.
        /// </summary>
        protected Transition visibilityTransition = new Transition(1.0f);
        protected Transition movementTransition = new Transition(1.0f);

        // `true` if this panel repositions itself following `showPosition` and `hidePosition` when shown and hidden.
        public bool autoPositioning;

        // Position of this panel when it's shown and hidden. Used if autoPositioning is turned on.
        public Point showPosition;
        public Point hidePosition;
        
        // Z position of the panel. Primarily used to control the drawing order. Windows with lower Z are in front of windows with higher Z.
        protected float z;
                
        // Width and Height for the whole window
        protected int width;
        /// <summary>
        /// Like width, fixed in the constructor as the inner size plus tsize.
        /// </summary>
        protected int height;

        // Width and Height for the space inside the window we can draw into.
        protected int innerWidth;
        protected int innerHeight;
                
        /// <summary>
        /// font and systemFont load the same asset, so they draw identically.
        /// </summary>
        protected SpriteFont font;
        protected SpriteFont largeFont;
        protected SpriteFont numbersFont;
        protected SpriteFont systemFont;
        protected SpriteFont systemFontLarge;
        protected SpriteFont symbolsFont;
        /// <summary>
        /// Private, so subclasses get it only through DrawTitle.
        /// </summary>
        private SpriteFont titleFont;
        
        // String builder to prevent allocations
        protected StringBuilder sb;

        /// <summary>
        /// Source texture for the scroll arrows in DrawMoreIndicators; its asset name comes from
        /// windowskinName when content loads.
        /// </summary>
        protected Texture2D windowskin;

        //graphics for panel
        protected Texture2D skinCornerUpperLeft;
        protected Texture2D skinCornerUpperRight;
        protected Texture2D skinCornerLowerLeft;
        protected Texture2D skinCornerLowerRight;
        protected Texture2D skinLinkLeftH;
        protected Texture2D skinLinkUpperV;
        protected Texture2D skinLinkRightH;
        protected Texture2D skinLinkLowerV;
        protected Texture2D skinBackground;
        protected Texture2D skinBorderH;
        protected Texture2D skinBorderV;
        protected Texture2D skinTitle;
        /// <summary>
        /// These icon collections are filled only for the window subclasses tested in LoadContent;
        /// on any other window they stay null.
        /// </summary>
        protected Texture2D[] equipHealthIcons;
        protected Texture2D[] stateDefIcons;
        protected Texture2D[] allianceFlags;
        protected List<List<Texture2D>> equipDmgIcons;
        protected List<List<Texture2D>> stateDmgIcons;
        protected List<Texture2D> weaponCategoryIcons;
        
        protected Texture2D remote;
        protected Texture2D AI;
        protected Texture2D[] local;

        protected Texture2D skinBrownPanel;
        protected Texture2D skinBluePanel;
        protected Texture2D skinTransparentBrownPanel;
        protected Texture2D skinTransparentBluePanel;
        /// <summary>
        /// Alpha ceilings for the frame (skinOpacity), the background (backOpacity) and the scroll
        /// and page arrows (indicatorsOpacity); the fade multiplies each one, and the Opacity
        /// setter changes only the first two.
        /// </summary>
        public byte skinOpacity = 255;
        public byte backOpacity = 255;
        public byte indicatorsOpacity = 255;

        public Texture2D pageLeft;
        public Texture2D pageRight;

        /// <summary>
        /// Also fills the inner stripe of DrawHLine and tints the title text.
        /// </summary>
        protected readonly Color systemColor = new Color(240, 220, 200);
        protected readonly Color systemBorderColor = Color.Black;
        protected readonly Color selectedTextColor = Color.Coral;
        protected readonly Color selectedTextColor2 = new Color(192, 96, 60, 255);
        protected readonly Color disabledColor = new Color(128, 128, 128, 255);
        protected readonly Color disabledColor192 = new Color(128, 128, 128, 192);
        protected readonly Color disabledColor128 = new Color(96, 96, 96, 128);
        protected readonly Color disabledColor64 = new Color(64, 64, 64, 64);
        public static readonly Color textColor = Color.White;
        public static readonly Color textBorderColor = Color.Black;

        /// <summary>
        /// Chooses how DrawText outlines text: Bordered draws four offset copies in the border
        /// colour, Shadowed draws one.
        /// </summary>
        protected TextEffect textEffect = TextEffect.Bordered;


        /// <summary>
        /// Off-screen surface the subclass paints in DrawOnContents, created at exactly innerWidth
        /// × innerHeight and shown through an area of that size shifted by contentsOffset.
        /// </summary>
        protected RenderTarget2D contents;
        /// <summary>
        /// Current scroll offset into contents; UpdateContentsMovement eases it from
        /// oldContentsOffset towards newContentsOffset.
        /// </summary>
        protected Point contentsOffset;
        protected Point oldContentsOffset;
        protected Point newContentsOffset;
        /// <summary>
        /// Duration of one contents scroll, 0.125 s by default.
        /// </summary>
        public TimeSpan contentsMovementTime;
        /// <summary>
        /// Scroll progress in [0, 1]; it starts at 0, so the first scroll eases from the zero
        /// offsets.
        /// </summary>
        protected float contentsMovementProgress;
        protected byte contentsOpacity = 255;
        /// <summary>
        /// Starts true so the first Update renders the contents once; Refresh sets it again.
        /// </summary>
        protected bool refreshContentsFlag = true;

        /// <summary>
        /// Holds sin(ms / 120), in [-1, 1], repeating about every 754 ms; it drives the arrow
        /// frames and the page-indicator blinking.
        /// </summary>
        protected double oscillator;

        /// <summary>
        /// 1×1 source texture that DrawHLine stretches into lines.
        /// </summary>
        protected Texture2D pixel;

        /// <summary>
        /// Read in LoadContent, so a change only takes effect if made before content loads.
        /// </summary>
        public string windowskinName = "windowskin";
       
        /// <summary>
        /// An empty title makes DrawTitle draw nothing.
        /// </summary>
        public string title = "";

        public int playerIndex = -1;
        
        #endregion

        #region constructors

        /// <summary>
        /// Creates a new window.
        /// </summary>
        public Window(Game game, int x, int y, int inner_width, int inner_height)
            : base(game)
        {
            // tsize adds a 24-pixel frame on each side: an inner 200 × 100 gives a 248 × 148
            // window.
            width = inner_width + tsize;
            height = inner_height + tsize;
            innerWidth = inner_width;
            innerHeight = inner_height;

            // The Position setter also sets the old and target positions and stops any movement,
            // so the window starts still at (x, y), which also becomes both auto-positioning
            // endpoints.
            Position = new Point(x, y);
            showPosition = Position;
            hidePosition = Position;
            contentsMovementTime = TimeSpan.FromSeconds(0.125);

            // Needs Jalvelio.graphicsDeviceManager to have a live GraphicsDevice before any window
            // is constructed.
            contents = new RenderTarget2D(
                Jalvelio.graphicsDeviceManager.GraphicsDevice,
                innerWidth, innerHeight);

            spriteBatch = new SpriteBatch(Jalvelio.graphicsDeviceManager.GraphicsDevice);
            sb = new StringBuilder();
            // Through the Z setter, 10000 becomes z = 0.01.
            Z = 10000;
            // Visible = false sets the fade to hidden and Show then assigns Value 0.
            // autoPositioning is still false at this point, so neither call moves the window.
            Visible = false;
            Show();
        }
        
        #endregion

        #region generic load, update, draw

        /// <summary>
        /// DrawableGameComponent runs this when the component initializes, after the constructor,
        /// so fields such as windowskinName that are set in between are honoured; Game.Content
        /// returns assets it has already loaded from its cache.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            windowskin = Game.Content.Load<Texture2D>("Resources/HUD/Windows/" + windowskinName);
            pixel = Game.Content.Load<Texture2D>("Resources/Pictures/pixel");
            
            font = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFont");
            largeFont = Game.Content.Load<SpriteFont>("Resources/Fonts/MinimImageFontLarge");
            numbersFont = Game.Content.Load<SpriteFont>("Resources/Fonts/MinimImageFont");
            titleFont = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
            systemFont = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFont");
            systemFontLarge = Game.Content.Load<SpriteFont>("Resources/Fonts/SystemFontLarge");
            symbolsFont = Game.Content.Load<SpriteFont>("Resources/Fonts/SymbolsFont");

            skinCornerUpperLeft = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_upper_left");
            skinCornerUpperRight = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_upper_right");
            skinCornerLowerLeft = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_lower_left");
            skinCornerLowerRight = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_lower_right");
            skinLinkLeftH = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_link_left_horizontal");
            skinLinkUpperV = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_link_upper_vertical");
            skinLinkRightH = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_link_right_horizontal");
            skinLinkLowerV = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_corner_link_lower_vertical");
            skinBackground = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_half_bg_vertical_light");
            skinBorderH = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_horizontal_border");
            skinBorderV = Game.Content.Load<Texture2D>("Resources/HUD/Windows/wndw_vertical_border");

            skinTitle = Game.Content.Load<Texture2D>("Resources/HUD/Windows/titlebar");
            skinBluePanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0012_2_3_panel_blue_1");
            skinBrownPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0013_2_3_panel_brown");
            skinTransparentBluePanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0012_2_3_panel_blue_2");
            skinTransparentBrownPanel = Game.Content.Load<Texture2D>("Resources/HUD/Panels/_0013_2_3_panel_brown_1");

            // Icon sets are chosen by runtime type, so a new subclass that needs one must be added
            // to the matching test, or its collection stays null.
            if (this is WindowCharacterStatusBattle || this is WindowCharacterStatusBattleView)
            {
                // Five textures whose asset names are 0 to 4, indexed by that same number.
                equipHealthIcons = new Texture2D[5];
                for (int i = 0; i < equipHealthIcons.Length; i++)
                {
                    equipHealthIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/EquipHealth/" + i);
                }
            }
            if (this is WindowCharacterStatus || this is WindowEquipmentInfo || this is WindowRecruitInfo)
            {
                stateDefIcons = new Texture2D[5];
                for (int i = 0; i < stateDefIcons.Length; i++)
                {
                    stateDefIcons[i] = Game.Content.Load<Texture2D>("Resources/Pictures/StateDefense/sd" + i);
                }
            }
            if (this is WindowDamage || this is WindowEquipmentInfo || this is WindowSkillInfo)
            {
                // Jagged list: row k holds k + 1 textures, so equipDmgIcons[a][b] exists only for
                // b ≤ a; row 3, for example, has indices 0 to 3.
                equipDmgIcons = new List<List<Texture2D>>();
                equipDmgIcons.Add(new List<Texture2D>());
                equipDmgIcons.Add(new List<Texture2D>());
                equipDmgIcons.Add(new List<Texture2D>());
                equipDmgIcons.Add(new List<Texture2D>());
                equipDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/1-0"));
                equipDmgIcons[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/2-0"));
                equipDmgIcons[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/2-1"));
                equipDmgIcons[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/3-0"));
                equipDmgIcons[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/3-1"));
                equipDmgIcons[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/3-2"));
                equipDmgIcons[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/4-0"));
                equipDmgIcons[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/4-1"));
                equipDmgIcons[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/4-2"));
                equipDmgIcons[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/EquipDamage/4-3"));
            }
            if (this is WindowDamage || this is WindowSkillInfo)
            {
                // Jagged the other way: row k holds 4 − k textures, four in row 0 down to one in
                // row 3.
                stateDmgIcons = new List<List<Texture2D>>();
                stateDmgIcons.Add(new List<Texture2D>());
                stateDmgIcons.Add(new List<Texture2D>());
                stateDmgIcons.Add(new List<Texture2D>());
                stateDmgIcons.Add(new List<Texture2D>());
                stateDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/0-1"));
                stateDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/0-2"));
                stateDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/0-3"));
                stateDmgIcons[0].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/0-4"));
                stateDmgIcons[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/1-2"));
                stateDmgIcons[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/1-3"));
                stateDmgIcons[1].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/1-4"));
                stateDmgIcons[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/2-3"));
                stateDmgIcons[2].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/2-4"));
                stateDmgIcons[3].Add(Game.Content.Load<Texture2D>("Resources/Pictures/StateDamage/3-4"));
            }


            // Loaded for every window type, unlike the sets above.
            allianceFlags = new Texture2D[4];
            allianceFlags[0] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-1-smallest");
            allianceFlags[1] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-2-smallest");
            allianceFlags[2] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-3-smallest");
            allianceFlags[3] = Game.Content.Load<Texture2D>("Resources/Pictures/symbol-4-smallest");

            weaponCategoryIcons = new List<Texture2D>();

            // Icons are indexed in this list's order, from Melee at 0 to Indirect at 5, and each
            // asset name is the enum value's name.
            foreach (WeaponCategory weaponCategory in new List<WeaponCategory>{WeaponCategory.Melee, WeaponCategory.Short,WeaponCategory.Medium,WeaponCategory.Long,WeaponCategory.UltraLong,WeaponCategory.Indirect})
            {
                weaponCategoryIcons.Add(Game.Content.Load<Texture2D>("Resources/Icons/Weapons/" + weaponCategory));
            }

            // Four slots, indices 0 to 3.
            local = new Texture2D[4];
            local[0] = Game.Content.Load<Texture2D>("Resources/Pictures/local-1");
            local[1] = Game.Content.Load<Texture2D>("Resources/Pictures/local-2");
            local[2] = Game.Content.Load<Texture2D>("Resources/Pictures/local-3");
            local[3] = Game.Content.Load<Texture2D>("Resources/Pictures/local-4");

            remote = Game.Content.Load<Texture2D>("Resources/Pictures/remote");
            AI = Game.Content.Load<Texture2D>("Resources/Pictures/AI");
        }

        /// <summary>
        /// Order matters: the position is interpolated before Draw reads it, and the contents
        /// refresh runs last, after the offsets for this frame are set.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            //The Math.Sin is to give a subtle oscillation effect to the arrows.
            oscillator = Math.Sin(gameTime.TotalGameTime.TotalMilliseconds / 120);
            
            UpdateTransition( gameTime );
            UpdatePosition( gameTime );
            UpdateContentsMovement( gameTime );
            CheckRefreshContents( gameTime );
        }

        private void UpdateTransition( GameTime gameTime )
        {
            visibilityTransition.Update( gameTime );
        }

        private void UpdatePosition( GameTime gameTime )
        {
            movementTransition.Update( gameTime );
            // Linear interpolation, truncated to int: moving from (0,0) to (100,50) at Value 0.5
            // gives (50,25), and at Value 1 the position equals targetPosition.
            position.X = oldPosition.X + (int)( ( targetPosition.X - oldPosition.X ) * Math.Pow(movementTransition.Value, 1 ) );
            position.Y = oldPosition.Y + (int)( ( targetPosition.Y - oldPosition.Y ) * Math.Pow(movementTransition.Value, 1 ) );
        }

        private void UpdateContentsMovement( GameTime gameTime )
        {
            // Once progress is exactly 1, the offset is pinned to newContentsOffset every frame,
            // so changing newContentsOffset alone jumps without easing until progress is set below
            // 1 again.
            if( contentsMovementProgress == 1.0f )
            {
                contentsOffset = newContentsOffset;
                return;
            }
            
            float TimeStep = (float) gameTime.ElapsedGameTime.TotalMilliseconds;
            // Advances by this frame's share of contentsMovementTime and clamps at 1 so that the
            // exact-equality test above is reached; with 16.7 ms frames and 125 ms it takes 8
            // frames. A zero duration divides to positive infinity and finishes in one frame.
            contentsMovementProgress = Math.Min( contentsMovementProgress + ( TimeStep / (float)contentsMovementTime.TotalMilliseconds ), 1.0f);

            // Quadratic ease-in: for a 100 px scroll, progress 0.5 gives 25 px and 0.9 gives 81
            // px, with the cast truncating.
            contentsOffset.X = oldContentsOffset.X + (int)( ( newContentsOffset.X - oldContentsOffset.X ) * Math.Pow( contentsMovementProgress, 2 ) );
            contentsOffset.Y = oldContentsOffset.Y + (int)( ( newContentsOffset.Y - oldContentsOffset.Y ) * Math.Pow( contentsMovementProgress, 2 ) );
        }

        protected virtual void CheckRefreshContents( GameTime gameTime )
        {
            // Refresh the contents of the window, if flagged
            if( refreshContentsFlag)
            {
                // Renders DrawOnContents into the cleared, transparent target with FrontToBack
                // depth sorting; setting the render target back to null returns the device to the
                // back buffer for later drawing.
                Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget( contents );
                Jalvelio.graphicsDeviceManager.GraphicsDevice.Clear( Color.Transparent );
                spriteBatch.Begin( SpriteSortMode.FrontToBack, BlendState.AlphaBlend );
                
                    DrawOnContents( spriteBatch, gameTime );

                spriteBatch.End();
                Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget( null );

                // Cleared only after drawing, so the target is rebuilt once per pending Refresh,
                // not every frame.
                refreshContentsFlag = false;
            }
        }

        /// <summary>
        /// Refreshes the contents of a window.
        /// </summary>
        public virtual void Refresh()
        {
            // Deferred: the redraw happens in the next Update, and several calls before then cause
            // a single redraw.
            refreshContentsFlag = true;
        }
        
        /// <summary>
        /// Each layer passes its own depth: borders at z + 0.000001, contents and scroll arrows +
        /// 0.000002, page indicators + 0.000003, title bar + 0.000005 and title text + 0.000007.
        /// </summary>
        public virtual void Draw( SpriteBatch spriteBatch )
        {
            // Don't draw & waste time if the window is transparent.
            if( visibilityTransition.Value == 1.0f ) { return; }
            
            DrawBackground( spriteBatch );
            DrawBorders( spriteBatch );
            DrawTitle( spriteBatch );
            DrawMoreIndicators( spriteBatch );
            DrawSideIndicators( spriteBatch );
            DrawContents( spriteBatch );
        }

        protected void DrawBackground( SpriteBatch spriteBatch )
        {
            Color tint = Color.White;
            tint.A = (byte)((1.0f - visibilityTransition.Value) * backOpacity);
            // Inset by half a border (12 px) on each side, so the fill runs under the inner half
            // of the frame: a 248 × 148 window gets a 224 × 124 fill at offset (12, 12). It is
            // drawn at plain z, below every other layer's offset.
            spriteBatch.Draw(skinBackground, new Rectangle(position.X + hBorderSize / 2, position.Y + vBorderSize / 2, width - hBorderSize, height - vBorderSize), skinBackground.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);

        }
        
        protected void DrawBorders( SpriteBatch spriteBatch )
        {
            // The length between the two 48-pixel end pieces is split into equal segments each
            // narrower than the texture, with the integer remainder added to the last. For 152 px
            // and a 64-pixel texture: 1 + 152/64 = 3 segments of 50 px, remainder 2, drawn as 50,
            // 50 and 52.
            int hBordersLength = width - 2 * tsize;
            int numHBorders = 1 + hBordersLength / skinBorderH.Width;
            int hBorderWidth = hBordersLength / numHBorders;
            int hrem = hBordersLength - numHBorders*hBorderWidth;

            // The same split vertically, using the border texture's height.
            int vBordersLength = height - 2 * tsize;
            int numVBorders = 1 + vBordersLength / skinBorderV.Height;
            int vBorderHeight = vBordersLength / numVBorders;
            int vrem = vBordersLength - numVBorders * vBorderHeight;

 
            Color tint = Color.White;
            tint.A = (byte)((1.0f - visibilityTransition.Value) * skinOpacity);
            
            // Upper left corner
            spriteBatch.Draw(skinCornerUpperLeft, new Rectangle(position.X, position.Y, hBorderSize, vBorderSize), skinCornerUpperLeft.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            // Link pieces sit next to each corner and are shifted 2 px inward from the outer edge;
            // vBorderSize is used here as a horizontal size, which matches hBorderSize because
            // both are 24.
            spriteBatch.Draw(skinLinkLeftH, new Rectangle(position.X + hBorderSize, position.Y + 2, vBorderSize, vBorderSize), skinLinkLeftH.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            spriteBatch.Draw(skinLinkUpperV, new Rectangle(position.X + 2, position.Y + vBorderSize, hBorderSize, vBorderSize), skinLinkUpperV.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            
            // Top border
            for( int i=0; i < numHBorders-1; i++ )
            {
                spriteBatch.Draw(skinBorderH, new Rectangle(position.X + tsize + (i)*(hBorderWidth), position.Y + 2, hBorderWidth, vBorderSize), skinBorderH.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            }
            //draw last piece with the remainder included.  (border width*numsegments< hBordersLength)
            spriteBatch.Draw(skinBorderH, new Rectangle(position.X + tsize + (numHBorders - 1) * (hBorderWidth), position.Y + 2, hBorderWidth + hrem, vBorderSize), skinBorderH.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);

            // Left border
            for (int i = 0; i < numVBorders - 1; i++)
            {
                spriteBatch.Draw(skinBorderV, new Rectangle(position.X + 2, position.Y + tsize + (i) * (vBorderHeight), hBorderSize, vBorderHeight), skinBorderV.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            }
            //last segment
            spriteBatch.Draw(skinBorderV, new Rectangle(position.X + 2, position.Y + tsize + (numVBorders - 1) * (vBorderHeight), hBorderSize, vBorderHeight + vrem), skinBorderV.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);

            // Lower left corner
            spriteBatch.Draw(skinCornerLowerLeft, new Rectangle(position.X, position.Y + height - vBorderSize, hBorderSize, vBorderSize), skinCornerLowerLeft.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            // Bottom pieces are placed from height − vBorderSize and moved 2 px up, mirroring the
            // 2 px inset at the top.
            spriteBatch.Draw(skinLinkLeftH, new Rectangle(position.X + hBorderSize, position.Y + height - vBorderSize + -2, vBorderSize, vBorderSize), skinLinkLeftH.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            spriteBatch.Draw(skinLinkLowerV, new Rectangle(position.X + 2, position.Y + height - tsize, hBorderSize, vBorderSize), skinLinkLowerV.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            
            // Bottom border
            for (int i = 0; i < numHBorders - 1; i++)
            {
                spriteBatch.Draw(skinBorderH, new Rectangle(position.X + tsize + (i) * (hBorderWidth), position.Y + height - vBorderSize + -2, hBorderWidth, vBorderSize), skinBorderH.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            }
            spriteBatch.Draw(skinBorderH, new Rectangle(position.X + tsize + (numHBorders - 1) * (hBorderWidth), position.Y + height - vBorderSize + -2, hBorderWidth + hrem, vBorderSize), skinBorderH.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            
            // Upper right corner
            spriteBatch.Draw(skinCornerUpperRight, new Rectangle(position.X + width - hBorderSize, position.Y, hBorderSize, vBorderSize), skinCornerUpperRight.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            // Right-side pieces are measured back from the window width: the link at width − tsize
            // and the vertical strip at width − 24 − 2, mirroring the left side's 2 px inset.
            spriteBatch.Draw(skinLinkRightH, new Rectangle(position.X + width - tsize, position.Y + 2, vBorderSize, vBorderSize), skinLinkRightH.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            spriteBatch.Draw(skinLinkUpperV, new Rectangle(position.X + width - vBorderSize + -2, position.Y + vBorderSize, hBorderSize, vBorderSize), skinLinkUpperV.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            
            // Right border
            for (int i = 0; i < numVBorders - 1; i++)
            {
                spriteBatch.Draw(skinBorderV, new Rectangle(position.X + width - vBorderSize + -2, position.Y + tsize + (i) * (vBorderHeight), hBorderSize, vBorderHeight), skinBorderV.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            }
            spriteBatch.Draw(skinBorderV, new Rectangle(position.X + width - vBorderSize + -2, position.Y + tsize + (numVBorders - 1) * (vBorderHeight), hBorderSize, vBorderHeight + vrem), skinBorderV.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            
            // Lower right corner
            spriteBatch.Draw(skinCornerLowerRight, new Rectangle(position.X + width - hBorderSize, position.Y + height - vBorderSize, hBorderSize, vBorderSize), skinCornerLowerRight.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            spriteBatch.Draw(skinLinkRightH, new Rectangle(position.X + width - tsize, position.Y + height - vBorderSize + -2, vBorderSize, vBorderSize), skinLinkRightH.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
            spriteBatch.Draw(skinLinkLowerV, new Rectangle(position.X + width - vBorderSize + -2, position.Y + height - tsize, hBorderSize, vBorderSize), skinLinkLowerV.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000001f);
        }
        
        /// <summary>
        /// Arrows mark the directions in which the contents extend past the visible area.
        /// </summary>
        protected virtual void DrawMoreIndicators( SpriteBatch spriteBatch )
        {   
            // Don't attempt to draw arrows if we haven't initialized the RenderTarget yet.
            // They would be uselessly invisible.
            if( contents == null ) { return; }

            // Alternate between two arrow frames following the oscillator.
            int arrowFrame = oscillator > 0 ? 4 : 5;

            // Arrows fade with the window, capped by indicatorsOpacity.
            Color tint = Color.White;
            tint.A = (byte)((1.0f - visibilityTransition.Value) * indicatorsOpacity);

            // Left arrow when the view is scrolled right of the origin. Each arrow copies a 48 ×
            // 48 cell of windowskin, shrinks it to 8 × 16 (sides) or 16 × 8 (top and bottom) and
            // centres it on its edge.
            if (contentsOffset.X > 0)
            {
                Rectangle destRect = new Rectangle(position.X, position.Y + height / 2 - 8, 8, 16);
                Rectangle srcRect = new Rectangle(240, 192, tsize, tsize);
                spriteBatch.Draw(windowskin, destRect, srcRect, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
            }

            // With contents created innerWidth wide, this holds only when contentsOffset.X is
            // negative, e.g. width 200 and offset −10 give 210 > 200; a larger render target would
            // make it mark hidden columns on the right.
            if (contents.Width - contentsOffset.X > innerWidth)
            {
                Rectangle destRect = new Rectangle(position.X + width - 8, position.Y + height / 2 - 8, 8, 16);
                Rectangle srcRect = new Rectangle(240, 240, tsize, tsize);
                spriteBatch.Draw(windowskin, destRect, srcRect, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
            }

            // Vertical arrows use arrowFrame, so they alternate between cells at x 192 and 240 as
            // the oscillator changes sign; the horizontal arrows use fixed cells.
            if (contentsOffset.Y > 0)
            {
                Rectangle destRect = new Rectangle(position.X + width / 2 - 8, position.Y, 16, 8);
                Rectangle srcRect = new Rectangle(arrowFrame * tsize, 144, tsize, tsize);
                spriteBatch.Draw(windowskin, destRect, srcRect, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
            }

            // The same test as the right arrow, applied to rows below the visible area.
            if (contents.Height - contentsOffset.Y > innerHeight)
            {
                Rectangle destRect = new Rectangle(position.X + width / 2 - 8, position.Y + height - 8, 16, 8);
                Rectangle srcRect = new Rectangle(arrowFrame * tsize, 240, tsize, tsize);
                spriteBatch.Draw(windowskin, destRect, srcRect, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
            }
        }

        /// <summary>
        /// Page indicators are squares as tall as a strip centred above the window, placed just
        /// left and right of it. sin exceeds 0.5 for one third of each cycle, so they vanish for
        /// about 251 ms in every 754 ms.
        /// </summary>
        protected void DrawSideIndicators( SpriteBatch spriteBatch )
        {
            // Blink the page indicators following the oscillator.
            if (oscillator > 0.5) return;

            int xcenter = position.X + width / 2;
            // The strip is at most 200 px wide: innerWidth 120 gives a 120 px strip starting 60 px
            // left of centre; it is 28 px tall, so each indicator is 28 × 28.
            int x = xcenter - Math.Min(100, innerWidth/2);
            Rectangle titleBar = new Rectangle(x, position.Y - 6, Math.Min(200, innerWidth), 28);
            Rectangle leftPage = new Rectangle(titleBar.X - titleBar.Height, titleBar.Y, titleBar.Height, titleBar.Height);
            Rectangle rightPage = new Rectangle(titleBar.X + titleBar.Width, titleBar.Y, titleBar.Height, titleBar.Height);

            Color tint = Color.White;
            tint.A = (byte)((1.0f - visibilityTransition.Value) * indicatorsOpacity);
            
            // A null texture hides that side's indicator.
            if (pageLeft != null)
            {
                spriteBatch.Draw(pageLeft, leftPage, pageLeft.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z+0.000003f);
            }

            if (pageRight != null)
            {
                spriteBatch.Draw(pageRight, rightPage, pageRight.Bounds, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z+0.000003f);
            }
        }
        protected void DrawTitle( SpriteBatch spriteBatch )
        {
            // Skipped when the title is empty or the window is fully hidden.
            if (title != "" && visibilityTransition.Value < 1)
            {
                int xcenter = position.X + width / 2;
                int x = xcenter - Math.Min(100, innerWidth / 2);
                // Same centring as the page indicators but 24 px tall and 6 px above the window
                // top, so it overlaps the upper border; the text rectangle sits 4 px lower and is
                // 18 px tall.
                Rectangle titleBar = new Rectangle(x, position.Y - 6, Math.Min(200, innerWidth), 24);
                Rectangle titleTargetRect = new Rectangle(x, position.Y - 6 + 4, Math.Min(200, innerWidth), 18);

                Color titleBarTint = Color.White;
                titleBarTint.A = (byte)((1.0f - visibilityTransition.Value) * skinOpacity);
                // The bar is a nine-slice of skinTitle; the text is drawn 0.000002 above it in
                // depth.
                DrawFrame(spriteBatch, titleBar, skinTitle, titleBarTint, z + 0.000005f);

                // The text alpha follows the fade, so DrawText's Bordered outline appears only
                // while that alpha is exactly 255.
                Color tint = systemColor;
                tint.A = (byte)((1.0f - visibilityTransition.Value) * skinOpacity);
                DrawText(spriteBatch, titleFont, title, titleTargetRect, tint, systemBorderColor, z + 0.000007f, TextAlign.Center);
            }

        }

        protected virtual void DrawContents(SpriteBatch spriteBatch)
        {
            // Copies the innerWidth × innerHeight region at contentsOffset out of the render
            // target into the inner area 24 px inside the frame; changing the offset scrolls what
            // is shown.
            Rectangle source = new Rectangle(contentsOffset.X, contentsOffset.Y, innerWidth, innerHeight);
            Rectangle dest = new Rectangle(position.X + hBorderSize, position.Y + vBorderSize, innerWidth, innerHeight);

            if (contents == null)
            {
                return;
            }


            Color tint = Color.White;
            // Fade times contentsOpacity.
            tint.A = (byte)((1.0f - visibilityTransition.Value) * contentsOpacity);

            spriteBatch.Draw(contents, dest, source, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z + 0.000002f);
        }

        /// <summary>
        /// Subclasses paint here in render-target coordinates; it runs inside an active FrontToBack
        /// batch, and only when a refresh is pending.
        /// </summary>
        protected abstract void DrawOnContents(SpriteBatch spriteBatch, GameTime gameTime);
        
        /// <summary>
        /// Draws a string onto the window (window-relative).
        /// </summary>
        protected void DrawText( SpriteBatch spriteBatch, SpriteFont font, string text, Rectangle destRect, Color color, Color borderColor, float z, TextAlign textAlign ) {
            // Text only shrinks: scale = min(1, rect height / text height), and the same scale
            // applies horizontally unless the width needs more squeezing. Text measuring 100 × 40
            // in a 200 × 20 rectangle gives scale 0.5, so it draws 50 × 20 with Y offset 0 and,
            // when centred, an X offset of 75.
            Vector2 sz = font.MeasureString(text);
            float scale = Math.Min( 1.0f, destRect.Height / sz.Y );
            destRect.Y += (int)( ( destRect.Height - ( sz.Y * scale ) ) * 0.5 );

            // Left alignment needs no shift; both offsets use sz.X × scale.
            if( textAlign == TextAlign.Center ) { destRect.X += (int)( ( destRect.Width - ( sz.X * scale ) ) * 0.5 ); }
            if( textAlign == TextAlign.Right ) { destRect.X += (int)( destRect.Width - ( sz.X * scale ) ); }

            // Shadow is a single copy at (+1, +1), drawn only when the border colour is not fully
            // transparent.
            if( textEffect == TextEffect.Shadowed && borderColor.A > 0 ) {
                spriteBatch.DrawString( font, text, new Vector2( destRect.X + 1, destRect.Y + 1 ), borderColor, 0.0f, Vector2.Zero, new Vector2( Math.Min( scale, destRect.Width / sz.X ), scale ), SpriteEffects.None, z );
            }
            
            // Outline is four diagonal copies at ±1 px, drawn only for fully opaque text, so
            // fading text loses its outline.
            if( textEffect == TextEffect.Bordered && color.A == 255 ) {
                spriteBatch.DrawString( font, text, new Vector2( destRect.X + 1, destRect.Y + 1 ), borderColor, 0.0f, Vector2.Zero, new Vector2( Math.Min( scale, destRect.Width / sz.X ), scale ), SpriteEffects.None, z );
                spriteBatch.DrawString( font, text, new Vector2( destRect.X + 1, destRect.Y - 1 ), borderColor, 0.0f, Vector2.Zero, new Vector2( Math.Min( scale, destRect.Width / sz.X ), scale ), SpriteEffects.None, z );
                spriteBatch.DrawString( font, text, new Vector2( destRect.X - 1, destRect.Y + 1 ), borderColor, 0.0f, Vector2.Zero, new Vector2( Math.Min( scale, destRect.Width / sz.X ), scale ), SpriteEffects.None, z );
                spriteBatch.DrawString( font, text, new Vector2( destRect.X - 1, destRect.Y - 1 ), borderColor, 0.0f, Vector2.Zero, new Vector2( Math.Min( scale, destRect.Width / sz.X ), scale ), SpriteEffects.None, z );
            }


            // The fill sits at a depth 0.0000001 greater than the outline copies, so depth sorting
            // keeps the two in a fixed order.
            spriteBatch.DrawString( font, text, new Vector2( destRect.X, destRect.Y ), color, 0.0f, Vector2.Zero, new Vector2( Math.Min( scale, destRect.Width / sz.X ), scale ), SpriteEffects.None, z + 0.0000001f );
        }

        /// <summary>
        /// Left-aligned overload with a default depth of 0.1.
        /// </summary>
        protected void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text, Rectangle destRect, Color color, Color borderColor, float z = 0.1f)
        {
            DrawText(spriteBatch, font, text, destRect, color, borderColor, z, TextAlign.Left);
        }

        protected void DrawFrame(SpriteBatch spriteBatch, Rectangle destRect, Texture2D skin, Color tint, float z)
        {
            // A skin is a 3x3 scale-9 panel with 30 pixel edges
            int tileHeight = 30;
            int tileWidth = 30;
            // Nine-slice with 30 px source edges, so the skin must exceed 60 px in each dimension
            // for the centre source to be non-empty. Destination edges are at most 30 px or a
            // third of the rectangle, and the centre strips stretch to fill the rest. For 200 ×
            // 24: edge height min(8, 30) = 8, middle row 8, edge width min(66, 30) = 30, centre
            // 140 wide.
            int innerTileHeight = skin.Height - 2 * tileHeight;
            int innerTileWidth = skin.Width - 2 * tileWidth;

            int halfHeight = Math.Min(destRect.Height / 3, tileHeight);
            // Local innerHeight hides the field of the same name; here it is only this frame's
            // middle-row height.
            int innerHeight = destRect.Height - 2 * halfHeight;

            int halfWidth = Math.Min(destRect.Width / 3, tileWidth);

            // The UL, UR and UC names are reused for the middle and bottom rows below; each row
            // draws left, right, then centre.
            Rectangle srcRectUL = new Rectangle(0, 0, tileWidth, tileHeight);
            Rectangle srcRectUR = new Rectangle(skin.Width - tileWidth, 0, tileWidth, tileHeight);
            Rectangle srcRectUC = new Rectangle(tileWidth, 0, innerTileWidth, tileHeight);

            Rectangle destRectUL = new Rectangle(destRect.X, destRect.Y, halfWidth, halfHeight);
            Rectangle destRectUR = new Rectangle(destRect.X + destRect.Width - halfWidth, destRect.Y, halfWidth, halfHeight);
            Rectangle destRectUC = new Rectangle(destRect.X + destRectUL.Width, destRect.Y, destRect.Width - destRectUL.Width - destRectUR.Width, halfHeight);

			spriteBatch.Draw(skin, destRectUL, srcRectUL, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);
            spriteBatch.Draw(skin, destRectUR, srcRectUR, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);
            spriteBatch.Draw(skin, destRectUC, srcRectUC, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);

            srcRectUL = new Rectangle(0, tileHeight, tileWidth, innerTileHeight);
            srcRectUR = new Rectangle(skin.Width - tileWidth, tileHeight, tileWidth, innerTileHeight);
            srcRectUC = new Rectangle(tileWidth, tileHeight, innerTileWidth, innerTileHeight);

            destRectUL = new Rectangle(destRect.X, destRect.Y + halfHeight, halfWidth, innerHeight);
            destRectUR = new Rectangle(destRect.X + destRect.Width - halfWidth, destRect.Y + halfHeight, halfWidth, innerHeight);
            destRectUC = new Rectangle(destRect.X + destRectUL.Width, destRect.Y + halfHeight, destRect.Width - destRectUL.Width - destRectUR.Width, innerHeight);

            spriteBatch.Draw(skin, destRectUL, srcRectUL, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);
            spriteBatch.Draw(skin, destRectUR, srcRectUR, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);
            spriteBatch.Draw(skin, destRectUC, srcRectUC, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);

            srcRectUL = new Rectangle(0, skin.Height - tileHeight, tileWidth, tileHeight);
            srcRectUR = new Rectangle(skin.Width - tileWidth, skin.Height - tileHeight, tileWidth, tileHeight);
            srcRectUC = new Rectangle(tileWidth, skin.Height - tileHeight, innerTileWidth, tileHeight);

            destRectUL = new Rectangle(destRect.X, destRect.Y + halfHeight + innerHeight, halfWidth, halfHeight);
            destRectUR = new Rectangle(destRect.X + destRect.Width - halfWidth, destRect.Y + halfHeight + innerHeight, halfWidth, halfHeight);
            destRectUC = new Rectangle(destRect.X + destRectUL.Width, destRect.Y + halfHeight + innerHeight, destRect.Width - destRectUL.Width - destRectUR.Width, halfHeight);

            spriteBatch.Draw(skin, destRectUL, srcRectUL, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);
            spriteBatch.Draw(skin, destRectUR, srcRectUR, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);
            spriteBatch.Draw(skin, destRectUC, srcRectUC, tint, 0.0f, Vector2.Zero, SpriteEffects.None, z);
        }

        /// <summary>
        /// Untinted overload.
        /// </summary>
        protected void DrawFrame(SpriteBatch spriteBatch, Rectangle destRect, Texture2D skin, float z)
        {
            DrawFrame(spriteBatch, destRect, skin, Color.White, z);
        }

        /// <summary>
        /// Untinted overload at the frame's default depth of 0.000001.
        /// </summary>
        protected void DrawFrame(SpriteBatch spriteBatch, Rectangle destRect, Texture2D skin)
        {
            DrawFrame(spriteBatch, destRect, skin, 0.000001f);
        }

        protected void DrawHLine(SpriteBatch spriteBatch, int y)
        {
            // Two-tone rule across the full inner width at row y: a 3 px band in systemBorderColor
            // at depth 0.15 with a 1 px systemColor line inset one pixel inside it at 0.155. The
            // coordinates are relative to the render target, as in DrawOnContents.
            spriteBatch.Draw(pixel, new Rectangle(0, y, innerWidth, 3), new Rectangle(0, 0, 1, 1), systemBorderColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.15f);
            spriteBatch.Draw(pixel, new Rectangle(1, y + 1, innerWidth - 2, 1), new Rectangle(0, 0, 1, 1), systemColor, 0.0f, Vector2.Zero, SpriteEffects.None, 0.155f);
        }
        
        public void Center()
        {
            // Centres the window on the point (640, 360) and jumps there without easing: a 248 ×
            // 148 window goes to (516, 286).
            Position = new Point() { X = 640 - width / 2, Y = 360 - height / 2 };
        }

        public void Hide()
        {
            // Assigns Value rather than calling Set, as the Visible setter does; with
            // autoPositioning it moves through TargetPosition, so UpdatePosition carries the
            // window to hidePosition over time instead of jumping.
            visibilityTransition.Value = 1.0f;
            if (autoPositioning)
            {
                TargetPosition = hidePosition;
            }
        }
        public void Show()
        {
            // Mirror of Hide, heading to showPosition when autoPositioning is on.
            visibilityTransition.Value = 0.0f;
            if (autoPositioning)
            {
                TargetPosition = showPosition;
            }
        }

        #endregion

        #region accessors

        /// <summary>
        /// Gets or sets the drawing depth, scaled by one million.
        /// </summary>
        public int Z
        {
            // The getter truncates: z = 0.0123456 reads back as 12345.
            get { return ( (int)( 1000000 * z ) ); }
            // Capped at 999990 so z stays below 1 even with the largest layer offset (0.99999 +
            // 0.000007 < 1); a value of 10000 gives z = 0.01. Values below zero are not clamped.
            set { z = Math.Min( value, 999990 ) / 1000000.0f; }
        }

        public bool Visible
        {
            // Write-only and immediate: Set jumps the fade, and with autoPositioning the Position
            // setter snaps to the endpoint and cancels any movement, unlike Show and Hide.
            set
            {
                if( value )
                {
                    visibilityTransition.Set( 0.0f );
                    if( autoPositioning )
                    {
                        Position = showPosition;
                    }
                }
                else
                {
                    visibilityTransition.Set( 1.0f );
                    if( autoPositioning )
                    {
                        Position = hidePosition;
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the position
        /// </summary>
        public Point Position
        {
            get { return position; }
            set
            {
                // With old, target and current position all equal, UpdatePosition computes exactly
                // this value on every later frame whatever the transition reports, so no movement
                // continues.
                position = value;
                targetPosition = value;
                oldPosition = value;
                movementTransition.Set(1.0f);
            }
        }

        public Point TargetPosition
        {
            get { return targetPosition; }
            set
            {
                targetPosition = value;
                // The move starts from the current position, so a move begun mid-flight continues
                // from where the window is. The transition is Set to 0 and then assigned Value 1;
                // UpdatePosition scales the distance by whatever Value reports and reaches
                // targetPosition when it reports 1.
                oldPosition = Position;
                movementTransition.Set( 0.0f );
                movementTransition.Value = 1.0f;
            }
        }

        // Sets both skin and background opacities
        public byte Opacity
        {
            // Leaves indicatorsOpacity and contentsOpacity unchanged.
            set
            {
                skinOpacity = value;
                backOpacity = value;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Releases the render target and sprite batch that the constructor creates, only on
            // explicit disposal and after the base class has disposed.
            if( disposing && contents != null ) { contents.Dispose(); }
            if( disposing && spriteBatch != null ) { spriteBatch.Dispose(); }
        }
    }
}
