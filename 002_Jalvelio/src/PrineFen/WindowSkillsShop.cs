/*
 * Lists the shop's skills of one category in a selectable window. Left and right page through
 * categories. When a character is set, each skill shows as acquired, affordable or greyed out. A
 * page change sets the new category, resets the row count, makes a new render target and calls
 * Refresh, which reloads the list from the database and rebuilds the title. Each row is drawn from
 * that list. With no character the window shows plain prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    class WindowSkillsShop : WindowSelectable
    {
        private List<SkillData> skillDataList;
        private int page;
        private int numPages;
        private Campaign campaign;
        private Character character;
        private int textMargin = 4;
        private SkillCategory category;

        public Character Character
        {
            set
            {
                character = value;
                Refresh();
            }
        }

        public SkillData Skill
        {
            get
            {
                // A negative Index means nothing is selected, so callers get null.
                if (Index < 0) { return null; }
                return skillDataList[Index];
            }
        }

        private int GUp
        {
            get
            {
                // Without a campaign the available points count as 0, which CanBuySkill then uses.
                if (campaign == null) { return 0; }
                return campaign.gup;
            }
        }

        // Constructor for buying skills
        public WindowSkillsShop(Game game, int x, int y, Campaign campaign, Character character)
            : base(game, x, y, 264, 416, 264, 32, 1, ((Jalvelio)game).db.ShopSkillData(SkillCategory.Simple).Count, 32)
        {
            this.character = character;
            this.campaign = campaign;
            this.category = SkillCategory.Simple;
            // Page p shows category value p + 1, so paging covers values 1 to numSkillCategories -
            // 1 and never reaches value 0.
            numPages = Utils.numSkillCategories - 1;
            page = 0;
            skillDataList = new List<SkillData>();
            Refresh();
        }

        // Update input
        protected override void UpdateInput()
        {
            if (Active)
            {
                if (Input.Repeat(Command.Left, playerIndex))
                {
                    // Adding numPages before the modulo keeps the result non-negative: with
                    // numPages 4, page 0 wraps to 3.
                    page = (page + numPages - 1) % (numPages);
                    category = (SkillCategory)(page + 1);
                    // The row count follows the new category before the render target is rebuilt
                    // and the list refilled.
                    rows = ((Jalvelio)Game).db.ShopSkillData(category).Count;
                    NewRenderTarget();
                    Refresh();
                }
                else if (Input.Repeat(Command.Right, playerIndex))
                {
                    page = (page + 1) % (numPages);
                    category = (SkillCategory)(page + 1);
                    rows = ((Jalvelio)Game).db.ShopSkillData(category).Count;
                    NewRenderTarget();
                    Refresh();
                }
                // Original call
                else { base.UpdateInput(); }
            }
        }

        // Bounds
        protected override void DrawOnHeaderContents(SpriteBatch spriteBatch)
        {
            Rectangle rectName = new Rectangle(64 + textMargin, 10, 114, 20);
            Rectangle rectCost = new Rectangle(184, 10, 80, 20);
            DrawText(spriteBatch, systemFont, "Name", rectName, systemColor, systemBorderColor, 0.1f);
            DrawText(spriteBatch, systemFont, "Cost", rectCost, systemColor, systemBorderColor, 0.1f, TextAlign.Right);
            DrawHLine(spriteBatch, headerHeight - 3);
        }
        protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i)
        {
            // Position comes from the item's column and row, e.g. with one column item 3 sits at y
            // = 3 * rowHeight.
            int x = (i % columns) * columnWidth;
            int y = (i / columns) * rowHeight;
            SkillData skillData = skillDataList[i];
            Rectangle iconRect = new Rectangle(x + 32, y, 32, rowHeight);
            Rectangle nameRect = new Rectangle(x + 64 + textMargin, y + 4, 114, 24);
            Rectangle costRect = new Rectangle(x + 184, y + 4, 54, 24);
            Rectangle upTagRect = new Rectangle(x + 240, y + 4, 24, 24);
            Rectangle acquiredRect = new Rectangle(x + 184, y + 4, 80, 24);
            // Stand by
            bool available = character == null || character.CanBuySkill(skillData, GUp);
            // Owned skills keep full colour even when they can no longer be bought.
            Color color = available || character.HasSkill(skillData) ? Color.White : disabledColor;
            Rectangle source = new Rectangle(0, 0, skillData.icon.Width, skillData.icon.Height);
            // Draw
            spriteBatch.Draw(skillData.icon, iconRect, source, color, 0, new Vector2(), SpriteEffects.None, 0.1f);
            DrawText(spriteBatch, font, skillData.name, nameRect, color, textBorderColor, 0.1f);
            // Shop mode
            if (character == null)
            {
                // Shop mode shows the raw cost in white with a khaki UP tag.
                DrawText(spriteBatch, numbersFont, skillData.upCost.ToString(), costRect, Color.White, textBorderColor, 0.1f, TextAlign.Right);
                DrawText(spriteBatch, font, "UP", upTagRect, Color.Khaki, textBorderColor, 0.1f);
            }
            // Field mode
            else
            {
                // Acquired
                if (character.HasSkill(skillData))
                {
                    // Owned skills show "Acquired" across the cost and tag area, and the item ends
                    // early.
                    DrawText(spriteBatch, font, "Acquired", acquiredRect, Color.Tomato, textBorderColor, 0.1f, TextAlign.Right);
                    return;
                }
                // Standard up
                Color costColor = available ? Color.White : disabledColor;
                sb.Length = 0;
                sb.AppendNumber(skillData.upCost);
                DrawText(spriteBatch, numbersFont, sb.ToString(), costRect, costColor, textBorderColor, 0.1f, TextAlign.Right);
                Color upTagColor = available ? Color.Khaki : disabledColor;
                DrawText(spriteBatch, font, "UP", upTagRect, upTagColor, textBorderColor, 0.1f);
            }
        }

        // Item count
        protected override int ItemCount()
        {
            return skillDataList.Count;
        }

        // Refresh
        public override void Refresh()
        {
            skillDataList.Clear();
            skillDataList.AddRange(((Jalvelio)Game).db.ShopSkillData(category));
            sb.Length = 0;
            sb.Append("<< ");
            // The title reads like "<< Simple>> ", with the category's enum name between the
            // markers.
            sb.Append(category);
            sb.Append(">> ");
            title = sb.ToString();
            base.Refresh();
        }
    }
}
