using System;
using System.Linq;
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
    /// Sprite sheet layout: frames run left to right in `columns` columns. Each orientation takes a
    /// block of `rows` rows. Frame f of orientation o sits at column f % columns and row rows * o +
    /// f / columns. With 10 frames and 4 columns, rows is 3, and frame 6 of orientation 1 is at
    /// column 2, row 4.
    /// </summary>
    public class Animation : GameComponent
    {
        //sprite properites
        public Texture2D texture = null;
        /// <summary>
        /// Subtracted from x and y after dividing by zoom, to place the sheet's anchor point on the
        /// screen position.
        /// </summary>
        public int ox, oy;
        public Vector2 origin = Vector2.Zero;
        //         [{frame} * {w or h}, {rows} * {orientation} * {w or h}]
        public int frames;              //  the number of frames of animation offered by this texture/animation
        public int orientations;        //  the number of orientations offered by this texture/animation
        public int columns;                      //  the number of columns of frames in the texture
        public int rows;                         //  the number of vertical thick rows (orientations are rows)
        /// <summary>
        /// For example, 100 ms per frame gives 10 frames per second.
        /// </summary>
        public float animationTic;                  //  delay in ms. for each frame to be displayed (1/animationTic is the FPS)
        public bool isLooping          = true;  //  is it an animation that loops infinitely?
        public string textureName;               //  name of the file to be loaded
        public Rectangle bounds;                 //  bounds of object for casting shadow!

        /// <summary>
        /// Starts fully visible; Suspend drops it to 0, and Update restores 255.
        /// </summary>
        public Transition Opacity      = new Transition(255f);

        //working animation state
        public int x, y;                        //  x, y coordinates of the animation on the screen
        public int frame, orientation; //  current frame and orientation (phase) of the animation
        public int frameOffset;                  //  and offset from the first frame (for continued animation)
        public float angle;                             //  working angle, if rotation was applied
        public float z;                                     //  working z-value
        public float zoom;                              //  scale

        public float time;              //  stopwatch for animation
        public float suspendTimeout = 0;   //  time (ms.) till animation should be paused
        public bool ended;

        //other
        private SpriteFont font;                    //  font for text over animation sprite
        public string text;                         //  text over animation

        private bool blink = false;
        private double oscillator;
        private RenderTarget2D blinkContents;   //  blinking texture (will be drawn instead of ordinary animation, if blinking)

        protected Transition overlayOpacity;    //  opacity of overlay over sprite. hovered selection will smoothly display semi-transparent blue overlay, for example
        
        public int CurrentFrame
        {
            set
            {
                // Picks frameOffset so that Update's looping formula yields `value` at the current
                // time. For example, with time 250, animationTic 100, 8 frames and value 1, the
                // offset is (int)(-1.5) = -1, and Update gives (int)((-1 + 2.5) % 8) = 1.
                // Non-looping animations ignore frameOffset, so this has no effect on them.
                frameOffset = (int)((value - time / animationTic) % frames);
            }
        }
        public int Width
        {
            get
            {
                // Needs texture and columns set; the parameterless constructor leaves columns at
                // 0, which makes this integer division throw.
                return texture.Width / columns;
            }
        }
        public int Height
        {
            get
            {
                // The texture height is split over every orientation's block of rows, so
                // orientations and rows must be nonzero.
                return texture.Height / (orientations * rows);
            }
        }
        public float Z
        {
            get
            {
                // Exposes z scaled by 1,000,000 and truncated to an integer. Setting 500000 stores
                // z = 0.5, and z = 0.0000015 reads back as 1. SpriteBatch layer depth must stay
                // within 0 to 1, so Z values belong in 0 to 1,000,000.
                return (int)(z * 1000000);
            }
            set
            {
                z = (value / 1000000);
            }
        }
        public bool IsPlaying
        {
            get
            {
                return !ended;
            }
        }

        //constructors
        public Animation(Game game) : base(game)
        {
            // frames, orientations, columns and rows stay 0 here and must be set before Update or
            // Draw; isLooping keeps its default of true.
            zoom = 1;
            ended = false;
            overlayOpacity = new Transition(0f);
        }
        public Animation(Game game, AnimationData data) : base(game)
        {
            isLooping = data.isLooping;

            zoom = 1;
            ended = false;
            overlayOpacity = new Transition(0);

            ox = data.ox;
            oy = data.oy;
            frames = data.frames;
            orientations = data.orientations;
            animationTic = data.animationTic;
            textureName = data.textureName;

            // A columns value of 0 puts every frame in one row. Otherwise rows is frames / columns
            // rounded up: 10 frames over 4 columns gives 1 + 9 / 4 = 3, and 8 over 4 gives 2.
            if (data.columns == 0)
            {
                rows = 1; columns = frames;
            }
            else
            {
                rows = 1 + (data.frames - 1) / data.columns;
                columns = data.columns;
            }
        }

        /// <summary>
        /// Content loads here, so texture is null, and Width, Height and every Draw fail, until
        /// Initialize has run.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        private void LoadContent()
        {
            // ContentManager returns one cached instance per asset name, so the texture may be
            // shared and is not disposed by this class.
            texture = Game.Content.Load<Texture2D>(@"Resources/Animations/" + textureName);
            font = Game.Content.Load<SpriteFont>(@"Resources/Fonts/YikesImageFont");
        }

        /// <summary>
        /// Adds to ox and oy on every call, so calling it twice shifts twice; it needs the texture
        /// loaded. The 50 and 25 match the per-tile horizontal and vertical steps DrawMulti uses.
        /// For example, a 100×120 frame adds 0 to ox and 95 to oy.
        /// </summary>
        public void InitObjectOffsets() //because the image is not of a sprite, but of its legs, we must shift the image to set the sprite to the proper position
        {
            ox += Width / 2 - 50;
            oy += Height - 25;
        }
        /// <summary>
        /// frameOffset and suspendTimeout are left as they are.
        /// </summary>
        public void Start()                 //  resets animation and its state
        {
            frame = 0; time = 0; ended = false;
        }
        /// <summary>
        /// Only time is copied. Looping frames line up only if both animations also have the same
        /// frameOffset and frame count.
        /// </summary>
        public void Synch(Animation peer)   //  synchronizes animation with the peer animation
        {
            time = peer.time;
        }
        /// <summary>
        /// The copy is built once and later texture changes are not reflected. It switches the
        /// device's render target and opens its own SpriteBatch, so it must run outside any
        /// Begin/End pair. It sets the target back to null, the back buffer, rather than restoring
        /// an earlier target. Draw with blink on needs this to have run, or blinkContents is null.
        /// </summary>
        public void InitBlink(SpriteBatch spriteBatch)   //  makes a blink copy of any sprite which face is not transparent
        {
            if (blinkContents == null)
            {
                blinkContents = new RenderTarget2D(Jalvelio.graphicsDeviceManager.GraphicsDevice, texture.Width, texture.Height);
                Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(blinkContents);
                Jalvelio.graphicsDeviceManager.GraphicsDevice.Clear(Color.Transparent);     //transparent background
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive);         //blink contents will have "additive" effect
                spriteBatch.Draw(texture, texture.Bounds, Color.White);                     //double draw for better quality
                spriteBatch.Draw(texture, texture.Bounds, Color.White);
                spriteBatch.End();
                Jalvelio.graphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
            }
        }
        public void BlinkOn()
        {
            blink = true;
        }
        public void BlinkOff()
        {
            blink = false;
        }
        /// <summary>
        /// Hides at once; Update shows the sprite again when the timeout reaches 0. A value of 0 or
        /// less hides it, and Update's positive check never restores it.
        /// </summary>
        public void Suspend(float milliseconds)     //  suspends animation for the specified period of time
        {
            suspendTimeout = milliseconds;
            Opacity.Set(0f);
        }
        public void Overlay()       //  sets overlay as semi-transparent blue
        {
            overlayOpacity.Value = 192;
        }
        public void HideOverlay()
        {
            overlayOpacity.Set(0f);
        }

        //updating animation (frame displaying)
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            float t = (float)gameTime.ElapsedGameTime.TotalMilliseconds;    //ms. passed since last Update (it changes depending on FPS!)

            time += t;                                          //stopwatch ticked

            //deal with the suspend timeout
            if (suspendTimeout > 0)                             //if timeout still exists
            {
                // Clamping at 0 makes the equality test below true exactly once, on the update
                // that crosses zero.
                suspendTimeout = Math.Max(suspendTimeout - t, 0);   //decrease it
                if (suspendTimeout == 0)                        //if it just vanished
                    Opacity.Value = 255;                        //make sprite visible
            }

            //update display frame
            if (isLooping)                                      //'looped' anims use frameOffset
                frame = (int)((frameOffset + time / animationTic) % frames);
            else                                                //normal anims don't
            {
                // Holds the last frame until time passes frames × animationTic. With 4 frames at
                // 100 ms, frame 3 shows from 300 to 400 ms and ended becomes true after 400.
                // Looping animations never set ended, and only Start clears it.
                frame = Math.Min(frames - 1, (int)Math.Floor(time / animationTic));
                if (time / animationTic > frames)
                    ended = true;
            }
            Opacity.Update(gameTime);   //updates opacity animation

            //refresh 'blink' oscillating opacity
            oscillator = (1.0 + Math.Sin(gameTime.TotalGameTime.TotalMilliseconds / 60.0)) / 2.0;

            overlayOpacity.Update(gameTime);
        }

        //set position on screen
        public void UpdateScreenProperties(int x, int y, int Z, int orientation, float zoom)
        {
            // Goes through the Z property, so Z is divided by 1,000,000 into z.
            this.x = x; this.y = y; this.Z = Z; this.orientation = orientation; this.zoom = zoom;
        }

        //draw animation display frame
        public void Draw(SpriteBatch spriteBatch)
        {
            Draw(spriteBatch, Color.White);
        }
        public void Draw(SpriteBatch spriteBatch, Color tint)
        {
            // Wraps orientation into the sheet's range, so orientation 3 on a 2-orientation sheet
            // uses block 1.
            int orient = orientation % orientations;

            // Dividing by zoom shrinks the sprite: zoom 2 draws it at half size, with the anchor
            // offset halved too.
            Rectangle srcRect = new Rectangle((frame % columns) * Width, (rows * orient + frame / columns) * Height, Width, Height), //rectangle of image in the texture
                      rect = new Rectangle((int)(x - ox / zoom), (int)(y - oy / zoom), (int)(Width / zoom), (int)(Height / zoom));                //rectangle on the screen

            bounds = Utils.Shrink(rect, (int)(20/zoom));
           
            //draw character's image, taking its opacity and overlay into account
            Color color = tint;             //tint
            // Opacity values are cast to byte, so they must stay within 0 to 255.
            color.A = (byte)Opacity.Value;  //opacity
            color = Utils.MixOverlay(color, (byte)overlayOpacity.Value);

            spriteBatch.Draw(texture, rect, srcRect, color, 
                             angle, origin, SpriteEffects.None, z);
            if (blink)  //if character is blinking, last working blink frame is also rendered, with oscillating opacity
            {
                color.A = (byte)(oscillator * 255);
                color = Utils.MixOverlay(color, (byte)overlayOpacity.Value);

                // Drawn one Z unit (0.000001) away from the sprite so the two layers do not share
                // a depth.
                spriteBatch.Draw(blinkContents, rect, srcRect, color,
                                 angle, origin, SpriteEffects.None, z + 0.000001f);
            }
            if(text != null)
            {
                // The text strip is 18 pixels tall, starting at the top of the sprite rectangle.
                rect.Height = 18;
                color = Utils.MixOverlay(new Color(240, 220, 200), (byte)overlayOpacity.Value);

                Utils.DrawTextBordered(spriteBatch, rect, text, font, color, Color.Black, z, TextAlign.Center);
            }
        }

        /// <summary>
        /// NOTE: THIS IS ONLY FOR DRAWING OF A MULTI-TILE-OCCUPYING SPRITES
        /// </summary>
        public void DrawMulti(SpriteBatch spriteBatch, int height, int width)
        {
            int orient = orientation % orientations;

            Color color = Color.White;             //opacity
            color.A = (byte)Opacity.Value;  //opacity
            color = Utils.MixOverlay(color, (byte)overlayOpacity.Value);

            Rectangle srcRect = new Rectangle((frame % columns) * Width, (rows * orient + frame / columns) * Height, Width, Height), //rectangle of image in the texture
                      rect = new Rectangle((int)(x - ox / zoom), (int)(y - oy / zoom), (int)(Width / zoom), (int)(Height / zoom));                //rectangle on the screen

            //this offset aligns upper corner of the texture according to the occupied space shape
            switch (orientation)
            {
                // For example, with width 2, height 3 and zoom 1, orientation 1 moves rect up 75
                // and left 50.
                case 0: rect.Y -= (int)(25 * (width - 1) / zoom); break;
                case 1: rect.Y -= (int)(25 * (height + width - 2) / zoom);
                        rect.X -= (int)(50 * (width - 1) / zoom);         break;
                case 2: rect.Y -= (int)(25 * (height - 1) / zoom);
                        rect.X -= (int)(50 * (width + height - 2) / zoom);break;
                case 3: rect.X -= (int)(50 * (height - 1) / zoom);        break;
            }

            bounds = Utils.Shrink(rect, (int)(20 / zoom));


            Rectangle rect1 = new Rectangle(),
                        srcRect1 = new Rectangle();

            rect1.Y = rect.Y;
            rect1.Height = rect.Height;

            srcRect1.Y = srcRect.Y;
            srcRect1.Height = srcRect.Height;

            int Dx = (int)(50 / zoom);            //the length of a horizontal rhomb tip
            int originX = x;                            //destination X of the current ordinate
            int Z = 0;                                  //z offset
            int h = 0, w = 0;              //number of Vertical lines, number of horizontal lines
            float _z;                                  //ordinate z coordinate

            //initial ordinate X and Z offset are calculated
            switch (orientation)
            {
                case 0: originX = x;
                    Z = 0;
                    h = height; w = width;
                    break;
                // With width 2, orientation 1 starts the strips 50 pixels left of x, begins at
                // depth step -1, and has 2 vertical and 3 horizontal strips.
                case 1: originX = (int)(x - (width - 1) * 50 / zoom);
                    Z = -width + 1;
                    h = width; w = height;
                    break;
                case 2: originX = (int)(x - (width + height - 2) * 50 / zoom);
                    Z = width - height;
                    h = height; w = width;
                    break;
                case 3: originX = (int)(x - (height - 1) * 50 / zoom);
                    Z = height - 1;
                    h = width; w = height;
                    break;
            }

            //vertical lines are drawn first
            for (int i = 0; i < h; i++)
            {
                //a rhomb's face is drawn vertical line by vertical line
                rect1.X = Math.Max(originX + i * Dx, rect.X);
                // Strips are clipped to the sprite rectangle, so an edge strip can be narrower
                // than Dx.
                rect1.Width = Math.Min((originX + (i + 1) * Dx), (rect.X + rect.Width)) - rect1.X;

                //only a part of a face is visible, so it's cut from the source texture respectively
                srcRect1.Width = (int)((float)(srcRect.Width * rect1.Width) / (float)rect.Width);
                srcRect1.X = (int)((float)((srcRect.Width) * (rect1.X - rect.X)) / (float)rect.Width);

                // Each step is 0.000025, which is 25 Z units, and depth rises along the vertical
                // strips.
                _z = z + ((Z + i) * 0.000025f);   //z offset changes with each new ordinate

                spriteBatch.Draw(texture, rect1, srcRect1, color, angle, origin, SpriteEffects.None, _z);
            }
            //then - horizontal ones
            for (int i = 0; h + i < h + w; i++)
            {
                //same, horizontally...
                rect1.X = Math.Max(originX + (h + i) * Dx, rect.X);
                rect1.Width = Math.Min((originX + (h + i + 1) * Dx), (rect.X + rect.Width)) - rect1.X;

                srcRect1.Width = (int)((float)(srcRect.Width * rect1.Width) / (float)rect.Width);
                srcRect1.X = (int)((float)(((rect1.X - rect.X) * srcRect.Width)) / (float)rect.Width);

                // Depth falls from Z + h - 1 along the horizontal strips, mirroring the rise
                // above.
                _z = z + ((Z + h - 1 - i) * 0.000025f);   //...and on different z value

                spriteBatch.Draw(texture, rect1, srcRect1, color, angle, origin, SpriteEffects.None, _z);
            }

            //parts of an original texture, that exceed rhomb's edges, are drawn separately
            rect1.X = rect.X;
            // Left margin: from the sprite's left edge to where the first strip starts, at the
            // first strip's depth.
            rect1.Width = originX - rect1.X;
            srcRect1.Width = (int)((float)(srcRect.Width * rect1.Width) / (float)rect.Width);
            srcRect1.X = (int)((float)(((rect1.X - rect.X) * srcRect.Width)) / (float)rect.Width);
            _z = z + (Z) * 0.000025f;

            spriteBatch.Draw(texture, rect1, srcRect1, color, angle, origin, SpriteEffects.None, _z);

            rect1.X = originX + (h + w) * Dx;
            rect1.Width = rect.X + rect.Width - rect1.X;
            srcRect1.Width = (int)((float)(srcRect.Width * rect1.Width) / (float)rect.Width);
            srcRect1.X = (int)((float)(((rect1.X - rect.X) * srcRect.Width)) / (float)rect.Width);
            // Right margin: the rest after all h + w strips, one depth step below the last
            // horizontal strip.
            _z = z + ((Z + h - 1 - w) * 0.000025f);

            spriteBatch.Draw(texture, rect1, srcRect1, color, angle, origin, SpriteEffects.None, _z);
        }
        /// <summary>
        /// The same slicing as the untinted DrawMulti, but starting from tint instead of white;
        /// changes to one overload need repeating in the other.
        /// </summary>
        public void DrawMulti(SpriteBatch spriteBatch, int height, int width, Color tint)
        {
            int orient = orientation % orientations;

            Color color = tint;             //tint
            color.A = (byte)Opacity.Value;  //opacity
            color = Utils.MixOverlay(color, (byte)overlayOpacity.Value);

            Rectangle srcRect = new Rectangle((frame % columns) * Width, (rows * orient + frame / columns) * Height, Width, Height), //rectangle of image in the texture
                      rect = new Rectangle((int)(x - ox / zoom), (int)(y - oy / zoom), (int)(Width / zoom), (int)(Height / zoom));                //rectangle on the screen

            //this offset aligns upper corner of the texture according to the occupied space shape
            switch (orientation)
            {
                case 0: rect.Y -= (int)(25 * (width - 1) / zoom); break;
                case 1: rect.Y -= (int)(25 * (height + width - 2) / zoom);
                    rect.X -= (int)(50 * (width - 1) / zoom); break;
                case 2: rect.Y -= (int)(25 * (height - 1) / zoom);
                    rect.X -= (int)(50 * (width + height - 2) / zoom); break;
                case 3: rect.X -= (int)(50 * (height - 1) / zoom); break;
            }

            bounds = Utils.Shrink(rect, (int)(20 / zoom));


            Rectangle rect1 = new Rectangle(),
                        srcRect1 = new Rectangle();

            rect1.Y = rect.Y;
            rect1.Height = rect.Height;

            srcRect1.Y = srcRect.Y;
            srcRect1.Height = srcRect.Height;

            int Dx = (int)(50 / zoom);            //the length of a horizontal rhomb tip
            int originX = x;                            //destination X of the current ordinate
            int Z = 0;                                  //z offset
            int h = 0, w = 0;              //number of Vertical lines, number of horizontal lines
            float _z;                                  //ordinate z coordinate

            //initial ordinate X and Z offset are calculated
            switch (orientation)
            {
                case 0: originX = x;
                    Z = 0;
                    h = height; w = width;
                    break;
                case 1: originX = (int)(x - (width - 1) * 50 / zoom);
                    Z = -width + 1;
                    h = width; w = height;
                    break;
                case 2: originX = (int)(x - (width + height - 2) * 50 / zoom);
                    Z = width - height;
                    h = height; w = width;
                    break;
                case 3: originX = (int)(x - (height - 1) * 50 / zoom);
                    Z = height - 1;
                    h = width; w = height;
                    break;
            }

            //vertical lines are drawn first
            for (int i = 0; i < h; i++)
            {
                //a rhomb's face is drawn vertical line by vertical line
                rect1.X = Math.Max(originX + i * Dx, rect.X);
                rect1.Width = Math.Min((originX + (i + 1) * Dx), (rect.X + rect.Width)) - rect1.X;

                //only a part of a face is visible, so it's cut from the source texture respectively
                srcRect1.Width = (int)((float)(srcRect.Width * rect1.Width) / (float)rect.Width);
                srcRect1.X = (int)((float)((srcRect.Width) * (rect1.X - rect.X)) / (float)rect.Width);

                _z = z + ((Z + i) * 0.000025f);   //z offset changes with each new ordinate

                spriteBatch.Draw(texture, rect1, srcRect1, color, angle, origin, SpriteEffects.None, _z);
            }
            //then - horizontal ones
            for (int i = 0; h + i < h + w; i++)
            {
                //same, horizontally...
                rect1.X = Math.Max(originX + (h + i) * Dx, rect.X);
                rect1.Width = Math.Min((originX + (h + i + 1) * Dx), (rect.X + rect.Width)) - rect1.X;

                srcRect1.Width = (int)((float)(srcRect.Width * rect1.Width) / (float)rect.Width);
                srcRect1.X = (int)((float)(((rect1.X - rect.X) * srcRect.Width)) / (float)rect.Width);

                _z = z + ((Z + h - 1 - i) * 0.000025f);   //...and on different z value

                spriteBatch.Draw(texture, rect1, srcRect1, color, angle, origin, SpriteEffects.None, _z);
            }

            //parts of an original texture, that exceed rhomb's edges, are drawn separately
            rect1.X = rect.X;
            rect1.Width = originX - rect1.X;
            srcRect1.Width = (int)((float)(srcRect.Width * rect1.Width) / (float)rect.Width);
            srcRect1.X = (int)((float)(((rect1.X - rect.X) * srcRect.Width)) / (float)rect.Width);
            _z = z + (Z) * 0.000025f;

            spriteBatch.Draw(texture, rect1, srcRect1, color, angle, origin, SpriteEffects.None, _z);

            rect1.X = originX + (h + w) * Dx;
            rect1.Width = rect.X + rect.Width - rect1.X;
            srcRect1.Width = (int)((float)(srcRect.Width * rect1.Width) / (float)rect.Width);
            srcRect1.X = (int)((float)(((rect1.X - rect.X) * srcRect.Width)) / (float)rect.Width);
            _z = z + ((Z + h - 1 - w) * 0.000025f);

            spriteBatch.Draw(texture, rect1, srcRect1, color, angle, origin, SpriteEffects.None, _z);
        }
        /// <summary>
        /// Places the frame in destRect and ignores x, y, ox, oy and zoom for placement; bounds
        /// still shrinks by 20 / zoom. Overlay, blink and text are not drawn.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Rectangle destRect)
        {
            int orient = orientation % orientations;

            Rectangle srcRect = new Rectangle((frame % columns) * Width, (rows * orient + frame / columns) * Height, Width, Height), //rectangle of image in the texture
                      rect = destRect;                                                                                                //rectangle on the screen

            bounds = Utils.Shrink(rect, (int)(20 / zoom));

            Color opacity = Color.White;
            opacity.A = (byte)Opacity.Value;

            spriteBatch.Draw(texture, rect, srcRect, opacity, angle, origin, SpriteEffects.None, z);
        }

        /// <summary>
        /// Only the blink render target is created here, so it is the only resource released; the
        /// texture belongs to the content manager.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            if (disposing && blinkContents != null)
                blinkContents.Dispose();
        }
    }
}
