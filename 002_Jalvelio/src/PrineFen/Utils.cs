/*
 * Collects static drawing and layout helpers: text fitted into a rectangle (plain, outlined or
 * shadowed), word wrapping and line counting, and enum names and values read by reflection. It
 * also shrinks rectangles, hit-tests points, darkens colours and clamps magnitudes. The text
 * helpers share one rule: text is never enlarged. It shrinks to fit the rectangle's height and is
 * squeezed horizontally if it is still too wide. StringBuilderExtensions appends integers through
 * a shared char buffer instead of building a string.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;
using System.Reflection;

namespace PrineFen
{
    class Utils
    {
        /// <summary>
        /// These counts come from public static fields, which for an enum are exactly its members.
        /// </summary>
        public static int numSkillCategories = GetNames(typeof(ValsaRel.SkillCategory)).Length;
        public static int numPartyControls = GetNames(typeof(PartyControl)).Length;
        public static int numLocationTypes = GetNames(typeof(LocationType)).Length;
        /// <summary>
        /// The horizontal and vertical scales are independent. For example, 200×40 text in a 100×20
        /// rect gets a scale of 0.5 on both axes. In a 50×20 rect the width scale drops to 0.25
        /// while the height scale stays 0.5. The text is placed at the rect's top-left corner.
        /// </summary>
        public static void DrawText(SpriteBatch spriteBatch, Rectangle destRect, string text, SpriteFont font, Color textColor, float z)
        {
            Vector2 textSize = font.MeasureString(text);
            float heightZoom = Math.Min(1, destRect.Height / textSize.Y);
            float widthZoom = Math.Min(heightZoom, destRect.Width / textSize.X);
            spriteBatch.DrawString(font, text, new Vector2(destRect.X, destRect.Y), textColor, 0, Vector2.Zero, new Vector2(widthZoom, heightZoom), SpriteEffects.None, z);
        }

        /// <summary>
        /// The alignment offset uses the height scale. For example, 60-wide text at zoom 1 in a
        /// 100-wide rect moves right by 20 for Center and by 40 for Right.
        /// </summary>
        public static void DrawTextBordered(SpriteBatch spriteBatch, Rectangle destRect, string text, SpriteFont font, Color textColor, Color borderColor, float z, TextAlign textAlign)
        {
            Vector2 textSize = font.MeasureString(text);
            float heightZoom = Math.Min(1, destRect.Height / textSize.Y);
            if (textAlign == TextAlign.Center) destRect.X += (int)(0.5 * (destRect.Width - textSize.X * heightZoom));
            if (textAlign == TextAlign.Right) destRect.X += (int)(destRect.Width - textSize.X * heightZoom);

            DrawTextBordered(spriteBatch, destRect, text, font, textColor, borderColor, z);
        }
        /// <summary>
        /// The text is centred vertically and drawn four times in borderColor, offset one pixel
        /// diagonally each way. It is then drawn once in textColor at a slightly higher layer
        /// depth, so it sorts above the outline when the batch sorts by depth.
        /// </summary>
        public static void DrawTextBordered(SpriteBatch spriteBatch, Rectangle destRect, string text, SpriteFont font, Color textColor, Color borderColor, float z)
        {
            Vector2 textSize = font.MeasureString(text);
            float heightZoom = Math.Min(1, destRect.Height / textSize.Y);
            // Vertical centring example: a 30-high rect with 20-high text at zoom 1 moves down by
            // 5.
            destRect.Y += (int)(0.5 * (destRect.Height - textSize.Y * heightZoom));

            //Draw Border
            spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y - 1), borderColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z);
            spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y + 1), borderColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z);
            spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y - 1), borderColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z);
            spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y + 1), borderColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z);

            //Draw Foreground
            spriteBatch.DrawString(font, text, new Vector2(destRect.X, destRect.Y), textColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z + 0.0000001f);
        }

        /// <summary>
        /// Works like the outlined version, but first draws a copy of the text two pixels down and
        /// right as a shadow.
        /// </summary>
        public static void DrawTextShadowed(SpriteBatch spriteBatch, Rectangle destRect, string text, SpriteFont font, Color textColor, Color borderColor, float z)
        {
            Vector2 textSize = font.MeasureString(text);
            float heightZoom = Math.Min(1, destRect.Height / textSize.Y);
            destRect.Y += (int)(0.5 * (destRect.Height - textSize.Y * heightZoom));

            //Draw Border
            Color temp = borderColor;
            // An alpha of 128 makes the shadow about half opaque. Color is a struct, so this
            // change touches only the local copy, and temp restores full alpha for the outline.
            borderColor.A = 128;
            spriteBatch.DrawString(font, text, new Vector2(destRect.X + 2, destRect.Y + 2), borderColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z);
            borderColor = temp;
            spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y - 1), borderColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z);
            spriteBatch.DrawString(font, text, new Vector2(destRect.X - 1, destRect.Y + 1), borderColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z);
            spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y - 1), borderColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z);
            spriteBatch.DrawString(font, text, new Vector2(destRect.X + 1, destRect.Y + 1), borderColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z);

            //Draw Foreground
            spriteBatch.DrawString(font, text, new Vector2(destRect.X, destRect.Y), textColor, 0, Vector2.Zero, new Vector2(Math.Min(heightZoom, destRect.Width / textSize.X), heightZoom), SpriteEffects.None, z + 0.0000001f);
        }

         /// <summary>
         /// Reads every public static field of the type. For an enum these are its members, so the
         /// array length equals the member count.
         /// </summary>
         public static string[] GetNames(Type enumType)
        {
 
            FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            string[] v = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
                v[i] = fields[i].Name;
            return v;
        }
        /// <summary>
        /// Each field value is cast to T. T must be a type the boxed value can be unboxed to,
        /// otherwise the cast throws InvalidCastException.
        /// </summary>
        public static T[] GetValues<T>(Type enumType)
        {

            FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            T[] v = new T[fields.Length];
            for (int i = 0; i < fields.Length; i++)
                v[i] = (T)fields[i].GetValue(null);
            return v;
        }
         /// <summary>
         /// The unboxing to int works for enums whose underlying type is int; other underlying
         /// types such as byte throw.
         /// </summary>
         public static int[] GetEnumInts<T>(Type enumType)
        {

            FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            int[] v = new int[fields.Length];
            for (int i = 0; i < fields.Length; i++)
                v[i] = (int)fields[i].GetValue(null);
            return v;
        }

        /// <summary>
        /// Insets every edge by pixel. For example, (0,0,100,50) with 5 gives (5,5,90,40). A
        /// negative value grows the rectangle.
        /// </summary>
        public static Rectangle Shrink(Rectangle rect, int pixel)
        {
            Rectangle ret = rect;
            ret.X += pixel;
            ret.Y += pixel;
            ret.Width -= 2 * pixel;
            ret.Height -= 2 * pixel;
            return ret;
        }

        /// <summary>
        /// Returns a 25×50 box scaled by 1/zoom and centred on rect's centre. For example, zoom 0.5
        /// gives a 50×100 box starting 25 left of and 50 above the centre.
        /// </summary>
        public static Rectangle ShrinkToChar(Rectangle rect, float zoom)
        {
            Point center = rect.Center;
            Rectangle ret = new Rectangle(center.X - (int)(12.5 / zoom), center.Y - (int)(25 / zoom), (int)(25 / zoom), (int)(50 / zoom));
            return ret;
        }

        /// <summary>
        /// Greedy wrap: words are appended while the line width plus the word stays below
        /// maxLineWidth; otherwise a newline goes before the word. Every word keeps a trailing
        /// space, and that space counts toward the width. A word wider than the limit still gets
        /// its own line. If the first word does not fit, the result begins with a newline.
        /// </summary>
        public static string WrapText(SpriteFont spriteFont, string text, float maxLineWidth)
        {
            string[] words = text.Split(' ');
            StringBuilder sb = new StringBuilder();
            float lineWidth = 0f;
            float spaceWidth = spriteFont.MeasureString(" ").X;
            foreach (string word in words)
            {
                Vector2 size = spriteFont.MeasureString(word);
                if (lineWidth + size.X < maxLineWidth)
                {
                    sb.Append(word + " ");
                    lineWidth += size.X + spaceWidth;
                }
                else
                {
                    sb.Append("\n" + word + " ");
                    lineWidth = size.X + spaceWidth;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Makes the same decisions as WrapText and counts the lines, starting at 1. The two
        /// methods must change together to agree.
        /// </summary>
        public static int NumWrappedLines(SpriteFont spriteFont, string text, float maxLineWidth)
        {
            string[] words = text.Split(' ');
            float lineWidth = 0f;
            float spaceWidth = spriteFont.MeasureString(" ").X;
            int numLines = 1;
            foreach (string word in words)
            {
                Vector2 size = spriteFont.MeasureString(word);
                if (lineWidth + size.X < maxLineWidth)
                {
                    lineWidth += size.X + spaceWidth;
                }
                else
                {
                    numLines++;
                    lineWidth = size.X + spaceWidth;
                }
            }
            return numLines;
        }
        /// <summary>
        /// Blends toward black by opacity/255 and keeps the original alpha. Black's RGB are 0, so
        /// only the scaled colour remains. For example, R 200 with opacity 64 gives 200*191/255 =
        /// 149.
        /// </summary>
        public static Color MixOverlay(Color color, byte opacity)
        {
            Color mix = Color.Black;
            mix.A = opacity;
            Color ret = new Color((color.R * (255 - mix.A) + mix.R * mix.A) / 255,
                (color.G * (255 - mix.A) + mix.G * mix.A) / 255,
                (color.B * (255 - mix.A) + mix.B * mix.A) / 255,
                color.A);
            return ret;
        }

        /// <summary>
        /// The left and top edges are inclusive; the right and bottom edges are exclusive. With
        /// r=(10,10,5,5), x values 10 to 14 are inside and 15 is outside.
        /// </summary>
        public static bool IsInside(Rectangle r, Point p)
        {
            return (p.X >= r.X && p.X < r.X + r.Width &&
                p.Y >= r.Y && p.Y < r.Y + r.Height);
        }

        /// <summary>
        /// Clamps |x| into [min,max] while keeping its sign. For example, (-7,2,5) gives -5 and
        /// (0.5,2,5) gives 2. An x of 0 returns 0, because Math.Sign(0) is 0.
        /// </summary>
        public static float LimitMagnitude(float x, float min, float max)
        {
            if (Math.Abs(x) > max) return Math.Sign(x) * max;
            if (Math.Abs(x) < min) return Math.Sign(x) * min;
            return x;
        }
    }

    //The whole reason for this is GC issues, since this one doesn't call ToString.
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Eleven chars hold ten digits plus a minus sign. The buffer is shared by every call, and
        /// each call copies its digits into sb before returning.
        /// </summary>
        static char[] numberBuffer = new char[11];

        // Appends a decimal number to a StringBuilder, without GC allocation.
        public static StringBuilder AppendNumber(this StringBuilder sb, int number)
        {
            bool isNegative = number < 0;

            if (isNegative)
                number = -number;

            int index = numberBuffer.Length;

            // Digits are written right to left from the buffer's end, and do-while ensures that 0
            // still yields "0". For example, -305 fills '5','0','3', then '-', and the last four
            // chars are appended.
            do
            {
                numberBuffer[--index] = (char)('0' + (number % 10));

                number /= 10;
            }
            while (number > 0);

            if (isNegative)
                numberBuffer[--index] = '-';

            sb.Append(numberBuffer, index, numberBuffer.Length - index);

            return sb;
        }
    }

}
