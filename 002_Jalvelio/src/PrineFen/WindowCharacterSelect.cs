/*
 * Lists the party members one per row as selectable entries, each showing face, rank star, name,
 * class, level, UP, and HP and MP bars with their numbers. The Character property maps the cursor
 * index back to a party member. Refresh resizes the list when the party's size changes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ValsaRel;

namespace PrineFen
{
    class WindowCharacterSelect : WindowSelectable
    {
        /// <summary>
        /// Gives null when the cursor index lies outside the party, for example -1.
        /// </summary>
        public Character Character
        {
            get
            {
                if (Index > -1 && Index < party.characters.Count)
                    return party.characters[Index];
                else
                    return null;
            }
        }
        
        Party party;
        Texture2D barHP, barMP, barBG;
        Texture2D[] rank;

        /// <summary>
        /// The row count comes from the party size at construction; Refresh must be called to
        /// follow later changes.
        /// </summary>
        public WindowCharacterSelect(Game game, int x, int y, Party party)
            : base(game, x, y, 320, 384, 320, 48, 1, party.characters.Count, 0)
        {
            this.party = party;
            title = "FORMATION";
            HideCursor();
            HideIndicatorWhenNotActive();
        }
        protected override void LoadContent()
        {
            base.LoadContent();

            barHP = Game.Content.Load<Texture2D>("Resources/Pictures/bar_hp");
            barMP = Game.Content.Load<Texture2D>("Resources/Pictures/bar_mp");
            barBG = Game.Content.Load<Texture2D>("Resources/HUD/Battle/bar_bg");
            // rank is indexed directly by character.rank, so ranks must lie from 0 to 3.
            rank = new Texture2D[4];
            rank[0] = Game.Content.Load<Texture2D>("Resources/Pictures/star_1");
            rank[1] = Game.Content.Load<Texture2D>("Resources/Pictures/star_2");
            rank[2] = Game.Content.Load<Texture2D>("Resources/Pictures/star_3");
            rank[3] = Game.Content.Load<Texture2D>("Resources/Pictures/star_4");
        }
        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // With one column, i % ColumnCount is always 0, so x is just past the indicator area
            // and y is i rows down.
            int x = indicatorSize + columnWidth * (i % ColumnCount);
            int y = rowHeight * (i / ColumnCount);
            Character character = party.characters[i];

            // The panel is blue only for the cursor row while the window is active; other rows,
            // and every row of an inactive window, get the brown panel.
            DrawFrame(spriteBatch, new Rectangle(x, y, columnWidth - indicatorSize, rowHeight), Active && i == Index ? skinTransparentBluePanel : skinTransparentBrownPanel);

            Rectangle rectFace = new Rectangle(x + 4, y + 4, 40, 40);
            Rectangle rectRank = new Rectangle(x + 4, y + 4, 40, 10);
            Rectangle rectLevel = new Rectangle(x + 4, y + 28, 16, 16);
            Rectangle rectLevelNumber = new Rectangle(x + 20, y + 26, 24, 20);
            Rectangle rectName = new Rectangle(x + 48, y + 6, 100, 20);
            Rectangle rectClass = new Rectangle(x + 48, y + 28, 80, 16);
            Rectangle rectUpSymbol = new Rectangle(x + 150, y + 6, 30, 18);
            Rectangle rectUp = new Rectangle(x + 140, y + 24, 40, 24);
            Rectangle rectHP = new Rectangle(x + 184, y + 4, 100, 18);
            Rectangle rectMP = new Rectangle(x + 184, y + 24, 100, 18);
            
            // Members not selected for battle have their face dimmed.
            Color color = character.selectedForBattle ? Color.White : disabledColor128;
            spriteBatch.Draw(character.Face, rectFace, new Rectangle(0, 0, character.Face.Width, character.Face.Height), color, 0, new Vector2(0, 0), SpriteEffects.None, 0.1f);
            // Every star texture is drawn with the first star's bounds as its source rectangle.
            spriteBatch.Draw(rank[character.rank], rectRank, rank[0].Bounds, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.15f);

            // The cursor row's text uses selectedTextColor even when the window is inactive; the
            // name and the class share this color.
            color = i == Index ? selectedTextColor : character.selectedForBattle ? textColor : disabledColor128;
            DrawText(spriteBatch, font, character.name, rectName, color, textBorderColor, 0.10f);

            // The bar fills the lower half of the 18 px HP area, 9 px high and starting 9 px down,
            // while the numbers are drawn over the full area.
            Rectangle barRect = rectHP;
            Rectangle barCrop = barHP.Bounds;
            // Source crop and destination width are scaled by the same HP / MaxHP ratio, so the
            // texture is cut off rather than squeezed: at 50 of 200 HP a 100 px bar draws 25 px.
            barCrop.Width = (int)(barCrop.Width * ((float)character.HP / (float)character.MaxHP));
            barRect.Height /= 2;
            barRect.Y += barRect.Height;
            spriteBatch.Draw(barBG, barRect, barBG.Bounds, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.04f);
            barRect.Width = (int)(barRect.Width * ((float)character.HP / (float)character.MaxHP));
            spriteBatch.Draw(barHP, barRect, barCrop, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.05f);
            // Dead members show their current HP and MP values in the dimmed color.
            Color valueColor = character.IsDead ? disabledColor128 : Color.Orange;
            // "/MaxHP" is right-aligned in the area less 2 px; the current HP is right-aligned in
            // half of that width, so with a width of 98 the HP value ends 49 px in, just left of
            // the slash text.
            Rectangle rect = rectHP;
            rect.Width -= 2;
            // sb is cleared before each use because every number drawn here shares it.
            sb.Length = 0;
            sb.Append("/");
            sb.AppendNumber(character.MaxHP);
            DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.10f, TextAlign.Right);
            rect.Width /= 2;
            sb.Length = 0;
            sb.AppendNumber(character.HP);          
            DrawText(spriteBatch, numbersFont, sb.ToString(), rect, valueColor, textBorderColor, 0.10f, TextAlign.Right);


            // Same layout as the HP bar, using MP, MaxMP and the MP bar texture.
            barRect = rectMP;
            barCrop = barMP.Bounds;
            barCrop.Width = (int)(barCrop.Width * ((float)character.MP / (float)character.MaxMP));
            barRect.Height /= 2;
            barRect.Y += barRect.Height;
            spriteBatch.Draw(barBG, barRect, barBG.Bounds, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.04f);
            barRect.Width = (int)(barRect.Width * ((float)character.MP / (float)character.MaxMP));
            spriteBatch.Draw(barMP, barRect, barCrop, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.05f);
            valueColor = character.IsDead ? disabledColor128 : Color.DeepSkyBlue;
            rect = rectMP;
            rect.Width -= 2;
            sb.Length = 0;
            sb.Append("/");
            sb.AppendNumber(character.MaxMP);
            DrawText(spriteBatch, numbersFont, sb.ToString(), rect, textColor, textBorderColor, 0.10f, TextAlign.Right);
            rect.Width /= 2;
            sb.Length = 0;
            sb.AppendNumber(character.MP);
            DrawText(spriteBatch, numbersFont, sb.ToString(), rect, valueColor, textBorderColor, 0.10f, TextAlign.Right);

            DrawText(spriteBatch, font, character.characterClass.name, rectClass, color, textBorderColor, 0.10f);

            DrawText(spriteBatch, font, "Lv", rectLevel, systemColor, textBorderColor, 0.15f);
            sb.Length = 0;
            sb.AppendNumber(character.level);
            DrawText(spriteBatch, numbersFont, sb.ToString(), rectLevelNumber, textColor, textBorderColor, 0.15f, TextAlign.Right);

            DrawText(spriteBatch, font, "UP", rectUpSymbol, Color.Khaki, textBorderColor, 0.10f, TextAlign.Right);
            sb.Length = 0;
            sb.AppendNumber(character.up);
            DrawText(spriteBatch, numbersFont, sb.ToString(), rectUp, textColor, textBorderColor, 0.10f, TextAlign.Right);
        }

        protected override int ItemCount()
        {
            return party.characters.Count;
        }
        /// <summary>
        /// Sets the row count to the current party size before the base refresh, then asks for a
        /// new render target after the row count changes.
        /// </summary>
        public override void Refresh()
        {
            rows = party.characters.Count;
            base.Refresh();
            NewRenderTarget();
        }
    }
}
