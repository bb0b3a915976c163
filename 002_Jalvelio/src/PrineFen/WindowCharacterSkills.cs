/*
 * Lists the active skills of one character in a selectable window, one row each with icon, name
 * and MP cost. Setting Character triggers Refresh, which rebuilds the skill list from the game's
 * database and sets the row count before the base window refreshes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using ValsaRel;

namespace PrineFen
{
    class WindowCharacterSkills : WindowSelectable
    {
        Character character;
        List<SkillData> skills;

        public Character Character
        {
            set
            {
                // Assigning the same character again does nothing, so a changed skill list needs
                // an explicit Refresh. Assigning null empties the list.
                if (character != value)
                {
                    character = value;
                    Refresh();
                }
            }
        }

        public WindowCharacterSkills(Game game, int x, int y)
            : base( game, x, y, 12+11*Window.TILE, 254, 12 + 11 * Window.TILE, 24, 1, 10, 14)
        {
            skills = new List<SkillData>();
            indicatorSize = 0;

            HideSelectionWhenNotActive();
        }

        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            int xx = (i % columns) * columnWidth;
            int yy = (i / columns) * rowHeight;
            SkillData skillData = skills[i];

            // The row's columns are the icon at x 12, the name at 38 (150 wide), the cost at 190
            // (48 wide, right-aligned) and the MP label at 240.
            Rectangle iconRectangle = new Rectangle(xx + 12, yy, 24, 24);
            Rectangle nameRectangle = new Rectangle(xx + 12 + 26, yy, 150, 24);
            Rectangle mpCostRectangle = new Rectangle(xx + 12 + 26 + 150 + 2, yy, 48, 24);
            Rectangle mpRectangle = new Rectangle(xx + 12 + 26 + 150 + 2 + 48 + 2, yy, 24, 24);

            spriteBatch.Draw(skillData.icon, iconRectangle, skillData.icon.Bounds, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, skillData.name, nameRectangle, Window.textColor, Window.textBorderColor, 0.1f);
            // The shared builder is emptied so the previous row's number is not kept.
            sb.Length = 0;
            sb.AppendNumber(skillData.mpCost);
            DrawText(spriteBatch, numbersFont, sb.ToString(), mpCostRectangle, Window.textColor, Window.textBorderColor, 0.1f, TextAlign.Right);
            DrawText(spriteBatch, font, GameValues.MP_NAME, mpRectangle, Color.DeepSkyBlue, Window.textBorderColor, 0.1f, TextAlign.Right);
        }

        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            base.DrawOnHeaderContents(spriteBatch);
            Rectangle rectangle = new Rectangle(0, 0, 120, 14);
            DrawText(spriteBatch, systemFont, "Skills", rectangle, systemColor, textBorderColor, 0.1f);
        }

        protected override int ItemCount()
        {
            return skills.Count;
        }

        public override void Refresh()
        {
            // Skills are rebuilt first so that base.Refresh sees the new item count.
            RefreshSkills();
            base.Refresh();
        }

        private void RefreshSkills()
        {
            skills.Clear();
            if (character != null)
            {
                List<int> ids = character.SkillIds(SkillCategory.Active);
                for (int i = 0; i < ids.Count; i++)
                    skills.Add(((Jalvelio)Game).db.SkillData(ids[i]));
            }
            // There is one row per skill, and the render target is remade once rows holds the new
            // count.
            rows = skills.Count;

            NewRenderTarget();
        }
    }
}
