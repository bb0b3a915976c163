/*
 * Shows a short battle popup at a map position: a number, a text, an icon pair or a picture,
 * chosen by PopupAnimationType. The constructor sets the text, colours and duration for the type.
 * LoadContent loads the font and the one texture that type needs. Update advances an internal
 * millisecond clock to derive opacity, vertical drift and zoom. The owner then calls
 * UpdateScreenProperties to turn that drift and the map zoom into offsets, and Draw to render into
 * its SpriteBatch. Start rewinds the clock and Delay postpones it; ended/IsPlaying report
 * completion once the clock passes timeOffset + duration.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ValsaRel;

namespace PrineFen
{
    public class PopupAnimation : DrawableGameComponent
    {
        #region Class Variables (Many)

        /// <summary>
        /// Text for the fallback text branch of Draw. For Cast it holds a picture name instead, and
        /// for HPDamage, MPDamage, Exp and LevelUp the constructor overwrites it from value.
        /// </summary>
        private string text;
        /// <summary>
        /// Measured size of text in the font, set in LoadContent; the text branch of Draw scales it
        /// by 0.75 * fontZoom.
        /// </summary>
        private Vector2 size;
        private int value;
        private Character character;
        private State state;
        /// <summary>
        /// Second icon for StateAdd and the equipment damage types, picked in LoadContent from
        /// database tables.
        /// </summary>
        private Texture2D damageIcon;
        private int timeOffset;
        private int duration;
        private PopupAnimationType type;
        private SpriteFont font;
        private Color textColor, textBorderColor;

        /// <summary>
        /// Draw centres the popup at (x - ox, y - oy). yMovementOffset is the drift that Update
        /// computes and UpdateScreenProperties adds into oy.
        /// </summary>
        public int ox, oy, yMovementOffset;
        public float animationTic, mapZoom, fontZoom, imgZoom;
        /// <summary>
        /// Alpha from 0 to 255 computed in Update. Only the Cast picture and the text branch apply
        /// it; the icon branches draw fully opaque.
        /// </summary>
        private byte opacity;

        public int x, y;
        /// <summary>
        /// Integer view of the layer depth z, scaled by one million, so the default 220000 becomes
        /// depth 0.22.
        /// </summary>
        public int Z
        {
            set { z = ((float)value) / 1000000.0f; }

            get { return (int)(z * 1000000); }
        }
        /// <summary>
        /// time is the milliseconds accumulated by Update since construction or the last Start.
        /// </summary>
        protected float z, time;

        public bool ended;
        public bool IsPlaying { get { return !ended; } }

        /// <summary>
        /// Only the texture matching the type is loaded; the others stay null and Draw only touches
        /// the one for its own type.
        /// </summary>
        Texture2D counter, support, miss, dodged, picture;

        #endregion

        /// <summary>
        /// Creates a popup animation based on the type and descriptors
        /// </summary>
        /// <param name="game">The game object</param>
        /// <param name="type">The type of popup (damage, counter, etc)</param>
        /// <param name="value">The damage or heal value</param>
        /// <param name="text">The text string to write at the end of the animation, or for Cast the picture name to show (from the Pictures folder)</param>
        /// <param name="character">The character that these animations are regarding (for icons like counterattack, etc)</param>
        /// <param name="state">The actual state for buff/debuff effects</param>
        /// <param name="timeOffset">The delay in milliseconds after calling "start" in which the popup will actually show</param>
        public PopupAnimation(Game game, PopupAnimationType type, int value, string text = "", Character character = null, State state = null, int timeOffset = 0)
            : base(game)
        {
            this.type = type;
            this.value = value;
            this.timeOffset = timeOffset;
            this.character = character;
            this.state = state;
            this.text = text;
            Z = 220000;
            mapZoom = 1.0f;
            // Same formula as UpdateScreenProperties at zoom 1, so ox is -50 until the first
            // screen update.
            ox = (int)(-50 / mapZoom);
            ended = false;
            fontZoom = 1.0f;
            imgZoom = 1.0f;

            // Default lifetime for HPDamage, MPDamage, LevelUp and every type the switch below
            // leaves alone.
            duration = 1250;

            textColor = Color.White;
            textBorderColor = Color.Black;

            switch (type)
            {
                case PopupAnimationType.HPDamage:
                    // Zero or positive values keep the white default; a negative value is shown as
                    // its absolute value in light green, so -30 shows 30.
                    if (this.value >= 0) this.text = this.value.ToString();
                    else
                    {
                        textColor = Color.LightGreen;
                        this.text = Math.Abs(this.value).ToString();
                    }
                    break;
                case PopupAnimationType.MPDamage:
                    // Zero takes the else branch here and is drawn pink, unlike HPDamage where
                    // zero stays white.
                    if (this.value > 0)
                    {
                        textColor = Color.Purple;
                        this.text = this.value.ToString();
                    }
                    else
                    {
                        textColor = Color.Pink;
                        this.text = Math.Abs(this.value).ToString();
                    }
                    break;
                case PopupAnimationType.Miss:
                    duration = 750;
                    break;
                case PopupAnimationType.Dodged:
                    duration = 750;
                    break;
                case PopupAnimationType.Counterattack:
                    duration = 1000;
                    break;
                case PopupAnimationType.Support:
                    duration = 1000;
                    break;
                case PopupAnimationType.Exp:
                    duration = 850;
                    textColor = Color.Yellow;
                    this.text = this.value.ToString() + " EXP";
                    break;
                case PopupAnimationType.LevelUp:
                    textColor = Color.FromNonPremultiplied(255, 220, 0, 255);
                    textBorderColor = Color.DarkRed;
                    this.text = "Level " + this.value;
                    break;
                case PopupAnimationType.LevelUpEffect:
                    duration = 750;
                    break;
                // Cast keeps the text given by the caller, because LoadContent uses it as the
                // picture file name.
                case PopupAnimationType.Cast:
                    duration = 1750;   
                    break;
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            font = Game.Content.Load<SpriteFont>("Resources/Fonts/YikesImageFont");
            // Measured for every type, including Cast, where text is a picture name.
            size = font.MeasureString(text);

            if (type == PopupAnimationType.StateAdd)
            {
                // Picks a row of stateDmgIcons by the character's fill for this state. The column
                // is state.fill - 1, capped at the row's last index, so state.fill 5 on a row of 3
                // icons uses index 2. StateAdd therefore needs both character and state passed in.
                damageIcon = ((Jalvelio)Game).db.stateDmgIcons[character.battleStatus.GetStateFill(state.id)][Math.Min(((Jalvelio)Game).db.stateDmgIcons[character.battleStatus.GetStateFill(state.id)].Count - 1, state.fill - 1)];
            }
            else if ((type == PopupAnimationType.WeaponDamage) || (type == PopupAnimationType.ArmorDamage) ||
                (type == PopupAnimationType.ShieldDamage) || (type == PopupAnimationType.HelmetDamage))
            {
                switch (type)
                {
                    default: break;
                    case PopupAnimationType.WeaponDamage:
                        // The row is the weapon's health minus one and the column is health minus
                        // value, both floored at 0; health 3 and value 1 give row 2, column 2. The
                        // same rule applies to the other three slots below.
                        damageIcon = ((Jalvelio)Game).db.equipDmgIcons[Math.Max(0, character.Weapon.health - 1)][Math.Max(0, character.Weapon.health - value)];
                        break;
                    case PopupAnimationType.ArmorDamage:
                        damageIcon = ((Jalvelio)Game).db.equipDmgIcons[Math.Max(0, character.Armor.health - 1)][Math.Max(0, character.Armor.health - value)];
                        break;
                    case PopupAnimationType.ShieldDamage:
                        damageIcon = ((Jalvelio)Game).db.equipDmgIcons[Math.Max(0, character.Shield.health - 1)][Math.Max(0, character.Shield.health - value)];
                        break;
                    case PopupAnimationType.HelmetDamage:
                        damageIcon = ((Jalvelio)Game).db.equipDmgIcons[Math.Max(0, character.Helmet.health - 1)][Math.Max(0, character.Helmet.health - value)];
                        break;
                }
            }
            else if (type == PopupAnimationType.Counterattack)
            {
                counter = Game.Content.Load<Texture2D>("Resources/Pictures/counter");
            }
            else if (type == PopupAnimationType.Support)
            {
                support = Game.Content.Load<Texture2D>("Resources/Pictures/support");
            }
            else if (type == PopupAnimationType.Miss)
            {
                miss = Game.Content.Load<Texture2D>("Resources/Pictures/miss");
            }
            else if (type == PopupAnimationType.Dodged)
            {
                dodged = Game.Content.Load<Texture2D>("Resources/Pictures/dodged");
            }
            else if (type == PopupAnimationType.Cast)
            {
                // For Cast, text names a file under Resources/Pictures.
                picture = Game.Content.Load<Texture2D>("Resources/Pictures/" + text);
            }
        }

        /// <summary>
        /// Rewinds the clock only. timeOffset is kept, so any Delay already applied still holds.
        /// </summary>
        public void Start()
        {
            time = 0;
            ended = false;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float t = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            time += t;

            // After timeOffset + duration the popup is marked ended and the rest is skipped, so
            // opacity and offsets keep their last values.
            if (time > timeOffset + duration)
            {
                ended = true;
                return;
            }

            // i0 fades in over the first 200 ms after timeOffset, and i1 fades out over the last
            // 100 ms. With offset 0 and duration 1250, time 100 gives i0 = 0.5 and i1 clamped to
            // 1; time 1200 gives i0 = 1 and i1 = 0.5.
            float i0 = Math.Max(0, Math.Min(1.0f, (time - timeOffset) / 200f));
            float i1 = Math.Max(0, Math.Min(1.0f, 1.0f - (time - timeOffset - duration + 100) / 100f));
            // Before timeOffset, i0 clamps to 0, so opacity stays 0 during any delay.
            opacity = (byte)(255 * i1 * i0);
            float pos = 0;
            
            switch (type)
            {
                case PopupAnimationType.HPDamage:
                    if (value >= 0)
                    {
                        // The elapsed time is floored at 0.5 so the logarithm stays finite. The
                        // drift rises quickly, then slows: at 0.5 ms the offset is -81, at 100 ms
                        // it is -35 and at 1000 ms it is -15.
                        pos = Math.Max(0.5f, 1000 * (time - timeOffset) / (1000));
                        yMovementOffset = -75 + (int)(20 * Math.Log10(pos));
                        // The text grows from half size to full size in the first 100 ms.
                        fontZoom = Math.Min(1, 0.5f + (time - timeOffset) / 200);
                        // After 1150 ms the factor exceeds 1, so the number swells at the end; at
                        // 1250 ms it is about 1.67.
                        fontZoom *= Math.Max(1.0f, 2.0f * ((time - timeOffset - 1000) / (300)));
                    }
                    else
                    { 
                        // Healing numbers sink instead, from -35 to +15 over one second, and keep
                        // fontZoom at whatever it already was.
                        pos = Math.Min(1.0f, (time - timeOffset) / (1000));
                        yMovementOffset = -35 + (int)(50 * pos);
                    }
                    break;
                case PopupAnimationType.Exp:
                    fontZoom = 0.6f;

                    // The drift runs from -35 to -20 over 600 ms, then holds.
                    pos = Math.Min(1.0f, (time - timeOffset) / 600.0f);
                    yMovementOffset = -35 + (int)(15 * pos);
                    break;
                case PopupAnimationType.LevelUp:
                    // LevelUp moves twice as far as Exp, from -35 to -5 over 600 ms; LevelUpEffect
                    // covers the same distance in 400 ms.
                    pos = Math.Min(1.0f, (time - timeOffset) / 600.0f);
                    yMovementOffset = -35 + (int)(30 * pos);
                    break;
                case PopupAnimationType.LevelUpEffect:
                    fontZoom = 0.7f;
                    pos = Math.Min(1.0f, (time - timeOffset) / 400.0f);
                    yMovementOffset = -35 + (int)(30 * pos);
                    break;
                // These types use fixed offsets with no motion. Types with no case here, such as
                // MPDamage, keep their previous yMovementOffset and zooms.
                case PopupAnimationType.Miss:
                case PopupAnimationType.Dodged:
                    yMovementOffset = -80;
                    break;
                case PopupAnimationType.Support:
                case PopupAnimationType.Counterattack:
                    yMovementOffset = -15;
                    break;
                case PopupAnimationType.StateAdd:
                case PopupAnimationType.WeaponDamage:
                case PopupAnimationType.ArmorDamage:
                case PopupAnimationType.ShieldDamage:
                case PopupAnimationType.HelmetDamage:
                case PopupAnimationType.Equip:
                    yMovementOffset = -24;
                    break;
                case PopupAnimationType.Cast:
                    // The picture starts at 5x and shrinks linearly to 1x at 250 ms.
                    imgZoom = Math.Max(1.0f, 5.0f - 4.0f * ((time - timeOffset) / 250));
                    // In the last 200 ms the picture grows again, from 1x to 5x at the very end;
                    // with duration 1750 the growth starts at 1550 ms.
                    imgZoom *= Math.Max(1.0f, 5.0f * ((time - timeOffset - duration + 250) / (250)));
                    break;
            }
        }

        /// <summary>
        /// oy is rebuilt only here from yMovementOffset, so the drift shows only if this runs after
        /// Update. Zoom 2 with drift -35 gives ox = -25 and oy = 15.
        /// </summary>
        public void UpdateScreenProperties(int x, int y, float zoom)
        {
            this.x = x;
            this.y = y;
            mapZoom = zoom;
            ox = (int)(-50 / zoom);
            oy = (int)(100 / zoom) + yMovementOffset;
        }

        /// <summary>
        /// Draws nothing until the clock reaches timeOffset. It does not check ended itself.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (time >= timeOffset)
            {
                if (type == PopupAnimationType.Cast)
                {
                    // The picture is centred on (x - ox, y - oy) and scaled by imgZoom, with
                    // opacity applied through the tint's alpha.
                    Rectangle rect = new Rectangle(x - ox - (int)(0.5f * picture.Bounds.Width * imgZoom), y - oy - (int)(0.5f * picture.Bounds.Height * imgZoom), (int)(picture.Bounds.Width * imgZoom), (int)(picture.Bounds.Height * imgZoom));
                    Color color = Color.White;
                    color.A = opacity;
                    spriteBatch.Draw(picture, rect, picture.Bounds, color, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else if (type == PopupAnimationType.StateAdd)
                {
                    // Two 24x24 icons are placed side by side, meeting at the centre point: the
                    // state icon on the left and its damage icon on the right.
                    Rectangle rect0 = new Rectangle(x - ox - 24, y - oy - 12, 24, 24);
                    Rectangle rect1 = new Rectangle(x - ox, y - oy - 12, 24, 24);

                    spriteBatch.Draw(state.icon, rect0, state.icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                    spriteBatch.Draw(damageIcon, rect1, damageIcon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else if (type == PopupAnimationType.WeaponDamage)
                {
                    Rectangle rect0 = new Rectangle(x - ox - 24, y - oy - 12, 24, 24);
                    Rectangle rect1 = new Rectangle(x - ox, y - oy - 12, 24, 24);

                    spriteBatch.Draw(character.Weapon.Icon, rect0, character.Weapon.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                    spriteBatch.Draw(damageIcon, rect1, damageIcon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else if (type == PopupAnimationType.ArmorDamage)
                {
                    Rectangle rect0 = new Rectangle(x - ox - 24, y - oy - 12, 24, 24);
                    Rectangle rect1 = new Rectangle(x - ox, y - oy - 12, 24, 24);

                    spriteBatch.Draw(character.Armor.Icon, rect0, character.Armor.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                    spriteBatch.Draw(damageIcon, rect1, damageIcon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else if (type == PopupAnimationType.ShieldDamage)
                {
                    Rectangle rect0 = new Rectangle(x - ox - 24, y - oy - 12, 24, 24);
                    Rectangle rect1 = new Rectangle(x - ox, y - oy - 12, 24, 24);

                    spriteBatch.Draw(character.Shield.Icon, rect0, character.Shield.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                    spriteBatch.Draw(damageIcon, rect1, damageIcon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else if (type == PopupAnimationType.HelmetDamage)
                {
                    Rectangle rect0 = new Rectangle(x - ox - 24, y - oy - 12, 24, 24);
                    Rectangle rect1 = new Rectangle(x - ox, y - oy - 12, 24, 24);

                    spriteBatch.Draw(character.Helmet.Icon, rect0, character.Helmet.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                    spriteBatch.Draw(damageIcon, rect1, damageIcon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else if (type == PopupAnimationType.Equip)
                {
                    // The weapon icon sits 48 px left of centre, and its name fills a 144 px box
                    // starting 24 px left of centre.
                    Rectangle rect0 = new Rectangle(x - ox - 48, y - oy - 12, 24, 24);
                    Rectangle rect1 = new Rectangle(x - ox - 24, y - oy - 12, 144, 24);

                    spriteBatch.Draw(character.Weapon.Icon, rect0, character.Weapon.Icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                    Utils.DrawTextShadowed(spriteBatch, rect1, character.Weapon.Name(), font, Color.White, Color.Black, z);
                }
                else if (type == PopupAnimationType.Counterattack)
                {
                    // An 84x30 picture centred on the popup point; the three branches below use
                    // the same box.
                    Rectangle rect = new Rectangle(x - ox - 42, y - oy - 15, 84, 30);

                    spriteBatch.Draw(counter, rect, counter.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else if (type == PopupAnimationType.Support)
                {
                    Rectangle rect = new Rectangle(x - ox - 42, y - oy - 15, 84, 30);

                    spriteBatch.Draw(support, rect, support.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else if (type == PopupAnimationType.Miss)
                {
                    Rectangle rect = new Rectangle(x - ox - 42, y - oy - 15, 84, 30);

                    spriteBatch.Draw(miss, rect, miss.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else if (type == PopupAnimationType.Dodged)
                {
                    Rectangle rect = new Rectangle(x - ox - 42, y - oy - 15, 84, 30);

                    spriteBatch.Draw(dodged, rect, dodged.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, z);
                }
                else
                {
                    // The text box is the measured size scaled by 0.75 * fontZoom and centred.
                    // DrawTextShadowed fits the text into it.
                    float w = fontZoom * 0.75f * size.X;
                    float h = fontZoom * 0.75f * size.Y;
                    Rectangle rect = new Rectangle(x - ox - (int)(0.5 * w), y - oy - (int)(0.5 * h), (int)w, (int)h);
                    // Writes the alpha into the colour fields themselves; each Draw sets it again
                    // from the current opacity.
                    textBorderColor.A = opacity;
                    textColor.A = opacity;
                    Utils.DrawTextShadowed(spriteBatch, rect, text, font, textColor, textBorderColor, z);
                }
            }
        }

        /// <summary>
        /// Moves both the start and the end later by amount milliseconds, since the end is
        /// timeOffset + duration. A negative amount brings them earlier.
        /// </summary>
        public void Delay(int amount)
        {
            timeOffset += amount;
        }
    }
}
