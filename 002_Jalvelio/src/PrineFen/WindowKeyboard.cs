/*
 * Provides an on-screen keyboard that edits a text string with a movable cursor. It holds 80 keys.
 * Indices 0 to 75 insert a character, with the blank keys inserting a space; 76 clears the text,
 * 77 deletes before the cursor, 78 deletes at the cursor, and 79 is the OK key that callers detect
 * through OnOk. UpdateInput edits text and cursorPosition on A, moves the cursor with LB and RB,
 * and otherwise hands navigation to the base class. The header shows the text, masked with
 * asterisks unless plainText is set, plus a blinking cursor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrineFen
{
    class WindowKeyboard : WindowSelectable
    {
        List<String> keys;
        const int size = 40;

        String text;
        public bool plainText;
        private int cursorPosition;
        /// <summary>
        /// Setting Text moves the cursor to the end and redraws the header, so callers can prefill
        /// the field.
        /// </summary>
        public String Text
        {
            get { return text; }
            set { text = value; cursorPosition = text.Length; RefreshHeader(); }
        }
        /// <summary>
        /// True when the selection is on the last key, the OK key, which UpdateInput itself takes
        /// no action on.
        /// </summary>
        public bool OnOk
        {
            get { return Index == ItemCount() - 1; }
        }

        protected SpriteFont monoSpaceFont;

        public WindowKeyboard(Game game, int x, int y)
            : base(game, x, y, 400, 360, size, size, 10, 8, 40)
        {
            keys = new List<String>();
            keys.Add("0");
            keys.Add("1");
            keys.Add("2");
            keys.Add("3");
            keys.Add("4");
            keys.Add("5");
            keys.Add("6");
            keys.Add("7");
            keys.Add("8");
            keys.Add("9");
            keys.Add("A");
            keys.Add("B");
            keys.Add("C");
            keys.Add("D");
            keys.Add("E");
            keys.Add("F");
            keys.Add("G");
            keys.Add("H");
            keys.Add("I");
            keys.Add("J");
            keys.Add("K");
            keys.Add("L");
            keys.Add("M");
            keys.Add("N");
            keys.Add("O");
            keys.Add("P");
            keys.Add("Q");
            keys.Add("R");
            keys.Add("S");
            keys.Add("T");
            keys.Add("U");
            keys.Add("V");
            keys.Add("W");
            keys.Add("X");
            keys.Add("Y");
            keys.Add("Z");
            keys.Add(" ");
            keys.Add(" ");
            keys.Add(" ");
            keys.Add(" ");
            keys.Add("a");
            keys.Add("b");
            keys.Add("c");
            keys.Add("d");
            keys.Add("e");
            keys.Add("f");
            keys.Add("g");
            keys.Add("h");
            keys.Add("i");
            keys.Add("j");
            keys.Add("k");
            keys.Add("l");
            keys.Add("m");
            keys.Add("n");
            keys.Add("o");
            keys.Add("p");
            keys.Add("q");
            keys.Add("r");
            keys.Add("s");
            keys.Add("t");
            keys.Add("u");
            keys.Add("v");
            keys.Add("w");
            keys.Add("x");
            keys.Add("y");
            keys.Add("z");
            keys.Add("@");
            keys.Add(".");
            keys.Add("/");
            keys.Add("-");
            keys.Add(" ");
            keys.Add(" ");
            keys.Add(" ");
            keys.Add(" ");
            keys.Add(" ");
            keys.Add(" ");
            // Keys 76 to 79 are command keys; their indices, not their glyphs, decide what
            // UpdateInput does.
            keys.Add(new String('␡', 1));
            keys.Add(new String('⌫', 1));
            keys.Add(new String('⌦', 1));
            keys.Add(new String('⎆', 1));

            indicatorSize = 0;
            title = "INPUT";
            HideSelectionWhenNotActive();
            text = "";
            plainText = true;
            cursorPosition = 0;
            Z += 10000;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
            pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");
            monoSpaceFont = Game.Content.Load<SpriteFont>("Resources/Fonts/MonoSpaceFont");
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Flags the header for a redraw every frame so the cursor blink driven by oscillator
            // is shown.
            refreshHeaderFlag = true;
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            base.DrawOnHeaderContents(spriteBatch);
            Rectangle rect = new Rectangle(0, 0, 400, size);
            DrawFrame(spriteBatch, rect, skinTransparentBrownPanel);

            rect = new Rectangle(8, 2, size * 10 - 16, size - 4);

            // sb is reused and cleared before each string is built; the masked text has one
            // asterisk per character.
            sb.Length = 0;
            for(int i = 0; i < text.Length; i++)
            {
                    sb.Append("*");
            }
            String maskedText = sb.ToString();
            String shownText = plainText ? text : maskedText;

            Utils.DrawTextBordered(spriteBatch, rect, shownText, monoSpaceFont, textColor, textBorderColor, 0.1f);

            // The cursor is a second string of spaces ending in an underscore, drawn over the
            // text. It lines up only because the font is monospaced, so a cursor at 3 draws "   _"
            // under the fourth character.
            sb.Length = 0;
            for (int i = 0; i < cursorPosition; i++)
            {
                sb.Append(" ");
            }
            sb.Append("_");
            String cursoredText = sb.ToString();

            if(oscillator > 0)
                Utils.DrawTextBordered(spriteBatch, rect, cursoredText, monoSpaceFont, textColor, textBorderColor, 0.15f);
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int x = columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);
            Rectangle rect = new Rectangle(x, y, size, size);

            // Character keys use the monospace font; the four command keys use symbolsFont.
            if(i < 76)
                Utils.DrawTextBordered(spriteBatch, rect, keys[i], monoSpaceFont, textColor, textBorderColor, 0.1f, TextAlign.Center);
            else
                Utils.DrawTextBordered(spriteBatch, rect, keys[i], symbolsFont, textColor, textBorderColor, 0.1f, TextAlign.Center);
        }

        protected override void UpdateInput()
        {
            // An inactive keyboard ignores all input, including base navigation.
            if (Active)
            {
                if (Input.Repeat(Command.A))
                {
                    if (Index < 76)
                    {
                        // Inserting at the cursor and advancing it keeps typed characters in
                        // order: "ac" with the cursor at 1, plus "b", gives "abc" with the cursor
                        // at 2.
                        text = text.Insert(cursorPosition, keys[Index]);
                        cursorPosition++;
                        RefreshHeader();
                    }

                    if (Index == 76)
                    {
                        text = "";
                        cursorPosition = 0;
                        RefreshHeader();
                    }

                    // Backspace needs a character to the left of the cursor: "abc" with the cursor
                    // at 2 becomes "ac" with the cursor at 1.
                    if (Index == 77 && cursorPosition > 0)
                    {
                        text = text.Remove(cursorPosition - 1, 1);
                        cursorPosition--;
                        RefreshHeader();
                    }

                    // Forward delete removes the character under the cursor and leaves the cursor
                    // where it is; at the end of the text it does nothing.
                    if (Index == 78 && cursorPosition < text.Length)
                    {
                        text = text.Remove(cursorPosition, 1);
                        RefreshHeader();
                    }
                }
                else if(Input.Repeat(Command.LB))
                {
                    // LB and RB keep the cursor within 0..text.Length. Navigation falls through to
                    // the base class only on frames where none of A, LB or RB repeated.
                    cursorPosition = Math.Max(0, cursorPosition - 1);
                }
                else if (Input.Repeat(Command.RB))
                {
                    cursorPosition = Math.Min(text.Length, cursorPosition + 1);
                }
                else
                {
                    base.UpdateInput();
                }
            }
        }

        protected override int ItemCount()
        {
            return keys.Count();
        }
    }
}
