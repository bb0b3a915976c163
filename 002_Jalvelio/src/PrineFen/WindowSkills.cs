using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValsaRel;

namespace PrineFen {
  /// <summary>
  /// One page per skill category; Left and Right cycle through the pages.
  /// </summary>
  class WindowSkills : WindowSelectable {
    private int page, numPages;
    private List<int> skillsIds;
    /// <summary>
    /// Null when nothing is selected.
    /// </summary>
    public SkillData SkillData {
      get {
        if (Index < 0) {
          return null;
        }
        return ((Jalvelio)Game).db.SkillData(skillsIds[Index]);
      }
    }
    
    private Character character;
    public Character Character {
      // Must be set before the window refreshes or draws, because Refresh and the item drawing
      // read character.
      set {
        numPages = Utils.numSkillCategories;
        skillsIds = new List<int>();
        character = value;
        // Pick the stored page
        if (character.lastSkillsPage > -1) {
          page = character.lastSkillsPage;
        } else {
          page = GetFirstNonEmptyPage();
        }
        // The page number is cast straight to SkillCategory, so the page order follows the enum
        // values 0 to numPages - 1.
        category = (SkillCategory)page;
        // Rows are set before the render target is rebuilt so its size matches this category.
        rows = character.SkillIds(category).Count;
        NewRenderTarget();
        Refresh();
      }
    }

    private SkillCategory category;

    public WindowSkills(Game game, int x, int y)
      : base(game, x, y, 268, 360, 268, 30, 1, 0, 30) {
      numPages = Utils.numSkillCategories;
      skillsIds = new List<int>();
      indicatorSize = 30;
    }

    private int GetFirstNonEmptyPage() {
      for (int i = 0; i < numPages; i++) {
        if (character.SkillIds((SkillCategory)i).Count > 0) {
          return i;
        }
      }
      // If every category is empty, page 0 is used.
      return 0;
    }

    protected override void DrawItemOnContents(SpriteBatch spriteBatch, int i) {
      SkillData s = ((Jalvelio)Game).db.SkillData(skillsIds[i]);
      int ox = (i % columns) * columnWidth;
      int oy = (i / columns) * rowHeight;
      Rectangle iconRect = new Rectangle(ox + 30, oy, rowHeight, rowHeight);
      Rectangle nameRect = new Rectangle(ox + 62, oy + 1, 140, rowHeight - 2);
      Rectangle mpRect = new Rectangle(ox + 202 + 2, oy + 1, 60, rowHeight - 2);
      Rectangle sourceRectangle = new Rectangle(0, 0, s.icon.Width, s.icon.Height);
      spriteBatch.Draw(s.icon, iconRect, sourceRectangle, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.1f);
      // Skills the character can't use from its current map position are drawn in the disabled
      // colour.
      DrawText(spriteBatch, font, s.name, nameRect, character.CanUseSkill(s, character.MapPosition) ? textColor : disabledColor, textBorderColor);
      // Clears the shared builder before writing this row's MP cost.
      sb.Length = 0;
      sb.AppendNumber(s.mpCost);
      DrawText(spriteBatch, font, sb.ToString(), mpRect, character.CanUseSkill(s, character.MapPosition) ? textColor : disabledColor, textBorderColor);
    }

    protected override void DrawOnHeaderContents(SpriteBatch spriteBatch) {
      base.DrawOnHeaderContents(spriteBatch);
      Rectangle nameRect = new Rectangle(62, 0, 140, headerHeight);
      Rectangle mpRect = new Rectangle(202 + 2, 0, 60, headerHeight);
      DrawText(spriteBatch, systemFont, "Skill", nameRect, systemColor, systemBorderColor);
      DrawText(spriteBatch, systemFont, GameValues.MP_NAME, mpRect, systemColor, systemBorderColor);
      DrawHLine(spriteBatch, headerHeight - 3);
    }

    protected override void UpdateInput() {
      if (Active && !DisabledInput) {
        if (Input.Repeat(Command.Left, playerIndex)) {
          // Adding numPages keeps the result non-negative, so Left on page 0 wraps to numPages -
          // 1.
          page = (page + numPages - 1) % numPages;
          category = (SkillCategory)page;
          rows = character.SkillIds(category).Count;
          NewRenderTarget();
          Refresh();
          // The page is remembered on the character and reopened next time.
          character.lastSkillsPage = page;
        } else if (Input.Repeat(Command.Right, playerIndex)) {
          page = (page + 1) % numPages;
          category = (SkillCategory)page;
          rows = character.SkillIds(category).Count;
          NewRenderTarget();
          Refresh();
          character.lastSkillsPage = page;
        } else {
          base.UpdateInput();
        }
      }
    }

    protected override int ItemCount() {
      return skillsIds.Count;
    }

    public override void Refresh() {
      skillsIds.Clear();
      // The ids are rebuilt from the current category before base.Refresh draws the items.
      for (int i = 0; i < character.SkillIds(category).Count; i++) {
        skillsIds.Add(character.SkillIds(category)[i]);
      }
      // The title shows the category's enum name between arrows.
      title = "<< " + category + " >>";
      base.Refresh();
    }
  }
}
